using UnityEngine;

namespace Zenvoro.AR.QCAR.Video
{
	/// <summary>
	/// Read-only access to the player, its texture and the video path.
	/// </summary>
	public interface IVuforiaVideoLoader
	{
		/// <summary>
		/// The vuforia player.
		/// </summary>
		VideoPlayerHelper VuforiaPlayer { get; }

		/// <summary>
		/// The video tex.
		/// </summary>
		Texture VideoTex { get; }

		/// <summary>
		/// Gets the video path.
		/// </summary>
		/// <value>The video path.</value>
		string VideoPath { get; }
	}
}
