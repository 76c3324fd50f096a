/*
 * Android camera access bridge that reports access as always granted; asking for the dialog and
 * setting a receiver only write a log line, and disposal does nothing.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public class CameraAccessBridgeAndroid : System.IDisposable, ICameraAccessBridge {

		#region CTOR

		public CameraAccessBridgeAndroid() {}

		#endregion CTOR

		public bool IsCameraAccessAuthorised() {
			return true; // always authorised
		}


		public void RequestCameraAccessDialog() {
			// Android handles this internally and we don't 
			// get a notification about it.
			Debug.Log ("CameraAccessBridgeAndroid.RequestCameraAccessDialog:  should not be required on this platform");
		}

		/// <summary>
		/// The receiver is not stored, so no authorisation-change message is ever sent from this
		/// class.
		/// </summary>
		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ICameraAccessBridgeMessageReceiver {
			Debug.Log ("CameraAccessBridgeAndroid.SetMsgReceiver:  should not be required on this platform");

		}


		public void Dispose()
		{
		}
	}
}
