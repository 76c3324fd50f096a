/*
 * Plays a video onto one or more materials through a controller chosen by the PlayerType name via
 * VideoFactoryAttribute. If no class matches, a do-nothing controller carrying an error is used
 * instead. The controller is created lazily on first access. Every frame, Update drives a small
 * state machine from shouldPlay, shouldResume and playRequested, loading the video, replaying it,
 * or giving up on error. It then writes the current video texture, or a key frame texture, into
 * each material map and mirrors UVs through scale and offset when the controller reports flipped
 * textures. Controller events are re-raised as this component's own events, and they are
 * subscribed on every load and unsubscribed on every unload.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content.Video
{
    public class VideoTexturePlayerBehaviour : MonoBehaviour, I3DVideo, I3DVideoRenderer
    {
        // ---- Types

        private class EmptyVidControllerImpl : IVideoController, I3DVideo
        {
            // ---- Fields

            private string error;

            // ---- Constructors

            public EmptyVidControllerImpl()
                : this(error: null)
            { }

            /// <summary>
            /// Stands in when no real controller can be created. It reports not ready, not loading
            /// and not playing, and its only state is the error string. Update reads that error,
            /// logs it and stops trying to play.
            /// </summary>
            public EmptyVidControllerImpl(string error)
            {
                SetError(error);
            }

            // ---- Events
            public event VideoSequenceDelegate VideoReadyEvent;
            /// <summary>
            /// None of these events is raised inside this class, so handlers attached to it never
            /// run.
            /// </summary>
            public event VideoSequenceDelegate VideoStartedEvent;
            public event VideoSequenceDelegate VideoPlayedEvent;
            public event VideoSequenceDelegate VideoPausedEvent;
            public event VideoSequenceDelegate VideoStoppedEvent;
            public event VideoSequenceDelegate VideoFinishedEvent;

            // ---- Methods

            public void SetError(string error)
            {
                this.error = error;
            }

            public string VideoPath
            {
                get { return null; }
            }

            public bool IsLoading
            {
                get { return false; }
            }

            public bool VideoReady
            {
                get { return false; }
            }

            public string Error
            {
                get { return error; }
            }

            public bool IsPlaying
            {
                get { return false; }
            }

            public bool IsPaused
            {
                get { return false; }
            }

            public bool IsStopped { get { return false; } }

            public bool VideoFinished {
                get { return false; }
            }

            public float VideoDuration
            {
                get { return 0f; }
            }

            public float CurrentPlaybackPosition
            {
                get { return 0f; }
                set { }
            }

            public float CurrentRelativePlaybackPosition
            {
                get { return 0f; }
                set { }
            }

            public int VideoWidth
            {
                get { return 0; }
            }

            public int VideoHeight
            {
                get { return 0; }
            }

            public float VideoAspectRatio
            {
                get { return 0f; }
            }

            public Texture VideoTexture
            {
                get { return null; }
                set { }
            }

            public bool TextureFlipX { get { return false; } }
            public bool TextureFlipY { get { return false; } }

            public void LoadVideo(string atPath)
            {

            }

            public void PauseRequest()
            {

            }

            public void StopRequest()
            {

            }

            /// <summary>
            /// Returning false tells the caller the play did not start, so the behaviour keeps its
            /// playRequested flag set.
            /// </summary>
            public bool PlayRequest(bool canResume)
            {
                return false;
            }

            public void UnloadVideo()
            {

            }

            public void UpdateInternalState()
            {

            }
        }

        // ---- Fields

        public string PlayerType = "Vuforia";

        /// <summary>
        /// The path that Update loads when play is wanted and nothing is ready. LoadVideo and
        /// OnVideoReady both overwrite it, so it tracks what the controller actually holds.
        /// </summary>
        public string InitialVideoPath;

        /// <summary>
        /// When this is set, KeyFrameTex replaces the live texture whenever the controller is not
        /// actively playing or paused on a loaded video. See the condition in Update.
        /// </summary>
        public bool ApplyKeyFrameTex;
        public Texture KeyFrameTex;

        /// <summary>
        /// Read only once in Start, where each non-null entry is wrapped and added, and then set to
        /// null.
        /// </summary>
        public MaterialTextureMap[] InitialMaps = new[] { new MaterialTextureMap() };

        public bool PlayAutomatically;
        /// <summary>
        /// When set, disabling pauses the video and re-enabling resumes it, instead of leaving it
        /// playing or restarting it.
        /// </summary>
        public bool PauseResumeOnEnable;
        public bool Loop;

        /// <summary>
        /// Set by PlayRequest and cleared only when the controller accepts a play. This lets a
        /// finished, non-looping video be replayed, and a failed attempt is retried the next frame.
        /// </summary>
        private bool playRequested;

        private List<VideoTextureMaterialMap> materialMaps = new List<VideoTextureMaterialMap>();

        /// <summary>
        /// Update checks this field directly, so it only updates a controller that already exists.
        /// The properties below create the controller on first access.
        /// </summary>
        private IVideoController vidController;
        private I3DVideo vidInterface;

        // Since video can be stopped/paused at any time, we need to track when we want the video to play so we can
        // play as soon as we can.
        private bool shouldPlay;
        /// <summary>
        /// Passed to the controller's PlayRequest so it can resume from the paused position instead
        /// of starting over. OnEnable and PlayRequest set it, and UnloadVideo and a non-looping
        /// finish clear it.
        /// </summary>
        private bool shouldResume;

        /// <summary>
        /// Holds the controller's texture from the most recent frame. The key frame swap does not
        /// overwrite it.
        /// </summary>
        private Texture lastKnownVideoTex;

        // ---- Events

        public event VideoSequenceDelegate VideoReadyEvent;
        public event VideoSequenceDelegate VideoStartedEvent;
        public event VideoSequenceDelegate VideoPlayedEvent;
        public event VideoSequenceDelegate VideoPausedEvent;
        public event VideoSequenceDelegate VideoStoppedEvent;
        public event VideoSequenceDelegate VideoFinishedEvent;

        // ---- Methods

        private IVideoController VideoController
        {
            // CreateVideoController falls back to the empty implementation, so after the first
            // access this is never null. The null checks in RegisterVideoEvents and
            // UnregisterVideoEvents therefore always pass.
            get
            {
                if (vidController == null)
                {
                    vidController = CreateVideoController(PlayerType);
                }

                return vidController;
            }
        }

        private I3DVideo VideoInterface
        {
            get
            {
                if (vidInterface == null)
                {
                    // If the controller does not implement I3DVideo, this stays null and the cast
                    // is retried on each access. Update then skips material updates entirely.
                    vidInterface = VideoController as I3DVideo;
                }

                return vidInterface;
            }
        }

        /// <summary>
        /// The order matters: the controller first refreshes its own state, then the play state
        /// machine acts on that state, then materials get the texture for the state this frame ends
        /// in.
        /// </summary>
        private void Update()
        {
            if (vidController != null)
            {
                // Controllers with a live video should update the Texture they are playing on.
                vidController.UpdateInternalState();
            }

            // Polls only while play is wanted and the controller is not already playing. Because
            // of the short-circuit, no controller is created here while shouldPlay is false.
            if (shouldPlay && !VideoController.IsPlaying)
            {
                bool readyToPlay;

                // if a video play was requested, check if we're ready to play
                if (!string.IsNullOrEmpty(VideoController.Error))
                {
                    // something went wrong.
                    Debug.LogError("ZenvoroVideoTexturePlayerBehaviour.Failed to play video: " + VideoController.Error);
                    // Clearing the flag stops the retry loop and the repeated error log until
                    // someone calls PlayRequest again.
                    shouldPlay = false;
                    readyToPlay = false;
                }
                else if (!VideoController.VideoReady)
                {
                    // we're not ready to play, wait until we are.

                    if (!VideoController.IsLoading)
                    {
                        // initialize player
                        LoadVideo(this.InitialVideoPath);
                        // LoadVideo calls UnloadVideo, which clears shouldPlay. Setting it back
                        // keeps Update polling until the load finishes.
                        shouldPlay = true;
                    }

                    readyToPlay = false;
                }
                else if (VideoController.VideoFinished)
                {
                    // the video is done playing
                    readyToPlay = Loop || playRequested; // if the video is set to loop or the user just requested to play,
                                                         // set ready to play TRUE
                    if (!readyToPlay)
                    {
                        shouldPlay = false;
                    }
                }
                else
                {
                    // the video is ready and we're not done playing, so we are ready to play.
                    readyToPlay = true;
                }

                if (readyToPlay)
                {
                    Debug.Log("ZenvoroVideoTexturePlayerBehaviour.We are attempting to play: " +
                        "Finished: " + VideoController.VideoFinished + "\n" + "error: " + VideoController.Error);
                    // If the controller refuses, playRequested stays set and the attempt repeats
                    // next frame while shouldPlay holds.
                    if (VideoController.PlayRequest(shouldResume))
                    {
                        playRequested = false;
                    }
                }
            }


            // Accessing VideoInterface creates the controller on the first frame, even if play was
            // never requested.
            if (VideoInterface != null)
            {
                lastKnownVideoTex = VideoInterface.VideoTexture;

                var useTex = lastKnownVideoTex;
                var isDynamicTex = true;

                // if the video player is in an invalid state, use the "key frame" texture (i.e., a "freeze" frame of the video product)
                if (ApplyKeyFrameTex
                    && (vidController == null || !vidController.VideoReady   // can't be playing if it's not loaded
                        || vidController.IsLoading
                        || vidController.IsStopped // stopped gives v. bad renders on iphone
                        || vidController.VideoFinished
                        || (!vidController.IsPlaying && !vidController.IsPaused)))
                {
                    useTex = KeyFrameTex;
                    // The key frame is a still texture, so the video flip is not applied and maps
                    // get their initial scale and offset.
                    isDynamicTex = false; ;
                }

                UpdateMaterials(withTex: useTex, applyVideoScaling: isDynamicTex);
            }
        }

        /// <summary>
        /// AddMap skips duplicates of the same map, so repeated InitialMaps entries are added once.
        /// With PlayAutomatically, setting shouldPlay is enough, because the next Update loads
        /// InitialVideoPath and plays it.
        /// </summary>
        private void Start()
        {
            if (InitialMaps != null)
            {
                for (int i = 0; i < InitialMaps.Length; i++)
                {
                    if (InitialMaps[i] != null)
                    {
                        AddMap(InitialMaps[i]);
                    }
                }

                InitialMaps = null;
            }

            if (PlayAutomatically)
            {
                shouldPlay = true;
            }
        }

        private void OnEnable()
        {
            // Only a video that was wanted playing is resumed. OnDisable below keeps shouldPlay
            // true for exactly this case.
            if (PauseResumeOnEnable && shouldPlay)
            {
                shouldResume = true;
            }
        }

        private void OnDisable()
        {
            if (PauseResumeOnEnable && shouldPlay)
            {
                // PauseRequest clears shouldPlay, so it is restored afterwards. That way OnEnable
                // knows to resume, and Update resumes play once the component runs again.
                PauseRequest();
                shouldPlay = true;
            }
        }

        private void OnDestroy()
        {
            // This unregisters events and unloads through the field, so a component that never
            // created a controller does not create one here.
            UnloadVideo();
        }

        /// <summary>
        /// These pass-through properties go through VideoController, so reading any of them creates
        /// the controller if it does not exist yet.
        /// </summary>
        public string VideoPath
        {
            get { return VideoController.VideoPath; }
        }

        public bool IsLoading
        {
            get { return VideoController.IsLoading; }
        }

        public bool VideoReady
        {
            get { return VideoController.VideoReady; }
        }

        public bool IsPlaying
        {
            get { return VideoController.IsPlaying; }
        }

        public bool IsPaused
        {
            get { return VideoController.IsPaused; }
        }

        public bool IsStopped
        {
            get { return VideoController.IsStopped; }
        }

        public bool VideoFinished
        {
            get { return VideoController.VideoFinished; }
        }

        public string Error
        {
            get { return VideoController.Error; }
        }

        public float VideoDuration
        {
            get { return VideoController.VideoDuration; }
        }

        /// <summary>
        /// The current playback position of the active video, in seconds.
        /// </summary>
        public float CurrentPlaybackPosition
        {
            get { return VideoController.CurrentPlaybackPosition; }
            set { VideoController.CurrentPlaybackPosition = value; }
        }

        /// <summary>
        /// The current playback position as a ratio of position : duration.
        /// </summary>
        public float CurrentRelativePlaybackPosition
        {
            get { return VideoController.CurrentRelativePlaybackPosition; }
            set { VideoController.CurrentRelativePlaybackPosition = value; }
        }

        public int VideoWidth
        {
            get { return VideoController.VideoWidth; }
        }

        public int VideoHeight
        {
            get { return VideoController.VideoHeight; }
        }

        public float VideoAspectRatio
        {
            get { return VideoController.VideoAspectRatio; }
        }

        public Texture VideoTexture
        {
            get { return VideoInterface.VideoTexture; }
            set { VideoInterface.VideoTexture = value; }
        }

        public bool TextureFlipX
        {
            // Evaluating VideoInterface first performs the lazy creation and cast, so the direct
            // read of the field afterwards is on a non-null interface.
            get { return VideoInterface != null && vidInterface.TextureFlipX; }
        }

        public bool TextureFlipY
        {
            get { return VideoInterface != null && vidInterface.TextureFlipY; }
        }

        /// <summary>
        /// Tell the playback controller we want to start playing.
        /// This doesn't immediately start video playback - this flags the player to start as soon as all media is ready
        /// to be played.
        /// </summary>
        public bool PlayRequest(bool canResume)
        {
            // If the controller holds a video other than InitialVideoPath, for example because the
            // path was changed after loading, the video is unloaded so that a later Update can
            // load the wanted path. The flags are set after this because UnloadVideo clears them.
            // The call always returns true, because it only records the wish to play.
            if (VideoReady && VideoPath != InitialVideoPath)
            {
                // the video controller has loaded a different video than this component wants to play! Unload the
                // active video.
                UnloadVideo();
            }

            shouldPlay = true;
            shouldResume = canResume;
            playRequested = true;
            return true;
        }

        public void PauseRequest()
        {
            // Clearing shouldPlay first keeps Update from immediately requesting play again on a
            // paused video.
            shouldPlay = false;
            VideoController.PauseRequest();
        }

        public void StopRequest()
        {
            shouldPlay = false;
            VideoController.StopRequest();
        }

        /// <summary>
        /// Load the assigned/previously assigned video path.
        /// </summary>
        public void LoadVideo()
        {
            LoadVideo(InitialVideoPath);
        }


        /// <summary>
        /// Unload any active video and load the media at the given path.
        /// </summary>
        /// <param name="atPath">Path of the media resource.</param>
        public void LoadVideo(string atPath)
        {
            // release any existing video.
            UnloadVideo();

            // Set after UnloadVideo, so the path that PlayRequest compares against is the one
            // being loaded.
            this.InitialVideoPath = atPath;

            // Handlers are attached before LoadVideo so a ready event raised during loading is
            // caught. UnloadVideo detached them just before, so each load leaves exactly one
            // subscription per event.
            RegisterVideoEvents();

            VideoController.LoadVideo(atPath);
        }

        /// <summary>
        /// Unload any active video playback.
        /// </summary>
        public void UnloadVideo()
        {
            // The field is checked so that unloading never creates a controller. The play flags
            // are cleared either way.
            if (vidController != null)
            {
                UnregisterVideoEvents();
                vidController.UnloadVideo();
            }

            shouldPlay = false;
            shouldResume = false;
        }

        public IMaterialTextureMap[] MaterialMaps
        {
            // Returns a new array of the VideoTextureMaterialMap wrappers, not the maps that were
            // passed in, so they do not compare equal to what callers added.
            get { return materialMaps.ToArray(); }
            set
            {
                // clear all maps and move on
                ClearMaps();

                // if there is an array value, attempt to set the values
                if (value != null && value.Length > 0)
                {
                    // Add a builder for every material + videoSource pair
                    for (int i = 0; i < value.Length; i++)
                    {
                        AddMap(value[i]);
                    }
                }
            }
        }

        public Material[] Materials
        {
            get { return materialMaps.Select(m => m.Mat).ToArray(); }
        }

        public void AddMap(IMaterialTextureMap map)
        {
            // Duplicates are detected by reference on the wrapped map, so adding the same object
            // twice keeps one wrapper.
            if (map != null && !materialMaps.Any(m => m.Map == map)) // do not duplicate videoTexBuilder data
            {
                materialMaps.Add(new VideoTextureMaterialMap(map));
            }
        }

        public void RemoveMap(IMaterialTextureMap map)
        {
            // revert the forward-facing data used for rendering
            foreach (VideoTextureMaterialMap m in materialMaps.Where(m => m.Map == map))
            {
                // A scale factor of one writes back the initial scale and offset, undoing any flip
                // before the wrapper is dropped.
                FlipMaterialMap(m, scaleFactor: Vector2.one);
            }

            materialMaps.RemoveAll(m => m.Map == map);
        }

        public void ClearMaps()
        {
            // Each RemoveMap removes at least the entry at index 0, so the count shrinks every
            // pass and the loop ends.
            while (materialMaps.Count > 0)
            {
                RemoveMap(materialMaps[0].Map);
            }
        }

        private void RegisterVideoEvents()
        {
            if (VideoController != null)
            {
                VideoController.VideoReadyEvent += OnVideoReady;
                VideoController.VideoStartedEvent += OnVideoStarted;
                VideoController.VideoFinishedEvent += OnVideoFinished;
                VideoController.VideoPlayedEvent += OnVideoPlayed;
                VideoController.VideoPausedEvent += OnVideoPaused;
                VideoController.VideoStoppedEvent += OnVideoStopped;
            }
        }

        private void UnregisterVideoEvents()
        {
            if (VideoController != null)
            {
                VideoController.VideoReadyEvent -= OnVideoReady;
                VideoController.VideoStartedEvent -= OnVideoStarted;
                VideoController.VideoFinishedEvent -= OnVideoFinished;
                VideoController.VideoPlayedEvent -= OnVideoPlayed;
                VideoController.VideoPausedEvent -= OnVideoPaused;
                VideoController.VideoStoppedEvent -= OnVideoStopped;
            }
        }

        #region Video Player Events

        private void OnVideoReady()
        {
            // Adopting the controller's path here keeps PlayRequest from treating the loaded video
            // as a different one and unloading it.
            InitialVideoPath = VideoController.VideoPath; // keep track of the actually playing video path.
            RaiseVideoReadyEvent();
        }

        private void OnVideoStarted()
        {
            RaiseVideoStartedEvent();
        }

        private void OnVideoFinished()
        {
            RaiseVideoFinishedEvent();

            // With Loop on, shouldPlay stays set, so Update sees a finished video and replays it.
            if (!Loop)
            {
                shouldPlay = false;
                shouldResume = false;
            }
        }

        private void OnVideoPlayed()
        {
            RaiseVideoPlayedEvent();
        }

        private void OnVideoPaused()
        {
            RaiseVideoPausedEvent();
        }

        private void OnVideoStopped()
        {
            RaiseVideoStoppedEvent();
        }

        #endregion


        #region other Event Handling code

        private void RaiseVideoReadyEvent()
        {
            // An event with no subscribers is null, so it is only invoked when at least one
            // handler is attached.
            if (VideoReadyEvent != null)
            {
                VideoReadyEvent();
            }
        }

        private void RaiseVideoStartedEvent()
        {
            if (VideoStartedEvent != null)
            {
                VideoStartedEvent();
            }
        }

        private void RaiseVideoFinishedEvent()
        {
            if (VideoFinishedEvent != null)
            {
                VideoFinishedEvent();
            }
        }

        private void RaiseVideoPlayedEvent()
        {
            if (VideoPlayedEvent != null)
            {
                VideoPlayedEvent();
            }
        }

        private void RaiseVideoStoppedEvent()
        {
            if (VideoStoppedEvent != null)
            {
                VideoStoppedEvent();
            }
        }

        private void RaiseVideoPausedEvent()
        {
            if (VideoPausedEvent != null)
            {
                VideoPausedEvent();
            }
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Example: PlayerType "Vuforia" with no class tagged with that name gives null from
        /// CreateInstanceOfType. An error is logged and an empty controller is returned whose Error
        /// makes Update log it and stop. A tagged class that is not an IVideoController gets the
        /// same fallback, and the log names the class.
        /// </summary>
        private static IVideoController CreateVideoController(string forType)
        {
            IVideoController vc = null;

            object vcObj = VideoFactoryAttribute.CreateInstanceOfType(forType);
            if (vcObj != null)
            {
                vc = vcObj as IVideoController;
            }

            if (vc == null)
            {
                Debug.LogError("ZenvoroVideoTexturePlayerBehaviour.CreateVideoController: Failed to find controller for type: " + forType +
                    (vcObj == null ? string.Empty : " but did find a class that isn't an IVideoController: " + vcObj.GetType().ToString()));
            }

            if (vc == null)
            {
                // if we didn't find one, just return a empty implementation.
                vc = new EmptyVidControllerImpl("No video implementation for type: " + forType);
            }

            return vc;
        }

        private void UpdateMaterials(Texture withTex, bool applyVideoScaling)
        {
            if (materialMaps == null || materialMaps.Count == 0)
            {
                return;
            }

            // Drops wrappers whose material is null, which in Unity includes destroyed materials,
            // so the loop below only writes to live materials.
            materialMaps.RemoveAll(m => m == null || m.Mat == null);
            if (materialMaps.Count == 0)
            {
                return;
            }

            // Example: TextureFlipX true and TextureFlipY false give (-1, 1). For the key frame
            // the factor is one, which restores the initial values.
            Vector2 scaleFactor = applyVideoScaling ? new Vector2(this.TextureFlipX ? -1 : 1, this.TextureFlipY ? -1 : 1) : Vector2.one;

            for (int i = 0; i < materialMaps.Count; i++)
            {
                var matMap = materialMaps[i];
                if (matMap != null)
                {
                    matMap.Tex = withTex;
                    FlipMaterialMap(matMap, scaleFactor);
                }
            }
        }

        /// <summary>
        /// Mirrors the texture about its centre at 0.5 while keeping the initial tiling. Example:
        /// initial scale (1,1), offset (0,0) and factor (-1,1) give scale (-1,1) and offset.x = 0.5
        /// + (-1 × (0 − 0.5)) = 1, so u = 0 samples 1 and u = 1 samples 0. Because it always starts
        /// from the initial values, repeated calls never stack flips.
        /// </summary>
        private void FlipMaterialMap(VideoTextureMaterialMap map, Vector2 scaleFactor)
        {
            Vector2 scale = map.InitialScale;
            Vector2 offset = map.InitialOffset;

            scale.x *= scaleFactor.x;
            scale.y *= scaleFactor.y;
            offset.x = 0.5f + (scaleFactor.x * (offset.x - 0.5f));
            offset.y = 0.5f + (scaleFactor.y * (offset.y - 0.5f));

            map.TexScale = scale;
            map.TexOffset = offset;
        }

        #endregion
    }
}
