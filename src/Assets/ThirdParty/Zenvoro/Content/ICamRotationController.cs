using UnityEngine;

namespace Zenvoro.Content
{
	public interface ICamRotationController : ICameraController
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets or sets the rotation.
		/// <c>Angle</c> is assigned to the <c>z</c> component of <c>Rotation</c>.
		/// </summary>
		/// <value>The angle.</value>
		Quaternion Rotation
		{
			get;
			set;
		}

		Vector3 Forward
		{
			get;
			set;
		}

		/// <summary>
		/// Rotation, Forward and Bearing each have a setter. This interface does not say how they
		/// stay in step.
		/// </summary>
		float Bearing
		{
			get;
			set;
		}
		#endregion
	}
}
