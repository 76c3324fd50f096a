/*
 * Load keeps the config's url and adds a WebInteraction, a nested class whose Open and Close calls
 * forward to this content's private methods. Those methods show the url as the UI overlay and hide
 * it again.
 */
using eldalio.Operations;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A web page content: the page shows its url as an overlay on request (Web OpenWebPage / CloseWebPage).
	/// </summary>
	public class SceneContent_WebPage : SceneContent, ISceneContentLoadable
	{
		private string url;
		/// <summary>
		/// Set only by OpenWebPage, so CloseWebPage and Unload hide the overlay only if this
		/// content showed it.
		/// </summary>
		private bool shown;

		public void Load(IContentConfig config)
		{
			this.url = config.Url;
			this.AddSceneContentInteraction(new WebInteraction(this));
		}

		public void Unload()
		{
			this.CloseWebPage();
		}

		public override IContentUnloadOp GetUnloadOp()
		{
			return SceneContentLoadable<SceneContent_WebPage>.UnloadOp(this);
		}

		private void OpenWebPage()
		{
			this.shown = true;
			ARPCoherentControllerManager.SharedInstance.WebBridge.ShowOverlay(this.url);
		}

		private void CloseWebPage()
		{
			if (this.shown)
			{
				this.shown = false;
				ARPCoherentControllerManager.SharedInstance.WebBridge.HideOverlay();
			}
		}

		private class WebInteraction : ISceneContentInteraction, ISceneContentInteraction_Web
		{
			/// <summary>
			/// Holds its page so the interaction can reach the page's private open and close
			/// methods.
			/// </summary>
			private SceneContent_WebPage page;

			public WebInteraction(SceneContent_WebPage page)
			{
				this.page = page;
			}

			public void OpenWebPage()
			{
				this.page.OpenWebPage();
			}

			public void CloseWebPage()
			{
				this.page.CloseWebPage();
			}

			public ISimpleOp GetUnloadOp()
			{
				return null;
			}
		}
	}
}
