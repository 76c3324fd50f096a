/*
 * Exposes two lookups that return an IAnalyticBridge for a string name.
 */
using eldalio.Operations;

namespace Zenvoro.Analytics
{
	public interface IAnalyticBridgeManager
	{
		IAnalyticBridge FindBridge(string name);
		IAnalyticBridge GetOrNewBridge(string name);
	}
}
