/*
 * Drives the GameObject's Animation component as a MonoSequence. Play, stop and reset calls go
 * through AnimationHelper, and every Update, UpdateAnimationStatus polls the component: when
 * something plays while no state is tracked, it records that state and raises the started event,
 * and when playback stops or the state is disabled, it raises the finished event once and drops
 * the state. While a state is tracked, each poll also stores its time and the real time, so
 * OnEnable can restart it according to SequenceBehaviour.
 */
using UnityEngine;
using Zenvoro.Content;

namespace eldalio.Misc
{
    // This wraps-up a more involved version of the
    // Unity Animation class, that allows for
    // certain behaviours, when needed.
    [RequireComponent(typeof(Animation))]
    public class SimpleAnimSequence : MonoSequence
    {
        /// <summary>
        /// Chooses what OnEnable does with a state still tracked from before the component was
        /// disabled: nothing, restart at its last recorded time, or restart at that time plus the
        /// real time elapsed since the last poll scaled by the state's speed.
        /// </summary>
        public enum AnimationEnableDisableBehaviour : int
        {
            None                = 0,
            Resume              = 1,

            // For UI-based animations, this is more applicable.
            ResumeWithRealtime  = 2
        }

        public AnimationEnableDisableBehaviour  SequenceBehaviour;

        private AnimationState                  cachedAnimState;
        /// <summary>
        /// Set when the finished event is raised and cleared when a new start is detected, so
        /// IsFinished stays true after playback ends until something plays again.
        /// </summary>
        private bool                            finished;

        private float                           lastCheckedTimestamp;
        private float                           lastCheckedAnimTime;

        private Animation                       cachedAnimation;

        private Animation       animation
        {
            get
            {
                // Fetched on first use and cached afterwards.
                if (cachedAnimation == null)
                {
                    cachedAnimation = GetComponent<Animation>();
                }

                return cachedAnimation;
            }
        }

        private AnimationState  CurrentAnimState
        {
            get { return cachedAnimState; }
            set
            {
                if (cachedAnimState != value) {
                    cachedAnimState = value;
                }
            }
        }

        public void PlayAnimation()
        {
            PlayAnimation(null, QueueMode.PlayNow, 0, 1.0f);
        }

        public void PlayAnimation(string animName)
        {
            PlayAnimation(animName, QueueMode.PlayNow, 0, 1.0f);
        }

        public void PlayAnimation(string animName, QueueMode queue)
        {
            PlayAnimation(animName, queue, 0, 1.0f);
        }

        public void PlayAnimation(string animName, QueueMode queue, float atNormalizedTime)
        {
            PlayAnimation(animName, queue, atNormalizedTime, 1.0f);
        }

        public void PlayAnimation(string animName, QueueMode queue, float atNormalizedTime, float withSpeed)
        {
            // An empty name replays the tracked state, or the default animation when none is
            // tracked.
            if (string.IsNullOrEmpty(animName))
            {
                if (CurrentAnimState != null)
                {
                    animName = CurrentAnimState.name;
                } else {
                    animName = AnimationHelper.GetDefaultAnimationName(animation);
                }
            }

            // Clearing the tracked state lets the poll inside PerformPlayAnim pick up the new
            // playback and raise the started event again, with no finished event for the state it
            // replaced.
            CurrentAnimState = null;

            PerformPlayAnim(animName, queue, atNormalizedTime, withSpeed);
        }

        public void StopAnimation()
        {
            PerformStopAnim();
        }

        public override bool    IsPlaying
        {
            get { return GetIsPlaying(); }
        }

        public override bool    IsFinished
        {
            get { return GetIsFinished(); }
        }

        public override float   CurrentProgress
        {
            get { return GetCurrentProgress(); }
        }

        public override void    StartSequence()
        {
            PlayAnimation();
        }

        public override void    StopSequence()
        {
            StopAnimation();
        }

