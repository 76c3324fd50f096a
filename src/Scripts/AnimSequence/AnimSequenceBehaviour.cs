/*
 * Plays legacy Animation clips one at a time, reports when each one starts and finishes, and can
 * resume the tracked clip when the component is enabled again. Awake records each AnimationState's
 * settings as instructions. PlayAnim either plays an instruction at once or keeps it in
 * nextInstructions until the current clip ends. Update polls the Animation every frame: it adopts
 * a newly playing state as currentState, saves its time for resuming, and when that state stops it
 * raises the finished event and plays any pending instruction. currentState and nextInstructions
 * link PlayAnim, Update and OnEnable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content
{
    // These make sure the required components exist on the behaviour parent.
    [RequireComponent(typeof(Animation))]
    public class AnimSequenceBehaviour : MonoBehaviour, IAnimSequence
    {
        #region Nested types

        /// <summary>
        /// Chooses what OnEnable does with the clip that Update last tracked.
        /// </summary>
        public enum AnimEnableDisableType
        {
            None,
            Resume,
            /// <summary>
            /// Also advances the clip by the real time that passed while the component was
            /// disabled, scaled by the clip's speed.
            /// </summary>
            ResumeWithRealtime,
        }

        #endregion

        #region Helper variables

        public AnimEnableDisableType SequenceBehaviour = AnimEnableDisableType.None;

        /// <summary>
        /// Null means idle; Update treats a change from null to a playing Animation as a start and
        /// raises the started event once.
        /// </summary>
        private AnimationState currentState;

        /// <summary>
        /// Holds only one pending instruction, so a later queued call replaces an earlier one that
        /// has not started yet; PlayNextAnim clears it.
        /// </summary>
        private IAnimPlayInstruction nextInstructions;
        /// <summary>
        /// These are copies taken in Awake, so replaying a clip by name restores its recorded wrap
        /// mode and speed even after PlayNextAnim or queuing has changed the live state.
        /// </summary>
        private List<IAnimPlayInstruction> cachedInstructions;

        /// <summary>
        /// Set every frame while a state is tracked, so OnEnable can resume from the last position
        /// seen before the component was disabled.
        /// </summary>
        private float lastCheckedTimestamp;
        private float lastCheckedAnimTime;

        private Animation cachedAnimation;

        #endregion

        #region Events

        /// <summary>
        /// State: fires when an animation starts playing.
        /// </summary>
        public event AnimSequence_StartedAnimDelegate AnimationStartedEvent;

        /// <summary>
        /// State: fires when a a playing animation ends, or is stopped early.
        /// </summary>
        public event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent;

        /// <summary>
        /// Event: AnimationEvents cannot be directly registered on
        /// Mecanim animations, but any event's FunctionName can call a
        /// function/method with this signature. You can register to
        /// this event to capture such calls.
        /// 
        /// http://unity3d.com/support/documentation/Manual/Animation%20Events.html
        /// </summary>
        public event AnimSequence_AnimEventDelegate AnimationEventReceivedEvent;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the animation object attached to this behaviour object.
        /// </summary>
        private Animation animation
        {
            get
            {
                // Looked up once and then reused.
                if(this.cachedAnimation == null)
                {
                    this.cachedAnimation = this.GetComponent<Animation>();
                }

                return this.cachedAnimation;
            }
        }

        #endregion

        #region Overrides

        void OnEnable()
        {
            switch(this.SequenceBehaviour)
            {
                case AnimEnableDisableType.Resume:
                    // Restarts at the saved clip time with no offset; this has no effect unless a
                    // state was still tracked.
                    this.PerformResumeAnim(this.lastCheckedAnimTime, 0);
                    break;

                case AnimEnableDisableType.ResumeWithRealtime:
                    // Example: a saved time of 2 s, 3 s spent disabled and speed 0.5 resume the
                    // clip at 2 + 3 × 0.5 = 3.5 s.
                    this.PerformResumeAnim(this.lastCheckedAnimTime, (Time.realtimeSinceStartup - this.lastCheckedTimestamp));
                    break;

                case AnimEnableDisableType.None:
    			default:
                    break;
            }
        }

        void Awake()
        {
            // Must run before any PlayAnim(name) call, which searches this list.
            this.cachedInstructions = new List<IAnimPlayInstruction>();
            // Store each animations playback properties in a cache list.
            foreach (AnimationState state in this.animation)
            {
                if(state != null)
                {
                    // States that are null are skipped, so the list can hold fewer entries than
                    // the Animation has states.
                    this.cachedInstructions.Add(new AnimPlayInstruction(state));
                }
            }
        }

        void Update()
        {
            // Also picks up clips started outside this component; the first playing state in the
            // Animation's enumeration order becomes current.
            if (this.currentState == null && this.animation.isPlaying)
            {
                this.currentState = AnimationHelper.GetCurrentlyPlayingAnimationState(this.animation);
                RaiseAnimationStartedEvent(this, this.currentState.name);
            }

            if (this.currentState != null)
            {
                this.lastCheckedTimestamp = Time.realtimeSinceStartup;
                this.lastCheckedAnimTime = this.currentState.time;

                // The tracked state ends when the whole Animation stops or when that one state has
                // been disabled.
                if (!this.animation.isPlaying || !this.currentState.enabled)
                {
                    this.RaiseAnimationFinishedEvent(this, currentState.name);
                    // Cleared before PlayNextAnim so that PerformPlayAnim does not raise a second
                    // finished event for the same state.
                    currentState = null;

                    if (nextInstructions != null)
                    {
                        PlayNextAnim();
                    }
                }
            }
        }
        #endregion

        #region Helper methods

        public void PlayAnim(String animName)
        {
            this.PlayAnim(animName, QueueMode.PlayNow);
        }

        public void PlayAnim(String animName, QueueMode queue)
        {
            IAnimPlayInstruction animInstr = null;
            // Linear search by name; the first cached match wins.
            for(int i = 0, iMax = cachedInstructions.Count; i < iMax; ++i)
            {
                if(cachedInstructions[i].Name == animName)
                {
                    animInstr = cachedInstructions[i];
                    break;
                }
            }

            // A state with no cached entry can still play, using the AnimPlayInstruction(name)
            // defaults: Once, speed 1, from the start. An unknown name does nothing.
            if(animInstr == null)
            {
                AnimationState animState = AnimationHelper.GetAnimationState(this.animation, animName);
                if(animState != null)
                {
                    animInstr = new AnimPlayInstruction(animName);
                }
            }

            // Execute
            if(animInstr != null)
            {
                this.PlayAnim(animInstr, queue);
            }
        }

        public void PlayAnim(IAnimPlayInstruction instructions)
        {
            this.PlayAnim(instructions, QueueMode.PlayNow);
        }

        public void PlayAnim(IAnimPlayInstruction instructions, QueueMode queue)
        {
            nextInstructions = instructions;
            // When nothing is tracked, the queue mode is ignored and the instruction plays at
            // once.
            if(currentState == null)
            {
                this.PlayNextAnim();
            }
            else
            {
                if(queue == QueueMode.PlayNow)
                {
                    this.PlayNextAnim();
                }
                else
                {
                    // Make sure it stops at the end and next anim waits its turn.
                    if(currentState.wrapMode == WrapMode.Loop)
                    {
                        // A looping clip is switched to Once so that it ends after its current
                        // cycle; Update then sees it stop and plays the pending instruction.
                        currentState.wrapMode = WrapMode.Once;

                        if (currentState.normalizedTime > 1)
                        {
                            // Normalized time counts whole loops; left above 1, a Once clip would
                            // end at once. It is folded back into one cycle, so 2.3 becomes 0.3.
                            currentState.normalizedTime = currentState.normalizedTime % 1;
                        }
                        else if(currentState.normalizedTime < 0)
                        {
                            // Negative times from reverse playback map to the matching position
                            // inside one cycle: -0.25 becomes 1 - 0.25 = 0.75.
                            currentState.normalizedTime = 1 - ((-currentState.normalizedTime ) % 1);
                        }
                    }
                }
            }
        }

        public void HandleAnimationEvent(AnimationEvent animEvent)
        {
            // Forwards the event tagged with the current state's name, or with null when no state
            // is tracked.
            RaiseAnimationEventReceivedEvent(this, currentState != null ? currentState.name : null, animEvent);
        }

        public bool HasAnimOfName(String animName)
        {
            return AnimationHelper.GetAnimationState(this.animation, animName) != null;
        }

        public String[] GetAnimNames()
        {
            return AnimationHelper.GetAllAnimationNames(this.animation);
        }

        private void PlayNextAnim()
        {
            // The pending settings are written onto the live state before Play so that they apply
            // to this playback.
            AnimationState state = AnimationHelper.GetAnimationState(this.animation, nextInstructions.Name);
            
            if(state != null)
            {
                state.wrapMode = nextInstructions.Wrapping;
                state.normalizedTime = nextInstructions.NormalizedTime;
                state.speed = nextInstructions.Speed;
                // Passing true ends any current state with a finished event; on the next frame
                // Update adopts the new clip and raises its started event.
                this.PerformPlayAnim(state.name, true);
            }

            // Cleared even when no state matched the name, so an unknown instruction is dropped
            // and not retried.
            nextInstructions = null;
        }

        private void PerformResumeAnim(float prevAnimTime, float realTimeOffset)
        {
            if(currentState != null)
            {
                float time = prevAnimTime + realTimeOffset * currentState.speed;
                // Seconds are converted to normalized time by dividing by the clip length.
                currentState.normalizedTime = time / currentState.length;
                // No finished event is raised here, because the same state simply continues.
                this.PerformPlayAnim(currentState.name);
            }
        }

        private void PerformPlayAnim(String animName, bool canRaiseFinishedEvent = false)
        {
            if(canRaiseFinishedEvent && currentState != null)
            {
                this.RaiseAnimationFinishedEvent(this, currentState.name);
                this.currentState = null;
            }

            this.animation.Play(animName);
        }

        private void RaiseAnimationStartedEvent(IAnimSequence sequence, String animName)
        {
            // Skips raising when there are no subscribers.
            if(this.AnimationStartedEvent != null)
            {
                this.AnimationStartedEvent(sequence, animName);
            }
        }

        private void RaiseAnimationFinishedEvent(IAnimSequence sequence, String animName)
        {
            if (this.AnimationFinishedEvent != null)
            {
                this.AnimationFinishedEvent(sequence, animName);
            }
        }

        private void RaiseAnimationEventReceivedEvent(IAnimSequence sequence, String animName, AnimationEvent animEvent)
        {
            if (this.AnimationEventReceivedEvent != null)
            {
                this.AnimationEventReceivedEvent(sequence, animName, animEvent);
            }
        }

        #endregion
    }
}
