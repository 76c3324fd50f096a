/*
 * Wraps a VideoPlayerHelper player behind the content video interfaces, and relies on a caller to
 * call UpdateInternalState every frame. LoadVideo only creates a load op; each update steps that
 * op until it finishes, takes its player, path and texture (or its error), and raises the ready
 * event. After that, each update steps an endless enumerator that pumps video frames and reports
 * the end of playback. Most queries and requests return defaults or do nothing until GetIsReady
 * holds. Play, pause and stop go to the player and raise matching events, guided by the
 * videoStarted and videoStopped flags.
 */
using UnityEngine;
using System.Collections;
using Zenvoro.Content.Video;
using System;

namespace Zenvoro.AR.QCAR.Video
{
	[VideoFactory("Vuforia")]
	public class VuforiaVideoBridge : IVideoController, IVideo, IVideoStatus, I3DVideo {
		/// <summary>
		/// Null until a load op finishes without error, and set back to null by UnloadVideo.
		/// </summary>
		VideoPlayerHelper vuforiaPlayer = null;
		Texture videoTex = null;
		/// <summary>
		/// Non-null means a load is pending, and GetIsLoading checks only this.
		/// </summary>
		VuforiaVideoLoadOp preparationOp = null;
		/// <summary>
		/// Frame pump created after a successful load, and dropped when it ends or throws.
		/// </summary>
		IEnumerator updateOp = null;
		/// <summary>
		/// True from a successful Play until a stop or the end of the video; it decides between a
		/// Started and a Played event and whether a resume is allowed.
		/// </summary>
		bool videoStarted = false;
		bool videoStopped = false;
		/// <summary>
		/// Once set, GetIsReady is false; LoadVideo clears it, but UnloadVideo leaves it.
		/// </summary>
		string error;
		string videoPath;
		
		public VuforiaVideoBridge() {}
		
		~VuforiaVideoBridge() {
			vuforiaPlayer = null; // the native player is stopped only on the main thread: its owner unloads it at destroy
			// Because the player was just nulled, this only clears the ops, path and flags.
			UnloadVideo();
		}
		
		/// <summary>
		/// Pending ops are dropped without being stepped again; videoTex and error keep their
		/// values.
		/// </summary>
		public void UnloadVideo() {
			if (preparationOp != null) preparationOp = null;
			if (updateOp != null) updateOp = null;
			
			videoPath = null;
			videoStarted = false;
			videoStopped = false;
			
			if (vuforiaPlayer != null) {
				vuforiaPlayer.Stop();
				vuforiaPlayer.Deinit();
				vuforiaPlayer = null;
			}
		}
		
		public void LoadVideo(string atPath) {
			Debug.LogError("LoadVideo: "+Time.frameCount+"\natPath: "+atPath);
			// An earlier player or pending load is released first, so only one load is alive at a
			// time.
			if (vuforiaPlayer != null || preparationOp != null) UnloadVideo();
			
			error = null;
			
			preparationOp = new VuforiaVideoLoadOp(atPath);
		}
		
		public event VideoSequenceDelegate VideoReadyEvent;
		public event VideoSequenceDelegate VideoStartedEvent;
		public event VideoSequenceDelegate VideoPlayedEvent;
		public event VideoSequenceDelegate VideoPausedEvent;
		public event VideoSequenceDelegate VideoStoppedEvent;
		public event VideoSequenceDelegate VideoFinishedEvent;
		/// <summary>
		/// The ready event fires once per load, on success or failure alike, so handlers should
		/// check Error or VideoReady.
		/// </summary>
		void IVideoController.UpdateInternalState() {
			if (preparationOp != null) {
				if (preparationOp.MoveNext() == false) {
					//Op is finished
					if (!string.IsNullOrEmpty(preparationOp.Error)) {
						// an error was raised
						error = preparationOp.Error;
					}
					else {
						// grab the results of the op
						vuforiaPlayer = preparationOp.VuforiaPlayer;
						videoPath = preparationOp.VideoPath;
						videoTex = preparationOp.VideoTex;
						
						// prepare the update op
						updateOp = UpdateVideoLogic();
					}
					
					//Cleanup the op
					preparationOp = null;
					
					Debug.Log("ZenvoroVuforiaVideoBridge.FinishedLoading: at frame"+ Time.frameCount +(string.IsNullOrEmpty(error)?String.Empty:("\nError: "+error)));
					
					//Raise the video ready event
					RaiseVideoReadyEvent();
				}
			}
			
			// While loading or after an error, the frame pump is not stepped.
			if (!VideoReady) return;
			
			// Handle video update operation
			if (updateOp != null) {
				bool opEnded = false;
				string opError = null;
				try {
					if (updateOp.MoveNext() == false) {
						opEnded = true;
					}
				} catch (Exception x) {
					opError = x.Message;
					opEnded = true;
				}
				
				if (opEnded) {
					updateOp = null;
					
					// grab the error message
					if (!string.IsNullOrEmpty(opError)) {
						error = opError;
					}
				}
			}
		}
		
