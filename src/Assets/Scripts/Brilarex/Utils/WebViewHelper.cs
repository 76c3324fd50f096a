/*
 * Declares a one-method contract that returns a user agent string.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public interface IWebViewHelper {
		string GetUserAgentString();
	}
}
