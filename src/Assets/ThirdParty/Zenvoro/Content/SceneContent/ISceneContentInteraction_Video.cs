/*
 * A video interaction with start, stop and finish events, playback calls and a full-screen flag.
 */
using System;

namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_Video : ISceneContentInteraction
	{
		event Action VidStartedEvent;
		event Action VidStoppedEvent;
		event Action VidFinishedEvent;

		/// <summary>
		/// Callers that leave out canResume pass true.
		/// </summary>
		void PlayVideo(bool canResume = true);
		void PauseVideo();
		void StopVideo();

		bool IsFullScreenVideo
		{
			get;
		}
	}
}