		#region IVideo Var Overrides
		public string VideoPath {get{ return videoPath; }}
		public bool IsLoading { get { return GetIsLoading(); } }
		public bool VideoReady { get { return GetIsReady(); } }
		public string Error { get { return error; } }
		
		public bool IsPlaying { get { return GetIsPlaying(); } }
		public bool IsPaused { get { return GetIsPaused(); } }
		public bool IsStopped { get { return GetIsStopped(); } }
		public bool VideoFinished { get { return GetIsFinished(); } }
		
		public float VideoDuration { get { return GetVideoDuration(); } }
		public float CurrentPlaybackPosition { get { return GetPlaybackPosition(); } set { SetPlaybackPosition(value); } }
		public float CurrentRelativePlaybackPosition {
			// Example: position 12 of a 10 s video gives 1.2, clamped to 1; a duration of 0 gives
			// 0.
			get { return Mathf.Clamp01(CalculateRelativePlaybackPosition(CurrentPlaybackPosition)); }
			// Example: 0.5 of a 40 s video seeks to 20 s.
			set { SetPlaybackPosition(value * VideoDuration); }
		}
		
		public int VideoWidth { get { return GetVideoWidth(); } }
		public int VideoHeight { get { return GetVideoHeight(); } }
		public float VideoAspectRatio { get { return GetVideoAspectRatio(); } }
		#endregion
		
		#region IVideo2D Var Overrides
		public Texture VideoTexture {
			get { return videoTex; }
			set { videoTex = value; }
		}
		#endregion
		
		#region I3DVideo Var Overrides
		public bool TextureFlipX { get { return false; } } // flipping x doesn't seem to work.
		public bool TextureFlipY { get { return true; } } // flipping y seems to make the texture come out as expected.
		#endregion
		
		#region IVideoController Overrides
		/// <summary>
		/// Acts only while the player reports PLAYING or PLAYING_FULLSCREEN, and raises the event
		/// only if the player accepts the pause.
		/// </summary>
		public void PauseRequest() {
			if (IsPlaying) {
				bool result = vuforiaPlayer.Pause();
				if (result) RaiseVideoPausedEvent();
			}
		}
		
		public void StopRequest() {
			if (GetIsReady()) {
				bool stopped = vuforiaPlayer.Stop();
				// A refused Stop still counts when the player is already STOPPED or PAUSED.
				if (stopped == false) {
					var curState = vuforiaPlayer.GetStatus();
					if (curState == VideoPlayerHelper.MediaState.STOPPED) stopped = true;
					else if (curState == VideoPlayerHelper.MediaState.PAUSED) stopped = true;
				}
				
				// The Stopped event fires only on the change into the stopped state, not on
				// repeated requests.
				bool prevState = videoStopped;
				if (stopped) {
					videoStopped = true;
					videoStarted = false;
					if (prevState == false) RaiseVideoStoppedEvent();
				}
			}
		}
		
