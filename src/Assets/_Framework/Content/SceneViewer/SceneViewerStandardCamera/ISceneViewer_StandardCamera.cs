/*
 * A viewer for standard-camera configs. It listens for interaction messages from init until
 * uninit. On load it builds a camera bridge from the config's component configs when the config
 * asks for a camera, and adds the AudioListener to the first camera. Each frame it sends the
 * rotation controller's bearing as a "Viewer" content message. It handles the "Viewer" requests
 * SetCameraPosition and ActivateWebCam. Uninit unsubscribes and destroys the bridge's cameras.
 */
using UnityEngine;
using System.Collections;

using Zenvoro.Content.ARP;
using Zenvoro.Misc;
using belmevel.Internal;

namespace Zenvoro.Content {
	[SceneViewerFactoryAttribute(ViewType.StandardCamera)]
	public class SceneViewer_StandardCamera : SceneViewer, ISceneViewer_StandardCamera {

		private ICameraBridge cam;
		/// <summary>
		/// When set, this is added to every position written and subtracted from the current height
		/// read for XZ moves.
		/// </summary>
		private Vector3? camOffset;


		override public bool CanHandleConfig(IViewConfig config) {
			if (config is IViewConfig_StandardCamera) {
				return true;
			}
			return false;
		}


		protected override IEnumerator InitOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnMessageRequestReceivedEvent;
			return null;
		}

		protected override IEnumerator UninitOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnMessageRequestReceivedEvent;

			if (cam != null) {
				cam.Destroy();
			}

			return null;
		}


		protected override IEnumerator LoadOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			// A missing config and a config of the wrong type are reported as distinct
			// ViewerException codes.
			if (config == null) {
				throw new ViewerException("No config found to load", ViewerErrorCode.Load_NoConfigProvided);
			}

			IViewConfig_StandardCamera c = config as IViewConfig_StandardCamera;
			if (c == null) {
				throw new ViewerException("Config does not appear to be of the correct type: " + config.Type, ViewerErrorCode.Load_InvalidConfig);
			}

			// When no camera is generated, the bridge stays null, and the position, bearing and
			// web-cam paths all do nothing.
			if (c.ShouldGenerateCamera) {
				cam = CameraBridgeFactory.CameraForComponentConfigs("SceneViewer_StandardCamera-Cam", transform, c.ComponentConfigs);
				if (cam != null && cam.CamCount > 0) {
					cam.GetCamera(0).gameObject.AddComponent<AudioListener>();
				}
			}

			return null;
		}

		protected override IEnumerator UnloadOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			return null;
		}


		protected override void Update() {
			base.Update();

			if (cam != null) {
				// The bearing is sent on every frame, whether or not it has changed.
				ICamRotationController rotCtrl = cam.GetController<ICamRotationController>();
				if (rotCtrl != null) {
					MessageManager.SharedInstance.SendContentMessage(this, config.Name, "Viewer", "SetBearing", rotCtrl.Bearing);
				}
			}
		}


		private void OnMessageRequestReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, object[] parameters) {
			if (categoryName == "Viewer") {
				if (methodName == "SetCameraPosition") {
					// At least two parameters are needed and each is passed on as text; a third
					// one makes it a full 3D move.
					if (parameters != null && parameters.Length > 1) {
						SetCameraPosition(
							parameters[0] == null ? null : parameters[0].ToString(),
							parameters[1] == null ? null : parameters[1].ToString(),
							parameters.Length > 2 && parameters[2] != null ? parameters[2].ToString() : null);
					}
				} else if (methodName == "ActivateWebCam") {
					IWebCamController webCamCtrl = cam != null ? cam.GetController<IWebCamController>() : null;
					if (webCamCtrl != null) {
						// Enabling is the default, and StringConverter.GetBool falls back to it
						// when the parameter is present.
						bool enable = true;
						if (parameters != null && parameters.Length > 0 && parameters[0] != null) {
							enable = StringConverter.GetBool(parameters[0].ToString(), enable);
						}
						webCamCtrl.Enabled = enable;
					}
				}
			}
		}

		/// <summary>
		/// Any text that fails to parse cancels the whole move. Two values are treated as X and Z,
		/// keeping the current height. Example: ("3", "4") moves to (3, current y, 4).
		/// </summary>
		private void SetCameraPosition(string x, string y, string z = null) {
			if (x == null || y == null) {
				return;
			}

			float x_f;
			if (!float.TryParse(x, out x_f)) {
				return;
			}
			float y_f;
			if (!float.TryParse(y, out y_f)) {
				return;
			}
			float? z_f;
			if (z != null) {
				float z_f_outpt;
				if (!float.TryParse(z, out z_f_outpt)) {
					return;
				}
				z_f = z_f_outpt;
			} else {
				z_f = null;
			}

			if (!z_f.HasValue) {
				SetCameraPositionXZ(x_f, y_f);
			} else {
				SetCameraPosition(x_f, y_f, z_f.Value);
			}
		}

		private void SetCameraPosition(Vector3 pos) {
			SetCameraPosition(pos.x, pos.y, pos.z);
		}

		/// <summary>
		/// The offset is taken off here and added back in SetCameraPosition, so the height is
		/// unchanged. Example: an offset y of 1.5 and a current y of 3.5 give 2, then 3.5 again.
		/// </summary>
		private void SetCameraPositionXZ(float x, float z) {
			if (cam == null || cam.GetController<ICamPositionController>() == null) {
				return;
			}

			float y = cam.GetController<ICamPositionController>().Position.y;
			if (camOffset != null) {
				y -= camOffset.Value.y;
			}
			SetCameraPosition(x, y, z);
		}

		private void SetCameraPositionXZ(Vector2 pos) {
			SetCameraPositionXZ(pos.x, pos.y);
		}

		/// <summary>
		/// Does nothing without a bridge or a position controller. Otherwise it writes the position
		/// plus any offset through the controller, which moves the bridge's anchor.
		/// </summary>
		private void SetCameraPosition(float x, float y, float z) {
			ICamPositionController ctrl = (cam != null) ? cam.GetController<ICamPositionController>() : null;
			if (ctrl != null) {
				Vector3 pos = new Vector3(x, y, z);
				if (camOffset != null) {
					pos += camOffset.Value;
				}
				ctrl.Position = pos;
			}
		}
	}
}
