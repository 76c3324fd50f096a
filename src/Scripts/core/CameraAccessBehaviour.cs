using System;
using UnityEngine;


namespace Brilarex.Utils {
	/// <summary>
	/// Receives authorisation messages sent by name from the bridges and turns them into a typed
	/// event.
	/// </summary>
	public class CameraAccessBehaviour : MonoBehaviour, ICameraAccessBridgeMessageHandler, ICameraAccessBridgeMessageReceiver{

		#region Events

		/// <summary>
		/// Invoked whenever the teschnically authorised state is changed
		/// </summary>
		/// <param name="authorised"></param>
		public event CameraAuthorisationStatusChangedDelegate CameraAuthorisationStatusChangedEvent;

		#endregion Events

		#region Event Callbacks

		/// <summary>
		/// Event callback that inidcates that a new authorised state has been notified for the device
		/// internal camera.
		/// </summary>
		/// <param name="msg"></param>
		public void CameraAccessAuthorisationChanged(string msg) {
			bool? isAuthorised = null;

			bool result;

			// Parses a string with
			//	'True' or 'true'
			// or
			//	'False' or 'false'
			//
			if (msg != null) {
				// Anything other than true or false, or a null message, raises no event.
				if (Boolean.TryParse (msg.ToLower(), out result)) {
					isAuthorised = result;
				}
			}

			if(isAuthorised.HasValue){
				RaiseCameraAuthorisationStatusChangedEvent(isAuthorised.Value);
			}

		}


		private void RaiseCameraAuthorisationStatusChangedEvent(bool authorisation){
			if (CameraAuthorisationStatusChangedEvent != null) {
				CameraAuthorisationStatusChangedEvent (authorisation);
			}
		}

		#endregion Event Callbacks


	}

}
