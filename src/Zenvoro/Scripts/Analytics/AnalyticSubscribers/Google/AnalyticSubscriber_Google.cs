namespace Zenvoro.Analytics
{
	/// <summary>
	/// A subscriber that connects the Google translator to the analytics broadcast centers.
	/// </summary>
	public class ZenvoroAnalyticSubscriber_Google : ZenvoroAnalyticSubscriber<ZenvoroAnalyticTranslator_Google>
	{
	}
}
