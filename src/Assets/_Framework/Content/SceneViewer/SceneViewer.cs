/*
 * Base class for scene viewers that run as loader modules. Subclasses supply the init, uninit,
 * load and unload coroutines and decide which configs they accept. Out of the box a viewer reports
 * that it is tracking a scene, accepts no config, and ignores render layers. Subclasses report
 * changes in tracking state through RaiseTrackingSceneStateChangedEvent, which forwards them to
 * the event's subscribers.
 */
using UnityEngine;
using System.Collections;

using eldalio.Modules;
using Zenvoro.Content.ARP;

namespace Zenvoro.Content {
	public abstract class SceneViewer : LoaderModuleBehaviour, ISceneViewer {

		public event SceneViewer_TrackingSceneStateDelegate TrackingSceneStateChangedEvent = null;

		/// <summary>
		/// The configuration that the viewer requires in order to work
		/// </summary>
		protected IViewConfig config;


		/// <summary>
		/// Returns whatever SetViewConfig last stored, without checking it against CanHandleConfig.
		/// </summary>
		public virtual IViewConfig Config {
			get { return config; }
		}

		public virtual bool IsTrackingScene {
			get { return true; }
		}


		protected abstract override IEnumerator InitOperation(LoaderModuleProgressCB progressCB);
		protected abstract override IEnumerator UninitOperation(LoaderModuleProgressCB progressCB);
		protected abstract override IEnumerator LoadOperation(LoaderModuleProgressCB progressCB);
		protected abstract override IEnumerator UnloadOperation(LoaderModuleProgressCB progressCB);


		public virtual void SetViewConfig(IViewConfig config) {
			this.config = config;
		}

		/// <summary>
		/// Returns false unless a subclass overrides it.
		/// </summary>
		public virtual bool CanHandleConfig(IViewConfig config) {
			return false;
		}

		public virtual void SetRenderLayers(LayerMask layers) { }


		protected void RaiseTrackingSceneStateChangedEvent(ISceneViewer viewer, bool isTrackingScene) {
			if (TrackingSceneStateChangedEvent != null) {
				TrackingSceneStateChangedEvent(viewer, isTrackingScene);
			}
		}
	}
}
