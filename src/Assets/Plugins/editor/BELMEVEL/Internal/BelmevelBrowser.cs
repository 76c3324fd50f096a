/*
 * Opens URLs in the system handler after an optional validation hook.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class BelmevelBrowser : IBelmevelBrowser
	{
		public BelmevelBrowser()
		{
			
		}

		public event BrowserWillLaunchUrlDelegate BrowserWillLaunchUrlExternallyEvent;
		public BrowserCanOpenUrlRequestDelegate ValidateLaunchURLExternallyRequestCB { get; set; }

		public void LaunchURLExternally(string url)
		{
			if(string.IsNullOrEmpty(url)) { return; }
			// The validator may rewrite the URL by ref or return false to cancel; listeners then
			// see the final URL.
			if(ValidateLaunchURLExternallyRequestCB != null && !ValidateLaunchURLExternallyRequestCB(this, ref url)) { return; }

			if(BrowserWillLaunchUrlExternallyEvent != null) { BrowserWillLaunchUrlExternallyEvent(this, url); }
			Application.OpenURL(url);
		}
	}
}
