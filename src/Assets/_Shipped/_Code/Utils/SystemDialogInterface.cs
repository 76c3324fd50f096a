/*
 * Provides one process-wide dialog bridge, always the Android one, which forwards dialog requests
 * to a Java class through static JNI calls. The Java class handle is looked up on first use and
 * kept. If the lookup fails, the failure is logged, calls made in the meantime do nothing, and
 * each later access retries the lookup. Dispose tells the Java side to destroy its instance and
 * releases the handle.
 */
using System;
using UnityEngine;

namespace Brilarex.Utils{

	public class SystemDialogBridgeManager {

		private static ISystemDialogBridge cachedInstance;

		#region Singleton

		public static ISystemDialogBridge SharedInstance {
			get {
				if (cachedInstance == null) {
					cachedInstance = SystemDialogBridgeManager.GenerateBridgeForCurrentDevice ();
				}

				return cachedInstance;
			}
		}

		/// <summary>
		/// Disposes the bridge and clears the cache, so the next SharedInstance access creates a
		/// new one.
		/// </summary>
		public static void DestroySharedInstance(){
			if (cachedInstance != null) {
				cachedInstance.Dispose ();
				cachedInstance = null;
			}
		}

		#endregion Singleton

		private static ISystemDialogBridge GenerateBridgeForCurrentDevice(){

			return new SystemDialogBridgeAndroid ();

		}

	}

	/// <summary>
	/// Android implementation of a simple dialog that shows a message to the user
	/// </summary>
	public class SystemDialogBridgeAndroid : System.IDisposable, ISystemDialogBridge {

		private AndroidJavaClass cachedAlertBridgeClass;

		public SystemDialogBridgeAndroid()
		{
		}

		private AndroidJavaClass AlertBridgeClass {
			get {
				if (cachedAlertBridgeClass == null) {

					try {
						cachedAlertBridgeClass = GenerateBridgeActivityClass();
					} catch(Exception e){

						String descr = "Failed to link alert bridge: ";
						// Collects every message down the InnerException chain, including the
						// wrapper thrown by GenerateBridgeActivityClass.
						while(e != null){
							descr += "\n=======\n" + e.Message;
							e = e.InnerException;
						}

						Debug.LogWarning (descr);

						if(cachedAlertBridgeClass != null){
							cachedAlertBridgeClass.Dispose ();
							cachedAlertBridgeClass = null;
						}
					}
				}

				// Null when the lookup failed; callers check for null and skip the Java call.
				return cachedAlertBridgeClass;
			}
		}

		#region ISystemDialogBridge

		public void OpenDialog(int tag, string title, string msg, string cancelButtonMsg){
			// Unused buttons are sent as empty strings, not null.
			PerformOpenDialog (tag, title, msg, cancelButtonMsg, string.Empty, string.Empty);
		}

		public void OpenChoiceDialog(int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg){
			PerformOpenDialog (tag, title, msg, cancelButtonMsg, confirmButtonMsg, string.Empty);
		}

		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver {
			AndroidJavaClass alertBridgeClass = AlertBridgeClass;

			if(alertBridgeClass != null){

				string setMsgReceiver;
				if(receiver != null){
					// The receiver is passed by name so the Java side can address its GameObject.
					// An empty name is sent when the receiver is null.
					setMsgReceiver = receiver.name;
				}else {
					setMsgReceiver = string.Empty;
				}

				try {
					alertBridgeClass.CallStatic ("Binding_SetUnityReceiverName", setMsgReceiver);
				} catch (Exception e) {
					Debug.LogWarning ("SystemDialogBridgeAndroid.SetMsgReceiver failed: " + e.Message);
				}
			}
		}

		#endregion ISystemDialogBridge

		#region IDisposable

		public void Dispose(){
			if (cachedAlertBridgeClass != null) {
				try {
					// Exceptions from the Java call are ignored, but the handle is still disposed
					// and cleared.
					cachedAlertBridgeClass.CallStatic("Binding_DestroyInstance");
				} catch  {
				} finally {
					cachedAlertBridgeClass.Dispose ();
					cachedAlertBridgeClass = null;
				}
			}

		}

		#endregion IDisposable

		#region internal

		private void PerformOpenDialog(int id, string title, string msg, string cancelButton, string okButton, string neutralButton){
			AndroidJavaClass alertBridgeClass = AlertBridgeClass;

			if(alertBridgeClass != null){
				try {
					alertBridgeClass.CallStatic ("Binding_ShowDialog", id, title, msg, cancelButton, okButton, neutralButton);
				} catch (Exception e) {
					Debug.LogWarning ("SystemDialogBridgeAndroid.OpenDialog failed: " + e.Message);
				}
			}
		}

		/// <summary>
		/// Wraps any failure to create the class handle in an Exception, which AlertBridgeClass
		/// catches and logs.
		/// </summary>
		private AndroidJavaClass GenerateBridgeActivityClass() {

			AndroidJavaClass alertBridgeClass = null;

			try {
				alertBridgeClass = new AndroidJavaClass("brilarex.unity.UnityDialogBridge");
			}catch (Exception e) {

				if(alertBridgeClass != null){
					alertBridgeClass.Dispose ();
					alertBridgeClass = null;
				}

				throw new Exception("Failed to find android java class", e);
			}

			return alertBridgeClass;
		}

		#endregion internal


	}
}
