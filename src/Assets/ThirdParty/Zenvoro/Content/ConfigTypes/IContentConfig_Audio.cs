using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Content config_ audio.
	/// </summary>
	public interface IContentConfig_Audio : IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets a value indicating whether this instance has 3D sound.
		/// </summary>
		/// <value><c>true</c> if this instance has 3D sound; otherwise, <c>false</c>.</value>
		bool ThreeDSound
		{
			get;
		}

		/// <summary>
		/// Gets the minimum distance.
		/// </summary>
		/// <value>The minimum distance.</value>
		float MinDistance
		{
			// MinDistance and MaxDistance are plain floats. Nothing here requires the minimum to
			// be below the maximum.
			get;
		}

		/// <summary>
		/// Gets the max distance.
		/// </summary>
		/// <value>The max distance.</value>
		float MaxDistance
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance automatic play.
		/// </summary>
		/// <value><c>true</c> if this instance automatic play; otherwise, <c>false</c>.</value>
		bool AutoPlay
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance loop.
		/// </summary>
		/// <value><c>true</c> if this instance loop; otherwise, <c>false</c>.</value>
		bool Loop
		{
			// Loop is independent of AutoPlay. Both flags are read separately.
			get;
		}

		/// <summary>
		/// Gets the volume.
		/// </summary>
		/// <value>The volume.</value>
		float Volume
		{
			// This interface sets no range on Volume.
			get;
		}

		#endregion
	}
}
