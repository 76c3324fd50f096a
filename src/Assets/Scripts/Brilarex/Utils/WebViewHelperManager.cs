/*
 * Lazily creates one shared web view helper on first access; its user agent string is built from
 * the running device's operating system and model.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public class WebViewHelperManager {

		private static IWebViewHelper cachedInstance;

		public static IWebViewHelper SharedInstance {
			get {
				if (cachedInstance == null) {
					cachedInstance = new DeviceWebViewHelper ();
				}
				return cachedInstance;
			}
		}

		private class DeviceWebViewHelper : IWebViewHelper {
			public string GetUserAgentString () {
				return string.Format ("Mozilla/5.0 ({0}; {1})", SystemInfo.operatingSystem, SystemInfo.deviceModel);
			}
		}
	}
}
