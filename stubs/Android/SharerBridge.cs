// Stand-in for the Java class SharerBridge, the app's Android share plugin: it opens the system's share chooser with
// the message, URL and image, which belongs to the user and answers nothing; the chooser is shown on the console.
using System.Linq;
using UnityEngine;

namespace AndroidStandIn {

	static class SharerBridge {
		internal static object Call(string method, object[] args) {
			switch (method) {
				case "attemptToShareMessage":
				case "attemptToShare":
				case "attemptToShareURL":
				case "attemptToShareImage":
					ConsoleInput.WriteLine("Share: " + string.Join(" ", args.Cast<string>().Where(a => !string.IsNullOrEmpty(a))));
					return null;
				default: throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method);
			}
		}
	}
}
