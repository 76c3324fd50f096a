// Video bridges picked by name through [VideoFactory].
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.AR.QCAR.Video;
using Zenvoro.Content.Video;

namespace eldalio.Tests
{
	/// <summary>
	/// Checks that VideoFactory names map to their bridge types, then plays a clip through the
	/// Vuforia bridge. The controller is pumped by calling UpdateInternalState once per frame, both
	/// while loading and while playing. Counting the finished event ends the playback wait.
	/// </summary>
	[QnDTestFixture]
	public class VideoBridgeTests
	{
		[QnDTest]
		public IEnumerator VuforiaVideoPlaysForTheFileLength()
		{
			Assert.IsInstanceOf<DebugVideoBridge>(VideoFactoryAttribute.CreateInstanceOfType("Debug"));
			Assert.IsInstanceOf<UnityFullScreenVideoBridge>(VideoFactoryAttribute.CreateInstanceOfType("UnityFullScreen"));
			IVideoController video = VideoFactoryAttribute.CreateInstanceOfType("Vuforia") as IVideoController;
			Assert.IsInstanceOf<VuforiaVideoBridge>(video);
			int finished = 0;
			video.VideoFinishedEvent += () => finished++;

			// Loading is polled, not awaited: IsLoading is checked after each UpdateInternalState
			// call.
			video.LoadVideo(Application.dataPath + "/Tests/Zenvoro/Data/I/Video/clip.mp4");
			while (video.IsLoading)
			{
				video.UpdateInternalState();
				yield return null;
			}
			// If the video did not get ready, its Error becomes the failure message.
			Assert.True(video.VideoReady, video.Error);
			Assert.AreEqual(0.5f, video.VideoDuration);
			// 320 by 240 gives 4/3, about 1.333.
			Assert.AreEqual(320f / 240f, video.VideoAspectRatio);
			Assert.NotNull(((I3DVideo)video).VideoTexture);

			Assert.True(video.PlayRequest(false));
			while (finished == 0)
			{
				video.UpdateInternalState();
				yield return null;
			}
			Assert.True(video.VideoFinished);
			// After finishing, the relative position is exactly 1.
			Assert.AreEqual(1f, video.CurrentRelativePlaybackPosition);
		}

	}
}
