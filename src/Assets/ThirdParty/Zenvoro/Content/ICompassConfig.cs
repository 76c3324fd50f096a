/*
 * Optional compass settings: rotation axis, flags for true heading, magnetic heading or the
 * gravity vector, update step, rate, and offset jump angle. Each one is nullable, so it can be
 * absent.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Compass config.
	/// </summary>
	public interface ICompassConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		Vector3? RotationAxis
		{
			get;
		}

		bool? UseTrueHeading
		{
			get;
		}

		bool? UseMagneticHeading
		{
			get;
		}

		bool? UseGravityVector
		{
			get;
		}

		float? UpdateStep
		{
			get;
		}

		float? Rate
		{
			get;
		}

		float? OffsetJumpAngle
		{
			get;
		}
		#endregion
	}
}
