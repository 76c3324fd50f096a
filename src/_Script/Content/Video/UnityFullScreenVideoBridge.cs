/*
 * Adapts Unity's Handheld full-screen movie player to the same controller interface. LoadVideo
 * only normalises the path and reports ready at once. PlayRequest hands the path to
 * Handheld.PlayFullScreenMovie, and UpdateInternalState then treats the video as finished once
 * vidFinishStep seconds of real time have passed since play. Pause, stop and seeking do not affect
 * the movie, paused and stopped are never reported, width and height are 0, and position and
 * duration are only stored fields.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
    [VideoFactory("UnityFullScreen")]
    public class UnityFullScreenVideoBridge : IVideoController
    {
        //ivideo
        public string VideoPath
        {
            get { return videoPath; }
        }

        public bool IsLoading
        {
            get { return GetIsLoading(); }
        }

        public bool VideoReady
        {
            get { return GetIsReady(); }
        }

        public string Error
        {
            get { return error; }
        }

        //ivideostatus
        public bool IsPlaying
        {
            get { return GetIsPlaying(); }
        }

        public bool IsPaused
        {
            get { return GetIsPaused(); }
        }

        public bool IsStopped
        {
            get { return GetIsStopped(); }
        }

        public bool VideoFinished
        {
            get { return GetIsFinished(); }
        }

        public float VideoDuration
        {
            get { return GetVideoDuration(); }
        }

        public float CurrentPlaybackPosition
        {
            get { return GetPlaybackPosition(); }
            set { SetPlaybackPosition(value); }
        }

        public float CurrentRelativePlaybackPosition
        {
            get { return Mathf.Clamp01(CalculateRelativePlaybackPosition(CurrentPlaybackPosition)); }
            set { SetPlaybackPosition(value * VideoDuration); }
        }

        public int VideoWidth
        {
            get { return GetVideoWidth(); }
        }

        public int VideoHeight
        {
            get { return GetVideoHeight(); }
        }

        public float VideoAspectRatio
        {
            get{ return GetVideoAspectRatio(); }
        }

        //events
        public event VideoSequenceDelegate VideoReadyEvent;
        public event VideoSequenceDelegate VideoStartedEvent;
        public event VideoSequenceDelegate VideoPlayedEvent;
        public event VideoSequenceDelegate VideoPausedEvent;
        public event VideoSequenceDelegate VideoStoppedEvent;
        public event VideoSequenceDelegate VideoFinishedEvent;

        //Unity specifc - fullscreen settings
        public Color BGColor = Color.black;
        public FullScreenMovieControlMode ControlMode;
        public FullScreenMovieScalingMode ScalingMode = FullScreenMovieScalingMode.AspectFit;

        bool loaded;

        float curPlaybackPos;

        float vidLength;
        float vidFinishStep = 0.5f; //quicker than 0.5s cannot detect after finished editor quit on iphone.
        /// <summary>
        /// Real time of the most recent play request; the finish check counts from here.
        /// </summary>
        float vidStartTime;

        bool videoStarted;
        bool videoFinished;

        string error; //for error condition that is not exeption
        string videoPath;

        ~UnityFullScreenVideoBridge()
        {
            UnloadVideo();
        }

        /// <summary>
        /// Resets flags only; no movie is stopped by this.
        /// </summary>
        public void UnloadVideo()
        {
            videoPath = null; 
            loaded = false;

            videoStarted = false;
            videoFinished = false;
        }

        public void LoadVideo(string atPath)
        {
            Debug.LogError("LoadVideo: " + Time.frameCount + "\natPath: " + atPath);

            if (loaded)
            {
                UnloadVideo();
            }

            error = null;

            //Ensures path is correct for Handheld API
            videoPath = (atPath.Contains("://")) ? atPath : "file://" + atPath;

            videoPath = videoPath.Replace(" ", "%20");

            loaded = true;

            videoStarted = false; 
            videoFinished = false; 

            // Raised synchronously inside LoadVideo, so subscribers must be attached before the
            // call.
            RaiseVideoReadyEvent();
        }

        void IVideoController.UpdateInternalState()
        {
            if (VideoReady == false)
                return;

            // Finish is inferred from time alone. With play at 10.0 and vidFinishStep 0.5, the
            // first update at or after 10.5 marks it finished. The event fires once, because
            // videoStarted is cleared.
            if ((videoStarted) && (Time.realtimeSinceStartup >= (vidStartTime + vidFinishStep)))
            { //check if video has finished playing
                videoStarted = false;
                videoFinished = true;

                RaiseVideoFinishedEvent();
            }
        }

        //(IVS) Query interface

        public void PauseRequest()
        {
            //fullscreen video cannot be paused
            if (IsPlaying)
            {
            }
        }

        public void StopRequest()
        {
            //fullscreen video cannot be stopped
            if (IsPlaying)
            {
            }
        }

        //PlayRequest : Returns T if video already playing or if the video has successfully started to play.

        public bool PlayRequest(bool canResume)
        {
            // canResume is ignored; every call restarts the movie from its start.
            if (VideoReady == false)
            {
                return false;
            }

            //fullscreen video cannot be resumed
            vidStartTime = Time.realtimeSinceStartup;
            videoFinished = false;

            Debug.Log("UnityFullScreenVideoBridge.Attempting to play: " + videoPath);
            // If the call returns false, the video counts as not playing and no events fire;
            // vidStartTime and videoFinished are already reset by then.
            videoStarted = Handheld.PlayFullScreenMovie(videoPath, BGColor, ControlMode, ScalingMode);

            if (videoStarted)
            {
                RaiseVideoStartedEvent();   //would occur n-times for n-plays. Also, could be out-of-sync 
                RaiseVideoPlayedEvent();
            }

            return videoStarted;
        }

        //IVideoStatus IMPL

        bool GetIsLoading()
        {
            return false;
        }

        /// <summary>
        /// GetIsLoading is always false, so readiness depends only on the error text and loaded.
        /// </summary>
        bool GetIsReady()
        {
            if (GetIsLoading())
            {
                return false;
            }

            if (!string.IsNullOrEmpty(error))
            {
                return false;
            }

            return loaded;
        }

        /// <summary>
        /// Playing lasts from a successful play until the finish check clears videoStarted.
        /// </summary>
        bool GetIsPlaying()
        {
            return videoStarted;
        }

        bool GetIsPaused()
        {
            return false;
        }

        bool GetIsStopped()
        {
            return false;
        }

        bool GetIsFinished()
        {
            if (GetIsReady() == false)
            {
                return false;
            }

            if (!videoFinished)
            {
                return false;
            }

            return true;
        }

        float GetVideoDuration()
        {
            return VideoReady ? vidLength : 0f;
        }

        float GetPlaybackPosition()
        {
            if (GetIsReady() == false)
            {
                return 0f;
            }

            return curPlaybackPos;
        }

        float CalculateRelativePlaybackPosition(float t)
        {
            float d = GetVideoDuration();
            if (d > 0)
            {
                return t / d;
            }

            return 0f;
        }

        /// <summary>
        /// Only stores the value, clamped to 0..vidLength; the full-screen movie itself is not
        /// seeked.
        /// </summary>
        bool SetPlaybackPosition(float t)
        {
            if (VideoReady == false)
            {
                return false;
            }

            float maxPlaybackPosition = GetVideoDuration();
            t = Mathf.Clamp(t, 0, maxPlaybackPosition);

            curPlaybackPos = t;
            return true;
        }

        //video size
        int GetVideoWidth()
        {
            return 0;
        }

        int GetVideoHeight()
        {
            return 0;
        }

        /// <summary>
        /// Width and height are both 0 here, so this always returns 0.
        /// </summary>
        float GetVideoAspectRatio()
        {
            int height = GetVideoHeight();
            if (height < 1)
            {
                return 0;
            }

            int width = GetVideoWidth();

            return (float)width / height;
        }

        //send events
        void RaiseVideoReadyEvent()
        {
            // An event with no subscribers is null, hence the check before invoking.
            if (VideoReadyEvent != null)
            {
                VideoReadyEvent();
            }
        }

        void RaiseVideoStartedEvent()
        {
            if (VideoStartedEvent != null)
            {
                VideoStartedEvent();
            }
        }

        void RaiseVideoPlayedEvent()
        {
            if (VideoPlayedEvent != null)
            {
                VideoPlayedEvent();
            }
        }

        void RaiseVideoPausedEvent()
        {
            if (VideoPausedEvent != null)
            {
                VideoPausedEvent();
            }
        }

        void RaiseVideoStoppedEvent()
        {
            if (VideoStoppedEvent != null)
            {
                VideoStoppedEvent();
            }
        }

        void RaiseVideoFinishedEvent()
        {
            if (VideoFinishedEvent != null)
            {
                VideoFinishedEvent();
            }
        }
    }
}
