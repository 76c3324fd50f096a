/*
 * Lazily creates one notification bridge per process. It uses the Android bridge when push support
 * is both enabled and found in the build, and otherwise a private mock whose flags default to
 * false. DestroySharedInstance disposes the bridge if it is IDisposable and clears the cache, so
 * the next access builds a fresh one.
 */
using System;
using UnityEngine;

namespace Brilarex.Utils{
	/// <summary>
	/// Singleton access to the current platform's notification bridge instance.
	/// </summary>
	public class NotificationUtilManager {

		private static INotificationBridge cachedInstance;

		#region Singleton

		public static INotificationBridge SharedInstance {
			get {
				if (cachedInstance == null) {
					if (NotificationBridge_Android.PushNotificationsInBuild) {
						cachedInstance = new NotificationBridge_Android();
					}

					if (cachedInstance == null) {
						cachedInstance = new MockNotificationBridge ();
					}
				}

				return cachedInstance;
			}
		}
		public static void DestroySharedInstance(){
			if (cachedInstance != null) {
				var dispos = cachedInstance as IDisposable;
				if (dispos != null) {
					dispos.Dispose ();
				}

				cachedInstance = null;
			}
		}

		#endregion Singleton

		#region Mock Implementation

		/// <summary>
		/// External notification settings will not be available - push notifications will never be supported.
		/// </summary>
		private class MockNotificationBridge : INotificationBridge{

			public string MockDeviceToken {
				get;
				set;
			}

			public bool NotificationsSupported {
				get;
				set;
			}

			public bool RemoteNoticationsEnabled {
				get;
				set;
			}

			public void RegisterForNotifications ()
			{
				// NotificationsSupported defaults to false, so this does nothing, and
				// GetDeviceToken returns null until MockDeviceToken is set.
				if (NotificationsSupported) {
					RemoteNoticationsEnabled = true;
				}
			}

			public string GetDeviceToken ()
			{
				return MockDeviceToken;
			}
		}

		#endregion Mock Implementation

	}

}
