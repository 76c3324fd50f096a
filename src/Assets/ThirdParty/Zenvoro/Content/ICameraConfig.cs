/*
 * Optional Unity camera settings: projection mode, orthographic size, field of view, near and far
 * clip, and background colour. Each one is nullable, so it can be absent.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Camera config.
	/// </summary>
	public interface ICameraConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		bool? Orthographic
		{
			get;
		}

		float? OrthographicSize
		{
			get;
		}

		float? FOV
		{
			get;
		}

		float? NearClip
		{
			get;
		}

		float? FarClip
		{
			get;
		}

		Color? BgColor
		{
			get;
		}
		#endregion
	}
}
