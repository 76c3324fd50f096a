namespace Zenvoro.Analytics
{
	/// <summary>
	/// A subscribes that connects the debug output analytics translator to the Analytics subsystem.
	/// </summary>
	public class ZenvoroAnalyticSubscriber_Debug : ZenvoroAnalyticSubscriber<ZenvoroAnalyticTranslator_Debug>
	{
	}
}
