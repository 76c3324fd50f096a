/*
 * Builds and holds the cameras a scene viewer renders with. BasicCameraBridge keeps a list of
 * cameras, an optional content anchor and a list of controllers that are looked up by type.
 * CameraBridgeFactory creates one camera under a given parent and applies the transform and camera
 * settings from the supplied configs. It can also insert a "Motion" parent carrying gyro and
 * compass behaviours, and a web-cam renderer drawn behind the cameras. It then registers position
 * and rotation controllers that resolve their transforms through callbacks on each access, so they
 * follow anchor changes made later.
 */
using UnityEngine;
using System.Collections.Generic;

using Zenvoro.Misc;
using Zenvoro.Motion;

namespace Zenvoro.Content {
	public class BasicCameraBridge : ICameraBridge {
		/// <summary>
		/// Returns the first camera, or null when there are none.
		/// </summary>
		public Camera Cam {
			get { return GetCamera(0); }
		}
		public int CamCount {
			get { return cameras == null ? 0 : cameras.Count; }
		}
		/// <summary>
		/// With no explicit anchor, this falls back to the first camera's transform. Setting it to
		/// null brings that fallback back.
		/// </summary>
		public Transform Anchor {
			get {
				if (contentAnchor != null) {
					return contentAnchor;
				} else {
					Camera baseCam = GetCamera(0);
					if (baseCam != null) {
						return baseCam.transform;
					}
					return null;
				}
			}
			set {
				contentAnchor = value;
			}
		}


		/// <summary>
		/// Kept null rather than empty whenever there are no usable cameras; SetCameras enforces
		/// this.
		/// </summary>
		private List<Camera> cameras;
		private Transform contentAnchor;

		/// <summary>
		/// Searched in insertion order by GetController. SetController keeps it free of more than
		/// one entry assignable to the same requested type.
		/// </summary>
		private List<ICameraController> camControllers = null;


		/// <summary>
		/// Out-of-range indexes and a missing list give null instead of throwing.
		/// </summary>
		public Camera GetCamera(int atIndex) {
			if (cameras == null) {
				return null;
			}
			if (atIndex < 0) {
				return null;
			}
			if (atIndex >= cameras.Count) {
				return null;
			}
			return cameras[atIndex];
		}

		/// <summary>
		/// Destroys every camera's game object and leaves the list empty but not null. The anchor
		/// is destroyed only when a camera list existed.
		/// </summary>
		public void Destroy() {
			if (cameras != null) {
				while (cameras.Count > 0) {
					if (cameras[0] != null) {
						GameObject.Destroy(cameras[0].gameObject);
					}
					// The entry is removed even when the camera is already gone, so the loop
					// always shrinks the list and ends.
					cameras.RemoveAt(0);
				}

				if (contentAnchor != null) {
					GameObject.Destroy(contentAnchor.gameObject);
				}
			}
		}


		/// <summary>
		/// Replaces the current cameras rather than appending to them. Example: SetCameras(null,
		/// camA) leaves [camA]. SetCameras(null) or SetCameras() leaves the list null.
		/// </summary>
		public void SetCameras(params Camera[] toCameras) {
			if (toCameras == null || toCameras.Length == 0) {
				cameras = null;
				return;
			}
			if (cameras == null) {
				cameras = new List<Camera>(toCameras);
			} else {
				cameras.Clear();
				cameras.AddRange(toCameras);
			}
			// Unity's overloaded equality also treats destroyed cameras as null, so those are
			// dropped too.
			cameras.RemoveAll(c => { return c == null; });
			if (cameras.Count == 0) {
				cameras = null;
			}
		}

		/// <summary>
		/// Matching uses "as", so asking for an interface such as ICamRotationController returns
		/// the first registered CamRotationController.
		/// </summary>
		public TController GetController<TController>() where TController : class, ICameraController {
			if (camControllers != null && camControllers.Count > 0) {
				for (int i = 0; i < camControllers.Count; i++) {
					TController ctrl = camControllers[i] as TController;
					if (ctrl != null) {
						return ctrl;
					}
				}
			}
			return null;
		}

