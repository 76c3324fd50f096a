/*
 * A viewer for Empty configs that draws no scene. On init it creates a camera that culls every
 * layer and clears to opaque black. That camera carries the AudioListener. The viewer reports that
 * it never tracks a scene, and in the editor it places its camera just below the depth of the
 * scene's CoherentUIView camera. Loading and unloading do nothing.
 */
using UnityEngine;
using System.Collections;

using Zenvoro.Content.ARP;

namespace Zenvoro.Content {
	[SceneViewerFactoryAttribute(ViewType.Empty)]
	public class SceneViewer_Empty : SceneViewer, ISceneViewer_Empty {

		private Camera cam;


		override public bool IsTrackingScene {
			get { return false; }
		}


		override public bool CanHandleConfig(IViewConfig config) {
			if (config == null) {
				return false;
			}
			if (config.Type != ViewType.Empty) {
				return false;
			}
			return true;
		}


		protected override IEnumerator InitOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			cam = new GameObject("SceneViewer_Empty-Cam").AddComponent<Camera>();
			// A culling mask of 0 excludes every layer, so only the background colour is drawn.
			cam.cullingMask = 0;
			cam.backgroundColor = new Color(0, 0, 0, 1f);
			cam.depth = 999f;
			cam.transform.parent = transform;
			cam.gameObject.AddComponent<AudioListener>();

			if (Application.isEditor) {
				CoherentUIView view = GameObject.FindObjectOfType<CoherentUIView>();
				if (view != null && view.GetComponent<Camera>() != null) {
					cam.depth = view.GetComponent<Camera>().depth - 1f;
				}
			}

			// Returns no enumerator; all the work is done synchronously above.
			return null;
		}

		protected override IEnumerator UninitOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			if (cam != null) {
				Destroy(cam.gameObject);
			}
			return null;
		}


		protected override IEnumerator LoadOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			return null;
		}

		protected override IEnumerator UnloadOperation(eldalio.Modules.LoaderModuleProgressCB progressCB) {
			return null;
		}
	}
}