		public bool PlayRequest(bool canResume) {
			if (VideoReady == false) return false;
			
			if (canResume) canResume = videoStarted; // can only resume if the video has started at some point
			
			var position = 0f;
			// The position is kept only in states that have one. For example, paused at 7.5 s
			// plays from 7.5; NOT_READY, REACHED_END and STOPPED play from 0.
			if (canResume) {
				var curState = vuforiaPlayer.GetStatus();
				switch (curState) {
				case VideoPlayerHelper.MediaState.NOT_READY:
				case VideoPlayerHelper.MediaState.REACHED_END:
				case VideoPlayerHelper.MediaState.STOPPED:
					break;
				default:
					position = GetPlaybackPosition();
					break;
				}
			}
			
			bool prevStarted = videoStarted;
			
			videoStarted = vuforiaPlayer.Play(false, position);
			
			if (videoStarted) {
				// don't reraise video started if we just restarted due to a change in texture
				videoStopped = false;
				// Started fires only on a change from not started, while Played fires on every
				// successful play.
				if (prevStarted == false) {
					RaiseVideoStartedEvent();
				}
				RaiseVideoPlayedEvent();
			}
			
			return videoStarted;
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// The loop never exits by itself and ends only by throwing. On REACHED_END, clearing
		/// videoStarted makes Finished fire once and makes the next PlayRequest a fresh start.
		/// </summary>
		IEnumerator UpdateVideoLogic() {
			bool run = true;
			while (run) {
				// Update frames for movie texture
				VideoPlayerHelper.MediaState state = vuforiaPlayer.UpdateVideoData();
				
				if (state == VideoPlayerHelper.MediaState.NOT_READY)
					throw new System.Exception("Video attempted to update, but appears not ready");
				
				if (state == VideoPlayerHelper.MediaState.ERROR)
					throw new System.Exception("Error attempting to update video");
				
				if (state == VideoPlayerHelper.MediaState.REACHED_END) {
					if (videoStarted == true) {
						videoStarted = false;
						RaiseVideoFinishedEvent();
					}
				}
				
				// UpdateInternalState ignores the yielded value and only advances one step per
				// call.
				yield return false; // wait until all frames are updated
			}
		}
		bool GetIsLoading() {
			if (preparationOp == null) return false;
			return true;
		}
		
		bool GetIsReady() {
			if (vuforiaPlayer == null) return false;
			if (GetIsLoading() == true) return false;
			if (!string.IsNullOrEmpty(error)) return false;
			return true;
		}
		
		/// <summary>
		/// Checks only that a player exists, unlike the other state queries, which require
		/// GetIsReady.
		/// </summary>
		bool GetIsPlaying() {
			if (vuforiaPlayer != null) {
				var state = vuforiaPlayer.GetStatus();
				switch (state) {
				case VideoPlayerHelper.MediaState.PLAYING:
				case VideoPlayerHelper.MediaState.PLAYING_FULLSCREEN:
					return true;
				}
			}
			
			return false;
		}
		
		bool GetIsPaused() {
			if (GetIsReady() == false) return false;
			
			var state = vuforiaPlayer.GetStatus();
			if (state != VideoPlayerHelper.MediaState.PAUSED) return false;
			
			return true;
		}
		
		/// <summary>
		/// Reflects the flag set by StopRequest rather than the player's own status.
		/// </summary>
		bool GetIsStopped() {
			if (GetIsReady() == false) return false;
			if (videoStopped == false) return false;
			
			return true;
		}
		
		bool GetIsFinished() {
			if (GetIsReady() == false) return false;
			
			var state = vuforiaPlayer.GetStatus();
			if (state != VideoPlayerHelper.MediaState.REACHED_END) return false;
			
			return true;
		}
		
		#region Video Time
		float GetVideoDuration() {
			if (VideoReady) return vuforiaPlayer.GetLength();
			
			return 0f;
		}
		
		float GetPlaybackPosition() {
			if (GetIsReady() == false) return 0f;
			
			return vuforiaPlayer.GetCurrentPosition();
		}
		
		float CalculateRelativePlaybackPosition(float t) {
			float duration = GetVideoDuration();
			if (duration > 0) {
				return t / duration;
			}
			
			return 0f;
		}
		
		bool SetPlaybackPosition(float t) {
			if (VideoReady) {
				var duration = GetVideoDuration();
				// Example: with a 40 s duration, -3 seeks to 0 and 50 seeks to 40.
				t = Mathf.Clamp(t, 0f, duration);
				return vuforiaPlayer.SeekTo(t);
			}
			
			return false;
		}
		#endregion
		
		#region Video Meta
		int GetVideoWidth() {
			return vuforiaPlayer == null ? 0 : vuforiaPlayer.GetVideoWidth();
		}
		
		int GetVideoHeight() {
			return vuforiaPlayer == null ? 0 : vuforiaPlayer.GetVideoHeight();
		}
		
		float GetVideoAspectRatio() {
			int height = GetVideoHeight();
			// Guards the division; for example, 1920 by 1080 gives about 1.78, and a height of 0
			// gives 0.
			if (height < 1) return 0f;
			
			int width = GetVideoWidth();
			return (float)width / height;
		}
		#endregion
		
		/// <summary>
		/// Changes only iPhone paths without a "://" scheme. Everything before "Library/Caches/",
		/// or else before "Documents/", is replaced by "../../../"; for example,
		/// ".../Application/X/Documents/a.mp4" becomes "../../../Documents/a.mp4". All other paths
		/// are returned unchanged.
		/// </summary>
		string ProcessFilePath(string filePath)
		{
			// Adjust file path if required
			if ((!string.IsNullOrEmpty(filePath)) && (Application.platform == RuntimePlatform.IPhonePlayer))
			{
				if (filePath.Contains("://") == false) {
					// For Application.persistentDataPath or Application.temporaryCachePath, remove extra paths.
					// Getting Application.ExternalDocumentsPath or Application.ExternalCachesPath can also help if they are required
					var elemIndex = filePath.IndexOf("Library/Caches/");
					if (elemIndex == -1) elemIndex = filePath.IndexOf("Documents/");
					if (elemIndex != -1) {
						filePath = "../../../" + filePath.Remove(0, elemIndex); // remove leading "/Users/(USER)/Library/Developer/CoreSimulator/Devices/(SDK VERSION)/data/Containers/Data/Application/(APP ID)/"
					}
				}
			}
			return filePath;
		}
		#endregion
		
		#region Raise Events
		/// <summary>
		/// Each raiser copies the delegate to a local before the null check, so a handler removed
		/// between the check and the call cannot cause a null invocation.
		/// </summary>
		void RaiseVideoReadyEvent() { var eventRef = VideoReadyEvent; if (eventRef != null) eventRef(); }
		void RaiseVideoStartedEvent() { var eventRef = VideoStartedEvent; if (eventRef != null) eventRef(); }
		void RaiseVideoPlayedEvent() { var eventRef = VideoPlayedEvent; if (eventRef != null) eventRef(); }
		void RaiseVideoPausedEvent() { var eventRef = VideoPausedEvent; if (eventRef != null) eventRef(); }
		void RaiseVideoStoppedEvent() { var eventRef = VideoStoppedEvent; if (eventRef != null) eventRef(); }
		void RaiseVideoFinishedEvent() { var eventRef = VideoFinishedEvent; if (eventRef != null) eventRef(); }
		#endregion
	}
}
