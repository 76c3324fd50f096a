/*
 * Registers the device for remote notifications and, on each analytics session start, sends the
 * device token as a platform-specific user property. The component destroys itself when
 * notifications are unsupported, and its session listener follows the enabled state, so destroying
 * it also unsubscribes the listener.
 */
using UnityEngine;
using Zenvoro.Content.ARP;
using Brilarex.Utils;

namespace belmevel.Internal
{
	public class MixpanelPushBehaviour : MonoBehaviour
	{
		private INotificationBridge notificationBridge { get { return NotificationUtilManager.SharedInstance; } }

		void Start()
		{
			if (!notificationBridge.NotificationsSupported)
			{
				Destroy(this);
				return;
			}
			RegisterDeviceForNotifications();
		}

		void OnEnable()
		{
			RegisterListeners();
		}

		void OnDisable()
		{
			UnregisterListeners();
		}

		private void RegisterListeners()
		{
			// Removing the handler first keeps repeated enables from adding it twice.
			UnregisterListeners();
			ARPlatformAnalytics.SharedInstance.SessionStarted += HandleAnalyticsSessionStarted;
		}

		private void UnregisterListeners()
		{
			ARPlatformAnalytics.SharedInstance.SessionStarted -= HandleAnalyticsSessionStarted;
		}

		private void RegisterDeviceForNotifications()
		{
			if (!notificationBridge.NotificationsSupported) { return; }
			// Registration is requested only while remote notifications are not yet enabled.
			if (notificationBridge.RemoteNoticationsEnabled) { return; }
			notificationBridge.RegisterForNotifications();
		}

		private void UpdateMixpanel()
		{
			if (!notificationBridge.NotificationsSupported) { return; }
			if (!notificationBridge.RemoteNoticationsEnabled) { return; }
			var deviceToken = notificationBridge.GetDeviceToken();
			if (string.IsNullOrEmpty(deviceToken)) { return; }
			string collectionName;
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
				collectionName = "$android_devices";
				break;
				case RuntimePlatform.IPhonePlayer:
				collectionName = "$ios_devices";
				break;
				default:
				collectionName = string.Empty;
				break;
			}
			if (string.IsNullOrEmpty(collectionName)) { return; }
			// Other platforms returned above, so only Android and iPhone players send the token,
			// passed with the "union" operation string.
			ARPlatformAnalytics.SharedInstance.SetUserProperty(collectionName, deviceToken, "union");
		}

		private void HandleAnalyticsSessionStarted()
		{
			UpdateMixpanel();
		}

	}
}
