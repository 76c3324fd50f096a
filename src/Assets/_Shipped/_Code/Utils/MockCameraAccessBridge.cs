using UnityEngine;

namespace Brilarex.Utils {
	public class MockCameraAccessBridge : System.IDisposable, ICameraAccessBridge {

		private MonoBehaviour cached_MsgReceiver;
		private bool cached_IsCameraAccessAuthorised;

		public MockCameraAccessBridge() {
			// The backing field starts false, so this counts as a change. No receiver is set yet,
			// so no message is sent.
			Mock_IsCameraAccessAuthorised = true;
		}

		#region PubInt

		/// <summary>
		/// Inspector bound mocking value.
		/// 
		/// Cached value + CameraAccessAuthorisationChanged message to receiver
		/// is called if this mocking value is ever changed.
		/// </summary>
		/// <value><c>true</c> if mock_ camera access authorised; otherwise, <c>false</c>.</value>
		public bool Mock_IsCameraAccessAuthorised {
			set {
				// A message is only sent on an actual change, so setting the same value again is
				// silent.
				if (cached_IsCameraAccessAuthorised != value) {
					cached_IsCameraAccessAuthorised = value;

					if (cached_MsgReceiver != null) {
						// The value is sent as "True" or "False", which CameraAccessBehaviour
						// parses back to a bool.
						cached_MsgReceiver.SendMessage ("CameraAccessAuthorisationChanged", cached_IsCameraAccessAuthorised.ToString (), SendMessageOptions.DontRequireReceiver);
					}
				}

			}
			get {
				return cached_IsCameraAccessAuthorised;
			}

		}

		#endregion PubInt

		public bool IsCameraAccessAuthorised() {
			return Mock_IsCameraAccessAuthorised;
		}

		public void RequestCameraAccessDialog(){
		}

		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ICameraAccessBridgeMessageReceiver {
			this.cached_MsgReceiver = receiver;
		}

		public void Dispose(){
		}
	}

}
