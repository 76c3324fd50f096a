/*
 * Stores a marker's names, a pivot offset and rotation, and two behaviour flags that both default
 * to true. IMarkerConfig exposes all of this read-only, while IMarkerConfigController lets callers
 * read and change only the two flags. The pivot changes only through SetPivotPoint and
 * SetPivotRotation.
 */
using UnityEngine;
using Zenvoro.Exceptions;
using Zenvoro.Utility;
using Ionic.Zlib;

namespace Zenvoro.Content
{
	public class MarkerConfig : IComponentConfig, IMarkerConfig, IMarkerConfigController
	{
		#region Content

		public string 		MarkerName;
		public string 		DisplayName;
		public string 		RelevantARPName;

		public bool 		CanBeReplacedByOtherModule 	= true;
		public bool 		DeactivateOnTrackingLost 	= true;

		/// <summary>
		/// Defaults to Vector3.zero, meaning no offset until SetPivotPoint is called.
		/// </summary>
		private Vector3		pivotPoint;
		/// <summary>
		/// Starts as the identity rotation, because a default Quaternion is all zeros and is not a
		/// valid rotation.
		/// </summary>
		private Quaternion	pivotRotation				= Quaternion.identity;

		#endregion

		#region IMarkerConfig

		#region Accessors

		string		IMarkerConfig.MarkerName		{ get { return MarkerName; } }
		string 		IMarkerConfig.DisplayName		{ get { return DisplayName; } }
		string 		IMarkerConfig.RelevantARPName	{ get { return RelevantARPName; } }

		Vector3 	IMarkerConfig.RelativePivotPoint	{ get { return pivotPoint; } }
		Quaternion 	IMarkerConfig.Rotation				{ get { return pivotRotation; } }
		
		bool 		IMarkerConfig.CanBeReplacedByOtherModule
		{
			get { return CanBeReplacedByOtherModule; }
		} // End of IMarkerConfig.CanBeReplacedByOtherModule

		bool		IMarkerConfig.DeactivateOnTrackingLost
		{
			get { return DeactivateOnTrackingLost; }
		} // End of IMarkerConfig.DeactivateOnTrackingLost

		/// <summary>
		/// These explicit implementations use the same public fields as IMarkerConfig, so a change
		/// made through the controller is seen by every reader.
		/// </summary>
		bool IMarkerConfigController.CanBeReplacedByOtherModule
		{
			get { return CanBeReplacedByOtherModule; }
			set { CanBeReplacedByOtherModule = value; }
		} // End of IMarkerConfigController.CanBeReplacedByOtherModule

		bool IMarkerConfigController.DeactivateOnTrackingLost
		{
			get { return DeactivateOnTrackingLost; }
			set { DeactivateOnTrackingLost = value; }
		} // End of IMarkerConfigController.DeactivateOnTrackingLost

		#endregion

		#region Methods

		public void SetPivotPoint(Vector3 toVal)
		{
			pivotPoint = toVal;
		} // End of MarkerConfig.SetPivotPoint

		public void SetPivotRotation(Quaternion toVal)
		{
			pivotRotation = toVal;
		} // End of MarkerConfig.SetPivotRotation

		#endregion

		#endregion
	} // End of MarkerConfig
} // End of namespace Zenvoro.Content
