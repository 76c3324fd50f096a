/*
 * Wraps a web-cam renderer component. Enabled reads true only when the renderer exists and is
 * active and enabled, while setting it toggles the component's enabled flag alone.
 */
using UnityEngine;

using belmevel.Internal;

namespace Zenvoro.Content {
	public class WebCamController : IWebCamController {
		private WebCamRenderer webCamRenderer = null;

		public WebCamController(WebCamRenderer webCamRenderer) {
			this.webCamRenderer = webCamRenderer;
		}

		public bool Enabled {
			get { return webCamRenderer != null && webCamRenderer.isActiveAndEnabled; }
			set {
				if (webCamRenderer != null && webCamRenderer.enabled != value) {
					webCamRenderer.enabled = value;
				}
			}
		}
	}
}
