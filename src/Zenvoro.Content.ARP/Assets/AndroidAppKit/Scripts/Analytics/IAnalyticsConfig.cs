/*
 * Read-only settings for one analytics provider; CanUseUserID is nullable, so it may be left
 * unset.
 */
namespace Zenvoro.Content.ARP
{
	public interface IAnalyticsConfig
	{
		string Provider { get; }
		string Name { get; }
		string APIKey { get; }
		string ServerURL { get; }
		string Token { get; }
		bool? CanUseUserID { get; }
		IAnalyticsTrackChecklist Checklist { get; }
	}
}
