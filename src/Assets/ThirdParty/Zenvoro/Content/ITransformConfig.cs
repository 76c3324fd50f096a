/*
 * Transform settings for a component; position and rotation are each nullable, so either can be
 * left unset.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface ITransformConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		Vector3? Position
		{
			get;
		}

		Quaternion? Rotation
		{
			get;
		}
		#endregion
	}
}