		public void RemoveController<TController>() where TController : class, ICameraController {
			SetController<TController>(null);
		}

		public void SetController<TController>(TController controller) where TController : class, ICameraController {
			if (camControllers != null) {
				int index;
				// The search restarts after each removal because RemoveAt shifts later indexes;
				// every existing entry assignable to TController is removed.
				while ((index = camControllers.FindIndex(c => { return c is TController; })) != -1) {
					camControllers.RemoveAt(index);
				}
			}

			// A null controller only clears matches, which is how RemoveController works; the list
			// is created on the first real add.
			if (controller != null) {
				if (camControllers == null) {
					camControllers = new List<ICameraController>();
				}
				camControllers.Add(controller);
			}
		}
	}

	public class CameraBridgeFactory {
		/// <summary>
		/// Each config fills the first still-empty slot it implements, checked in the order
		/// transform, camera, gyro, compass, gyro-compass, web-cam. Later configs whose kinds are
		/// already filled fall through to the remaining slots or are ignored.
		/// </summary>
		public static ICameraBridge CameraForComponentConfigs(string name, Transform parentTransform, params IComponentConfig[] configs) {
			int count = configs == null ? 0 : configs.Length;

			ITransformConfig componentConfig_Transform = null;
			ICameraConfig componentConfig_Camera = null;

			IGyroConfig componentConfig_Gyro = null;
			ICompassConfig componentConfig_Compass = null;
			IGyroCompassConfig componentConfig_GyroCompass = null;

			IWebCamConfig componentConfig_WebCam = null;

			for (int i = 0; i < count; i++) {
				IComponentConfig config = configs[i];
				if (config == null) {
					continue;
				}
				if (componentConfig_Transform == null && (componentConfig_Transform = config as ITransformConfig) != null) {
					continue;
				}
				if (componentConfig_Camera == null && (componentConfig_Camera = config as ICameraConfig) != null) {
					continue;
				}
				if (componentConfig_Gyro == null && (componentConfig_Gyro = config as IGyroConfig) != null) {
					continue;
				}
				if (componentConfig_Compass == null && (componentConfig_Compass = config as ICompassConfig) != null) {
					continue;
				}
				if (componentConfig_GyroCompass == null && (componentConfig_GyroCompass = config as IGyroCompassConfig) != null) {
					continue;
				}
				if (componentConfig_WebCam == null && (componentConfig_WebCam = config as IWebCamConfig) != null) {
					continue;
				}
			}

			BasicCameraBridge ret = new BasicCameraBridge();

			// Exactly one camera is created. No anchor is set yet, so Anchor is the camera's own
			// transform at this point.
			Camera cam = new GameObject(name).AddComponent<Camera>();
			cam.transform.parent = parentTransform;
			ret.SetCameras(cam);

			// Each nullable setting is applied only when present. Here they move the camera
			// itself, because the anchor is still the camera.
			if (componentConfig_Transform != null) {
				if (componentConfig_Transform.Position != null) {
					ret.Anchor.position = componentConfig_Transform.Position.Value;
				}
				if (componentConfig_Transform.Rotation != null) {
					ret.Anchor.rotation = componentConfig_Transform.Rotation.Value;
				}
			}

			// Only non-null camera settings override the new camera's Unity defaults.
			if (componentConfig_Camera != null) {
				for (int i = 0; i < ret.CamCount; i++) {
					Camera sceneCam = ret.GetCamera(i);
					if (componentConfig_Camera.Orthographic != null) {
						sceneCam.orthographic = componentConfig_Camera.Orthographic.Value;
					}
					if (componentConfig_Camera.OrthographicSize != null) {
						sceneCam.orthographicSize = componentConfig_Camera.OrthographicSize.Value;
					}
					if (componentConfig_Camera.FOV != null) {
						sceneCam.fieldOfView = componentConfig_Camera.FOV.Value;
					}
					if (componentConfig_Camera.NearClip != null) {
						sceneCam.nearClipPlane = componentConfig_Camera.NearClip.Value;
					}
					if (componentConfig_Camera.FarClip != null) {
						sceneCam.farClipPlane = componentConfig_Camera.FarClip.Value;
					}
					if (componentConfig_Camera.BgColor != null) {
						sceneCam.backgroundColor = componentConfig_Camera.BgColor.Value;
					}
				}
			}

			if (componentConfig_Compass != null || componentConfig_Gyro != null || componentConfig_GyroCompass != null) {
				GameObject motionObj = new GameObject("Motion");
				GyroCompassBehaviour gyroCompass = null;
				GyroBehaviour gyro = null;
				CompassBehaviour compass = null;

				// A gyro-compass config on its own turns on both the gyro and the compass, with
				// their default settings.
				bool useGyro = componentConfig_Gyro != null || componentConfig_GyroCompass != null;
				bool useCompass = componentConfig_Compass != null || componentConfig_GyroCompass != null;

				// The motion object takes the anchor's world pose and its old parent, and the
				// anchor becomes its child. The camera therefore keeps its world pose while the
				// motion behaviours drive the parent. Anchor then points at the motion object, so
				// later position changes and the web-cam object attach to it.
				CopyTransformVals(ret.Anchor, motionObj.transform);

				motionObj.transform.parent = ret.Anchor.parent;
				ret.Anchor.parent = motionObj.transform;
				ret.Anchor = motionObj.transform;

				if (useGyro) {
					// A SharedGyroBehaviour is added and held through the GyroBehaviour variable.
					// Only an IGyroConfig can change its settings.
					gyro = motionObj.AddComponent<SharedGyroBehaviour>();
					if (componentConfig_Gyro != null) {
						if (componentConfig_Gyro.WorldRotation != null) {
							gyro.ApplyToWorldRotation = componentConfig_Gyro.WorldRotation.Value;
						}
						if (componentConfig_Gyro.BearingOnly != null) {
							gyro.HorizontalOnly = componentConfig_Gyro.BearingOnly.Value;
						}
						if (componentConfig_Gyro.Rate != null) {
							gyro.Rate = componentConfig_Gyro.Rate.Value;
						}
						if (componentConfig_Gyro.RateIsDegrees != null) {
							gyro.RateIsDegrees = componentConfig_Gyro.RateIsDegrees.Value;
						}
						if (componentConfig_Gyro.RespectInitialRotation != null) {
							gyro.CalculateOffsetAtStart = componentConfig_Gyro.RespectInitialRotation.Value;
						}
					}
				}

				if (useCompass) {
					compass = motionObj.AddComponent<CompassBehaviour>();
					if (componentConfig_Compass != null) {
						if (componentConfig_Compass.RotationAxis != null) {
							compass.RotationAxis = componentConfig_Compass.RotationAxis.Value;
						}
						if (componentConfig_Compass.UseTrueHeading != null) {
							compass.UseTrueIfAvailable = componentConfig_Compass.UseTrueHeading.Value;
						}
						if (componentConfig_Compass.UseMagneticHeading != null) {
							compass.UseMagnetic = componentConfig_Compass.UseMagneticHeading.Value;
						}
						if (componentConfig_Compass.UseGravityVector != null) {
							compass.UseGravityVector = componentConfig_Compass.UseGravityVector.Value;
						}
						if (componentConfig_Compass.UpdateStep != null) {
							compass.UpdateStep = componentConfig_Compass.UpdateStep.Value;
						}
						if (componentConfig_Compass.Rate != null) {
							compass.RotationRate = componentConfig_Compass.Rate.Value;
						}
						if (componentConfig_Compass.OffsetJumpAngle != null) {
							compass.JumpThreshold = componentConfig_Compass.OffsetJumpAngle.Value;
						}
					}
				}

				// The combining behaviour is added only when both gyro and compass are in use. The
				// literal defaults set here are overridden by any non-null gyro-compass config
				// values.
				if (useCompass) {
					if (useGyro) {
						gyroCompass = motionObj.AddComponent<GyroCompassBehaviour>();
						gyroCompass.WaitForIdle = true;
						gyroCompass.CalculateOffsetDuration = 2;
						gyroCompass.OffsetRate = 15;
						gyroCompass.OffsetJumpAngle = 0;
						gyroCompass.IdleAngleThreshold = 15;
						if (componentConfig_GyroCompass != null) {
							if (componentConfig_GyroCompass.WaitForIdle != null) {
								gyroCompass.WaitForIdle = componentConfig_GyroCompass.WaitForIdle.Value;
							}
							if (componentConfig_GyroCompass.CalculateOffsetDuration != null) {
								gyroCompass.CalculateOffsetDuration = componentConfig_GyroCompass.CalculateOffsetDuration.Value;
							}
							if (componentConfig_GyroCompass.OffsetRate != null) {
								gyroCompass.OffsetRate = componentConfig_GyroCompass.OffsetRate.Value;
							}
							if (componentConfig_GyroCompass.OffsetJumpAngle != null) {
								gyroCompass.OffsetJumpAngle = componentConfig_GyroCompass.OffsetJumpAngle.Value;
							}
							if (componentConfig_GyroCompass.IdleAngleThreshold != null) {
								gyroCompass.IdleAngleThreshold = componentConfig_GyroCompass.IdleAngleThreshold.Value;
							}
						}
					}
				}
			}

			if (componentConfig_WebCam != null) {
				int? camDepth = null;
				for (int i = 0; i < ret.CamCount; i++) {
					Camera sceneCam = ret.GetCamera(i);
					// Cameras clear depth only, so the web-cam image drawn underneath stays
					// visible. camDepth ends as the lowest truncated depth minus one. Example:
					// depths 2.7 and 1 give 1 and 0, so camDepth is 0.
					sceneCam.clearFlags = CameraClearFlags.Depth;
					int depth = (int)sceneCam.depth - 1;
					if (!camDepth.HasValue || camDepth.Value > depth) {
						camDepth = depth;
					}
				}

				GameObject webCamObj = new GameObject("WebCam");
				webCamObj.transform.parent = ret.Anchor;

				// AutoEnable defaults to true when it is not given.
				bool autoEnable = componentConfig_WebCam.AutoEnable != null ? componentConfig_WebCam.AutoEnable.Value : true;
				// The object is kept inactive while the renderer is created and its enabled state
				// is set. It is activated only after both are done.
				webCamObj.SetActive(false);
				belmevel.Internal.WebCamRenderer renderer = belmevel.Internal.WebCamRenderer.Create(webCamObj, camDepth);
				renderer.enabled = autoEnable;
				webCamObj.SetActive(true);

				if (componentConfig_WebCam.FlipX != null) {
					renderer.FlipX = componentConfig_WebCam.FlipX.Value;
				}
				if (componentConfig_WebCam.FlipY != null) {
					renderer.FlipY = componentConfig_WebCam.FlipY.Value;
				}

				// Registering the renderer here is what lets the ActivateWebCam message reach it
				// later.
				ret.SetController<WebCamController>(new WebCamController(renderer));
			}


			// Both callbacks are read on each access. Position follows whatever Anchor is at that
			// moment, and rotation uses the first camera's world rotation, which includes any
			// motion parent.
			CamPositionController posCtrl = new CamPositionController();
			posCtrl.SetAnchorSearchCallBack(() => {
				return ret.Anchor;
			});

			CamRotationController rotCtrl = new CamRotationController();
			rotCtrl.SetAnchorSearchCallBack(() => {
				return ret.Cam == null ? null : ret.Cam.transform;
			});

			ret.SetController<CamPositionController>(posCtrl);
			ret.SetController<CamRotationController>(rotCtrl);

			return ret;
		}

		/// <summary>
		/// toB is briefly parented under fromA and zeroed locally, then returned to its old parent.
		/// Unity's default reparenting keeps world values, so toB ends with fromA's world pose. If
		/// either transform is null, nothing happens.
		/// </summary>
		private static void CopyTransformVals(Transform fromA, Transform toB) {
			if (fromA == null || toB == null) {
				return;
			}

			Transform orig = toB.parent;
			toB.parent = fromA;
			toB.localPosition = Vector3.zero;
			toB.localRotation = Quaternion.identity;
			toB.localScale = Vector3.one;
			toB.parent = orig;
		}

	}
}
