/*
 * Gets and sets a world position on a transform that it resolves through a callback each time. A
 * callback that throws or is missing gives null, so Position then reads Vector3.zero and writes
 * are dropped.
 */
using UnityEngine;

using System;

namespace Zenvoro.Content {
	public class CamPositionController : ICamPositionController {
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
					// A fixed transform is wrapped in a callback that always returns it. This
					// replaces any search callback set earlier.
					SetAnchorSearchCallBack(findAnchorCB = () => { return value; });
				}
			}
		}

		public Vector3 Position {
			get {
				Transform t = Anchor;
				return t != null ? t.position : Vector3.zero;
			}
			set {
				Transform t = Anchor;
				if (t != null) {
					t.position = value;
				}
			}
		}


		public void SetAnchorSearchCallBack(Func<Transform> cb) {
			findAnchorCB = cb;
		}
	}
}