        public override void    ResetSequence(float lerpVal)
        {
            // The state is looked up before StopAnimation, which clears the tracked state that
            // this lookup prefers.
            AnimationState state = GetCurrentOrDefaultState();

            StopAnimation();

            if (state != null)
            {
                AnimationHelper.SampleAnimation(animation, state.name, lerpVal);
            }
        }

        void    Update()
        {
            UpdateAnimationStatus();
        }

        /// <summary>
        /// Resuming only happens if a state is still tracked, that is, if it was playing at the
        /// last poll before the component was disabled.
        /// </summary>
        void    OnEnable()
        {
            switch (SequenceBehaviour)
            {
                case AnimationEnableDisableBehaviour.Resume:
                    PerformResumeAnim(lastCheckedAnimTime, 0);
                    break;

                case AnimationEnableDisableBehaviour.ResumeWithRealtime:
                    PerformResumeAnim(lastCheckedAnimTime,
                                      Time.realtimeSinceStartup - lastCheckedTimestamp);
                    break;

                case AnimationEnableDisableBehaviour.None:
                default:
                    break;
            }
        }

        private void    UpdateAnimationStatus()
        {
            if (animation == null)
            {
                return;
            }

            if (CurrentAnimState == null && animation.isPlaying)
            {
                CurrentAnimState    = AnimationHelper.GetCurrentlyPlayingAnimationState(animation);
                finished            = false;

                RaiseSequenceStartedEvent(CurrentAnimState.name);
            }

            if (CurrentAnimState != null)
            {
                lastCheckedTimestamp    = Time.realtimeSinceStartup;
                lastCheckedAnimTime     = CurrentAnimState.time;

                // The state is dropped after the finished check, so the next playback the poll
                // sees counts as a new start.
                if (!animation.isPlaying || !CurrentAnimState.enabled)
                {
                    if (!finished)
                    {
                        finished = true;
                        RaiseSequenceFinishedEvent(CurrentAnimState.name);
                    }

                    CurrentAnimState    = null;
                }
            }
        }

        private void    PerformPlayAnim(string animName, QueueMode queue, float atNormalizedTime, float withSpeed)
        {
            AnimationHelper.PlayAnimation(animation, animName, queue, atNormalizedTime, withSpeed);

            UpdateAnimationStatus();
        }

        private void    PerformStopAnim()
        {
            // The state is cleared before stopping, so the next poll finds nothing tracked and
            // raises no finished event for an explicit stop.
            CurrentAnimState = null;
            animation.Stop();
        }

        private void    PerformResumeAnim(float prevAnimTime, float realTimeOffset)
        {
            if (CurrentAnimState != null)
            {
                // With 1.2 s recorded, a 0.5 s real-time offset and speed 2, playback resumes at
                // 2.2 s, which for a 4 s clip is normalized time 0.55; Resume passes an offset of
                // 0, giving just the recorded time.
                float animCheckedTime = prevAnimTime + (realTimeOffset * CurrentAnimState.speed);

                PerformPlayAnim(CurrentAnimState.name,
                                QueueMode.PlayNow,
                                animCheckedTime / CurrentAnimState.length,
                                CurrentAnimState.speed);
            }
        }

        private bool    GetIsPlaying()
        {
            if (animation == null)
            {
                return false;
            }

            if (!animation.isPlaying)
            {
                return false;
            }

            return true;
        }

        private bool    GetIsFinished()
        {
            return finished;
        }

        private float   GetCurrentProgress()
        {
            // Outside playback, progress is 1 after a detected finish and 0 otherwise; during
            // playback it is the tracked state's normalizedTime, or 0 before a poll has recorded a
            // state.
            if (!IsPlaying) {
                return IsFinished ? 1 : 0;
            }

            if (CurrentAnimState != null)
            {
                return CurrentAnimState.normalizedTime;
            }

            return 0.0f;
        }

        private AnimationState  GetCurrentOrDefaultState()
        {
            if (CurrentAnimState != null)
            {
                return CurrentAnimState;
            }

            return AnimationHelper.GetDefaultAnimationState(animation);
        }
    }
}
