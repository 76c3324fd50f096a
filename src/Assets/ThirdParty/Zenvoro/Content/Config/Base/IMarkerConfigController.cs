/*
 * Re-declares the two read-only flags of IMarkerConfig as settable.
 */
namespace Zenvoro.Content
{
	public interface IMarkerConfigController : IComponentConfig, IMarkerConfig
	{
		#region === Get/Set Fields ===
		bool CanBeReplacedByOtherModule { get; set; }

		bool DeactivateOnTrackingLost { get; set; }
		#endregion
	}
}
