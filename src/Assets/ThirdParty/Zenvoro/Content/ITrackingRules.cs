/*
 * A read-only pair of flags, matching the two on IMarkerConfig.
 */
namespace Zenvoro.Content
{
	public interface ITrackingRules
	{
		#region === Get/Set Fields ===
		bool CanBeReplacedByOtherModule
		{
			get;
		}
		bool DeactivateOnTrackingLost
		{
			get;
		}
		#endregion
	}
}
