/*
 * Two settable flags that together make up one set of tracking rules.
 */
namespace Zenvoro.Content
{
	public class TrackingRules : ITrackingRules
	{
		public bool CanBeReplacedByOtherModule { get; set; }
		public bool DeactivateOnTrackingLost { get; set; }
	}
}
