using System;

using UnityEngine;

using Env = System.Environment;

namespace Brilarex.Utils{
	/// <summary>
	/// Forwards push registration calls through JNI to the registrar Java class. Every call returns
	/// early when PushNotificationsInBuild is false, so a build without the registrar classes never
	/// touches them.
	/// </summary>
	public class NotificationBridge_Android : INotificationBridge{

		#region Statics

		private static readonly string pushBindingClassName = "zenvoro.com.unitypush.UnityGCMRegistrar";

		/// <summary>
		/// Will return true if we included push notes updates AND
		/// we were able to find the libs in the distributed build.
		/// 
		/// Consumers can enquire if they know the build will have these classes
		/// else such references (e.g. in 'Start()' methods in Unity scene) will
		/// cause runtime exceptions (if set to true and the classes are not found).
		/// </summary>
		/// <value>The push notifications.</value>
		public static bool PushNotificationsInBuild {
			get {

				// The static config flags are checked first, so a build with push disabled never
				// runs the JNI class lookup.
				if (!interpreterHasPushServicesEnabled) {
					return false;
				}

				if(!pushClassesInBuild){
					return false;
				}

				// An empty sender id turns push off even when the registrar classes are present.
				if (string.IsNullOrEmpty (gcmProjectID)) {
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// The configured GCM sender id.
		/// </summary>
		/// <value>The GCM project I.</value>
		public static string GCMProjectID {
			get {
				return gcmProjectID;
			}
		}

		private static bool? pushRegistrarClassFound;

		/// <summary>
		/// We cache the result of trying to find the necessary push notification registration library
		/// in the distributable build.  This allows us to return early if a call consumer is trying
		/// to implement some kind of flow around the idea of push notifications enabled / disabled,
		/// and they might be calling the enabled check for example:
		/// 
		/// a.) often 
		/// b.) when the initial jar wasn't part of the distributed build.
		/// 
		/// 
		/// </summary>
		/// <value><c>true</c> if push classes in build; otherwise, <c>false</c>.</value>
		private static bool pushClassesInBuild {
			get {

				// The lookup runs only once per process. Both a found and a missing result are
				// cached, so frequent checks cost nothing after the first call.
				if (!pushRegistrarClassFound.HasValue) {

					if (Application.isEditor) {
						
						// short circuit lookups in editor
						// as Android is not a valid override in the JNI land.
						pushRegistrarClassFound = false;

					} else {
						
						try {

							// FindClass returns IntPtr.Zero when the class is missing. A thrown
							// JNI error is treated the same way by the catch below.
							IntPtr tryForCls = AndroidJNI.FindClass (pushBindingClassName);
							pushRegistrarClassFound = tryForCls != IntPtr.Zero;

						} catch {
							pushRegistrarClassFound = false;
						}
					}

				}
				return pushRegistrarClassFound.Value;
			}
		}


		#endregion Statics

		#region Config



		/// <summary>
		/// Indicates if this Android specific notification bridge can even be used in this build.
		/// 
		/// Having set this to true does not mean this class will not be instantiated in the build,
		/// but this does let calling code determine at runtime whether to subscribe to this platform
		/// or not (e.g. could be used in CTOR to make this a null implementation with no lib classes).
		/// </summary>
		private static readonly bool interpreterHasPushServicesEnabled = true;

		private static readonly string gcmProjectID = "YOUR_GCM_SENDER_ID";
		/// <summary>
		/// If set to true then any GPlay errors will cause dialogs to be pushed 
		/// to the user of the form:
		/// 
		/// 'Whoops! Google play services are not avaialble on your device, you need to update your Google Play Services application in order to use notifications'
		/// </summary>
		private static readonly bool showGPlayServicesErrDialogs = true;

		#endregion

		#region CTOR

		public NotificationBridge_Android(){
			Init();
		}

		#endregion CTOR

		/// <summary>
		/// Tells the registrar to start using the sender id and the dialog flag. Failures are only
		/// logged, so construction never throws.
		/// </summary>
		private void Init(){

            // just to make sure we won't accidentally call
            // for Android on editor with the Android inspector
            // checkboxes checked.
			if (!NotificationsSupported) {
				return;
			}

			try {
                
                // A fresh AndroidJavaClass is made and disposed for each call, so no Java
                // reference outlives the call.
                using (AndroidJavaClass jcla = new AndroidJavaClass (pushBindingClassName)) {

                    jcla.CallStatic ("doLog", "Will attempt to init...");

                    jcla.CallStatic ("init", GCMProjectID, showGPlayServicesErrDialogs);
                }


			}catch(Exception e) {
				Debug.Log ("NotificationBridge_Android.Init: Failed to invoke: " + e.Message);
			}
		}

		#region INotificationBridge

		/// <summary>
		/// True if we can support notifications in the build and if the required classes
		/// are actually present.
		/// </summary>
		/// <value><c>true</c> if notifications supported; otherwise, <c>false</c>.</value>
		public bool NotificationsSupported {
			get {
				return PushNotificationsInBuild;
			}
		}

		/// <summary>
		/// True if this Android build is set up with support for this bridge, that push notifications
		/// are configured and that the system has at least been registered for notifications.
		/// </summary>
		/// <value><c>true</c> if remote notications enabled; otherwise, <c>false</c>.</value>
		public bool RemoteNoticationsEnabled {
			get {

				// Returns false without calling Java when unsupported. Any exception while calling
				// Java also gives false.
				if (!NotificationsSupported) {
					return false;
				}
				
				bool ret; 

				try {
					using (AndroidJavaClass jcla = new AndroidJavaClass (pushBindingClassName)) {
						ret = jcla.CallStatic<bool>("isRegistered");
					}
				}catch(Exception e) {
					Debug.Log ("NotificationBridge_Android.RemoteNoticationsEnabled: Failed to invoke: " + e.Message);
					ret = false;
				}

				return ret;
			}
		}

		public void RegisterForNotifications(){

			if (!NotificationsSupported) {
				return;
			}
			
			try {
				using (AndroidJavaClass jcla = new AndroidJavaClass (pushBindingClassName)) {
					jcla.CallStatic ("register");
				}
			}catch(Exception e) {
				Debug.Log ("NotificationBridge_Android.RegisterForNotifications: Failed to invoke: " + e.Message);
			}

		}

		public string GetDeviceToken(){

			// Returns null when push is unsupported or the Java call throws. Callers must handle a
			// null token.
			if (!NotificationsSupported) {
				return null;
			}

			string ret; 

			try {
				using (AndroidJavaClass jcla = new AndroidJavaClass (pushBindingClassName)) {
					ret = jcla.CallStatic<string>("getRegistrationID");
				}
			}catch(Exception e) {
				Debug.Log ("NotificationBridge_Android.GetDeviceToken: Failed to invoke: " + e.Message);
				ret = null;
			}

			return ret;

		}

		#endregion INotificationBridge
	}
}
