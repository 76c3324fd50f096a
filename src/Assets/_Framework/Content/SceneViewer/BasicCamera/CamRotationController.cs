/*
 * Gets and sets a world rotation on a transform that it resolves through a callback on every
 * access, treating a throwing or missing callback as no transform. Reads then give identity, and
 * writes are dropped. Forward and Bearing are views of the same rotation. Setting Forward uses
 * LookRotation with world up.
 */
using UnityEngine;

using System;

namespace Zenvoro.Content {
	public class CamRotationController : ICamRotationController {
		private Func<Transform> findAnchorCB = null;

		public Transform Anchor {
			get {
				if (findAnchorCB != null) {
					try {
						return findAnchorCB();
					} catch { }
				}
				return null;
			}
			set {
				if (value == null) {
					SetAnchorSearchCallBack(null);
				} else {
					SetAnchorSearchCallBack(findAnchorCB = () => { return value; });
				}
			}
		}

		public Quaternion Rotation {
			get {
				Transform t = Anchor;
				return t != null ? t.rotation : Quaternion.identity;
			}
			set {
				Transform t = Anchor;
				if (t != null) {
					t.rotation = value;
				}
			}
		}

		public Vector3 Forward {
			get { return Rotation * Vector3.forward; }
			set { Rotation = Quaternion.LookRotation(value); }
		}
		public float Bearing {
			get {
				Quaternion r = Rotation;
				// Gives yaw in Unity's 0 to 360 range. Setting Bearing replaces the whole
				// rotation, so any pitch and roll are lost.
				return r.eulerAngles.y;
			}
			set {
				Rotation = Quaternion.Euler(new Vector3(0f, value, 0f));
			}
		}


		public void SetAnchorSearchCallBack(Func<Transform> cb) {
			findAnchorCB = cb;
		}
	}
}
