/*
 * A component config for an AR marker: marker and display names, a related ARP name, a pivot
 * point, a Quaternion rotation, and the same two flags that ITrackingRules carries.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	using eldalio.Utils;

	public interface IMarkerConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		string MarkerName
		{
			get;
		}

		string DisplayName
		{
			get;
		}

		string RelevantARPName
		{
			get;
		}

		Vector3 RelativePivotPoint
		{
			get;
		}

		Quaternion Rotation
		{
			get;
		}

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
