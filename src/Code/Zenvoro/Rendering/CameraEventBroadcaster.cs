/*
 * Re-raises Unity's per-camera render callbacks (pre-cull, pre-render and post-render) as public
 * events. Each event passes the Camera on the same GameObject, so other code can hook into
 * rendering without its own component on the camera.
 */
using UnityEngine;

namespace Zenvoro.Rendering
{
    public class CameraEventBroadcaster : MonoBehaviour
    {
		public delegate void CameraDelegate(Camera cam);

		private Camera cachedCam;

		public CameraEventBroadcaster()
		{
		}

		private Camera Cam
		{
			get
			{
				// Looked up once and cached; if the object has no Camera it stays null and the
				// lookup is retried on each call.
				if (this.cachedCam == null)
				{
					this.cachedCam = base.GetComponent<Camera>();
                }
				return this.cachedCam;
			}
		}

		private void OnPreCull()
		{
			if (this.OnPreCullEvent != null)
			{
				this.OnPreCullEvent(this.Cam);
			}
		}

		private void OnPreRender()
		{
			if (this.OnPreRenderEvent != null)
			{
				this.OnPreRenderEvent(this.Cam);
			}
		}

		private void OnPostRender()
		{
			if (this.OnPostRenderEvent != null)
			{
				this.OnPostRenderEvent(this.Cam);
			}
		}

		public event Zenvoro.Rendering.CameraEventBroadcaster.CameraDelegate OnPreCullEvent;

		public event Zenvoro.Rendering.CameraEventBroadcaster.CameraDelegate OnPreRenderEvent;

		public event Zenvoro.Rendering.CameraEventBroadcaster.CameraDelegate OnPostRenderEvent;
    }
}
