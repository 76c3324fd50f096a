/*
 * Simulates a video player for testing without decoding anything. A load is an iterator stepped
 * once per UpdateInternalState call, and playback is a timer on real time that fills the texture
 * with a solid colour. LoadVideo only stores the iterator, so the owner must keep calling
 * UpdateInternalState for the load to advance, for VideoReadyEvent to fire and for the position to
 * move. The request methods and the status getters share the flags loaded, videoStarted,
 * videoPlaying and videoFinished, and the getters derive playing, paused, stopped and finished
 * from their combination.
 */
using System.Collections;
using UnityEngine;

namespace Zenvoro.Content.Video
{
    [VideoFactory("Debug")]
    public class DebugVideoBridge : IVideoController, I3DVideo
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

        /// <summary>
        /// The getter divides position by duration and clamps to 0..1. The setter scales back: with
        /// Duration 5, a value of 0.4 seeks to 2.0, and 1.5 asks for 7.5, which SetPlaybackPosition
        /// clamps to 5.
        /// </summary>
        public float CurrentRelativePlaybackPosition
        {
            get { return Mathf.Clamp01(CalculateRelativePlaybackPosition(CurrentPlaybackPosition)); }
            set { SetPlaybackPosition(value * VideoDuration); }
        }

        //IVideoDimensions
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
            get { return GetVideoAspectRatio(); }
        }

        /// <summary>
        /// A texture assigned here is reused by the next load instead of a new 64x64 one. If it is
        /// not a Texture2D, the cast yields null and the colour fills are skipped.
        /// </summary>
        public Texture VideoTexture 
        { 
            get { return videoTex; }
            set { videoTex = value; }
        }

        public bool TextureFlipX
        {
            get { return false; }
        }

        public bool TextureFlipY
        {
            get { return false; }
        }

        //events
        public event VideoSequenceDelegate VideoReadyEvent;
        public event VideoSequenceDelegate VideoStartedEvent;
        public event VideoSequenceDelegate VideoPlayedEvent;
        public event VideoSequenceDelegate VideoPausedEvent;
        public event VideoSequenceDelegate VideoStoppedEvent;
        public event VideoSequenceDelegate VideoFinishedEvent;

        //Additional , specific
        public int LoadFrames = 5;
        /// <summary>
        /// Copied into vidLength only when a load completes, so a change made afterwards takes
        /// effect on the next load.
        /// </summary>
        public float Duration = 5f;

        bool loaded;
        float curPlaybackPos;

        bool videoFinished;
        bool videoPlaying;

        float vidLength;


        /// <summary>
        /// Real-time stamp of the last ready UpdateInternalState call, used to measure the playback
        /// time elapsed between calls.
        /// </summary>
        float prevTime;

        Texture videoTex;

        /// <summary>
        /// Pending load iterator; while it is non-null, IsLoading is true and every readiness-based
        /// getter reports false.
        /// </summary>
        IEnumerator loadOp;
        bool videoStarted;
        string error;
        string videoPath;

        ~DebugVideoBridge()
        {
            UnloadVideo();
        }

        /// <summary>
        /// Drops any pending iterator, which abandons that load, and resets the load and progress
        /// flags; curPlaybackPos and videoPlaying are not touched here.
        /// </summary>
        public void UnloadVideo()
        {
            if (loadOp != null)
            {
                loadOp = null;
            }

            videoPath = null;
            videoStarted = false;
            videoFinished = false;

            if (loaded)
            {
                loaded = false;
            }
        }

        public void LoadVideo(string atPath)
        {
            Debug.Log("DebugVideoBridge.LoadVideo: " + Time.frameCount + "\natPath: " + atPath);

            // Loading while a load is pending or finished unloads first, so only one iterator is
            // stepped at a time.
            if (loaded || loadOp != null)
            {
                UnloadVideo();
            }

            error = null;
            // Calling an iterator method runs none of its body; the waiting and setup happen
            // later, one step per MoveNext in UpdateInternalState.
            loadOp = LoadOpLogic(atPath);
        }

        void IVideoController.UpdateInternalState()
        {
            // Each call advances the load by one step. With LoadFrames 5, the first five calls
            // yield and the sixth runs the setup and returns false, so the ready event fires on
            // the sixth call and playback handling runs in that same call.
            if (loadOp != null)
            {
                bool hasMoreJumps = loadOp.MoveNext();

                if (!hasMoreJumps)
                { //has finished
                    loadOp = null;
                    RaiseVideoReadyEvent();
                }

                //has not finished - continue next update /jump 
            }

            if (!VideoReady)
                return;

            // realtimeSinceStartup makes playback speed independent of Time.timeScale.
            float dt = Time.realtimeSinceStartup - prevTime;

            if (videoPlaying)
            {
                curPlaybackPos += dt;

                // On reaching the duration, the texture turns black and videoStarted is cleared
                // with videoFinished set, so IsFinished becomes true while IsStopped stays false.
                if (curPlaybackPos >= vidLength)
                {

                    UpdateTexturePixels(videoTex as Texture2D, Color.black);

                    videoFinished = true;
                    videoStarted = false;
                    videoPlaying = false;

                    RaiseVideoFinishedEvent();
                }
                else
                {
                    // Alternates cyan and blue with frame parity so running playback is visible.
                    UpdateTexturePixels(videoTex as Texture2D, ((Time.frameCount % 2) != 0) ? Color.cyan : Color.blue);
                }
            }
            // Updated on every ready call, playing or not, so a paused video resumes without
            // counting the paused time.
            prevTime = Time.realtimeSinceStartup;
        }

        //(IE) Sequential Logic for LoadOp
        IEnumerator LoadOpLogic(string atPath)
        {
            // The post-increment compares before adding, so the loop yields exactly LoadFrames
            // times; zero or negative values complete on the first MoveNext.
            int stepCounter = 0;

            while (stepCounter++ < LoadFrames)
            {
                yield return false;
            }

            //begin load logic

            curPlaybackPos = 0;

            vidLength = Duration;
            videoPath = atPath;

            // Created once and kept across later loads.
            if (videoTex == null)
            {
                videoTex = new Texture2D(64, 64);
            }

            UpdateTexturePixels(videoTex as Texture2D, Color.white);

            

            // Set last, so GetIsReady stays false until the setup above has run.
            loaded = true; //end
        }

        /// <summary>
        /// Fills every pixel with one colour and uploads it with Apply; a null texture is ignored.
        /// </summary>
        void UpdateTexturePixels(Texture2D tex, Color toCol)
        {
            if (tex != null)
            {
                Color[] pixels = new Color[tex.width * tex.height];
                for (int i = 0; i < pixels.Length; ++i)
                {
                    pixels[i] = toCol;
                }
                tex.SetPixels(pixels);
                tex.Apply();
            }
        }

        //(IVS) Query Interface

        public void PauseRequest()
        {
            // Acts only while playing. videoStarted stays true, which makes IsPaused true
            // afterwards and lets PlayRequest resume from the current position.
            if (IsPlaying)
            {
                videoPlaying = false;
                bool didChange = (videoPlaying == false);

                if (didChange)
                {
                    RaiseVideoPausedEvent();
                }
            }
        }

        public void StopRequest()
        {
            if (GetIsReady() == false)
            {
                return;
            }

            // Captured before the flags change, so stopping an already stopped video raises no
            // event. Stopping a playing, paused or finished video raises it, since finished does
            // not count as stopped.
            bool wasStopped = GetIsStopped();
            videoPlaying = false;
            bool didChange = (videoPlaying == false);

            if (didChange)
            {
                videoStarted = false;

                if (wasStopped == false)
                {
                    RaiseVideoStoppedEvent();
                }
            }
        }

        //PlayRequest : Returns T if video already playing or if the video has successfully started to play.

        public bool PlayRequest(bool canResume)
        {

            if(VideoReady == false)
            {
                return false;
            }

            // Resuming is allowed only while a run has started, meaning paused or playing; after a
            // finish or stop, playback restarts at 0. Example: paused at 2.0 with canResume true
            // resumes at 2.0, while the same call after finishing starts at 0.
            if (canResume)
            {
                canResume = videoStarted;
            }

            float startPlaybackPosition = 0;

            if (canResume && (VideoFinished == false))
            {
                startPlaybackPosition = GetPlaybackPosition();
            }

            // Holds videoStarted from before this call. The started event fires, and prevTime is
            // reset, only on a fresh start; the played event fires on every call that passes the
            // ready check.
            bool wasPlaying = videoStarted;
            videoStarted = true;
            videoPlaying = true;

            videoFinished = false;
            curPlaybackPos = startPlaybackPosition;

            if (videoStarted)
            {
                if (!wasPlaying)
                {
                    prevTime = Time.realtimeSinceStartup;
                    RaiseVideoStartedEvent();
                }
                RaiseVideoPlayedEvent();
            }

            // Always true once the ready check has passed.
            return videoStarted;
        }

        //IVideoStatus IMPL

        bool GetIsLoading()
        {
            return (loadOp != null);
        }

        /// <summary>
        /// Ready requires no pending load, no error text and a completed load.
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

        bool GetIsPlaying()
        {
            return videoPlaying;
        }

        bool GetIsPaused()
        {
            if (GetIsReady() == false)
            {
                return false;
            }

            if (videoStarted == false)
            {
                return false;
            }

            if (videoPlaying)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stopped is the ready state with no run started and no finish pending, such as right
        /// after a load or after StopRequest on a playing video.
        /// </summary>
        bool GetIsStopped()
        {

            if (GetIsReady() == false)
            {
                return false;
            }

            if (videoStarted)
            {
                return false;
            }

            if (videoPlaying)
            {
                return false;
            }

            if (videoFinished)
            {
                return false;
            }

            return true;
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

        /// <summary>
        /// A zero duration, as before a load completes, returns 0 instead of dividing by zero.
        /// </summary>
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
        /// Clamps into 0..duration, so seeking to the duration while playing makes the next update
        /// report finished. When not ready, it returns false and leaves the position unchanged.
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
            return (videoTex != null) ? videoTex.width : 0;
        }
        int GetVideoHeight()
        {
            return (videoTex != null) ? videoTex.height : 0;
        }

        /// <summary>
        /// A zero height gives 0; the default 64x64 texture gives 1.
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
            // An event with no subscribers is null, and invoking it would throw.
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
