/*
 * Says whether an identifier may be tracked, or whether all may.
 */
namespace Zenvoro.Content.ARP
{
	public interface IAnalyticsTrackChecklist
	{
		bool CanTrackAll { get; }
		string[] KnownIncludedIDs { get; }

		bool CanTrack(string identifier);
	}
}
