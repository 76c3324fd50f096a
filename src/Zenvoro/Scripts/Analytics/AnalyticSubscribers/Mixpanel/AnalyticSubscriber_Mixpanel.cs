namespace Zenvoro.Analytics
{
	/// <summary>
	/// A subscriber that handles and wires the incoming analytic events to the internal translation layer and the Mixpanel backend service configured by the Inspector.
	/// </summary>
	public class ZenvoroAnalyticSubscriber_Mixpanel : ZenvoroAnalyticSubscriber<ZenvoroAnalyticTranslator_Mixpanel>
	{
	}
}
