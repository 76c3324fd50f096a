using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content
{
    /// <summary>
    /// Static helpers over a legacy Animation. Each one tolerates a null Animation and returns null
    /// or an empty array for it.
    /// </summary>
    public class AnimationHelper
    {
        #region Helper Methods

        /// <summary>
        /// Fetches the current animation state.
        /// </summary>
        /// <returns>The current animation state.</returns>
        /// <param name="fromAnimation">From animation.</param>
        public static AnimationState GetCurrentlyPlayingAnimationState(Animation fromAnimation)
        {
            // Returns the first playing state in enumeration order. When several states blend, the
            // others are not reported.
            if(fromAnimation != null && fromAnimation.isPlaying)
            {
                foreach (AnimationState state in fromAnimation)
                {
                    if (fromAnimation.IsPlaying(state.name))
                    {
                        return state;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the currently playing animation name.
        /// </summary>
        /// <returns>The currently playing animation name.</returns>
        /// <param name="fromAnimation">From animation.</param>
        public static String GetCurrentlyPlayingAnimationName(Animation fromAnimation)
        {
            AnimationState state = AnimationHelper.GetCurrentlyPlayingAnimationState(fromAnimation);
            if(state != null)
            {
                return state.name;
            }

            return null;
        }

        /// <summary>
        /// Fetches an animation state. Its default state is the one
        /// that will play when calling Animation.Play(...), an
        /// animation's default state will be the one playing the
        /// animation clip.
        /// </summary>
        /// <returns>The animation state.</returns>
        /// <param name="fromAnimation">From animation.</param>
        public static AnimationState GetAnimationState(Animation fromAnimation, String stateName)
        {
            if(fromAnimation != null)
            {
                foreach (AnimationState state in fromAnimation)
                {
                    // The match is exact and case-sensitive, and the first state with the name
                    // wins.
                    if(state.name == stateName)
                    {
                        return state;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns an Animation's default AnimationState. An animation's
        /// default state will be the one playing the animation clip
        /// itself.
        /// </summary>
        public static AnimationState GetDefaultAnimationState(Animation fromAnimation)
        {
            if (fromAnimation != null)
            {
                // Null when the Animation has no clip, since no state's name equals null.
                return AnimationHelper.GetAnimationState(fromAnimation, AnimationHelper.GetDefaultAnimationName(fromAnimation));
            }

            return null;
        }

        /// <summary>
        /// Returns the default animation name, as playing the animation
        /// clip by default. This name can be used to query extra
        /// public data from within the clip.
        /// </summary>
        public static String GetDefaultAnimationName(Animation fromAnimation)
        {
            if(fromAnimation != null && fromAnimation.clip != null)
            {
                return fromAnimation.clip.name;
            }

            return null;
        }

        /// <summary>
        /// Returns the names of the available AnimationStates.
        /// </summary>
        public static String[] GetAllAnimationNames(Animation fromAnimation)
        {
            // Never null; a null Animation gives an empty array.
            var states = AnimationHelper.GetAllAnimationStates(fromAnimation);
            var names = new String[states.Length];

            for (int i = 0; i < states.Length; ++i)
            {
                names[i] = states[i].name;
            }

            return names;
        }

        /// <summary>
        /// Returns all available Animation States in a given an Animation object.
        /// </summary>
        public static AnimationState[] GetAllAnimationStates(Animation fromAnimation)
        {
            if(fromAnimation != null)
            {
                var states = new List<AnimationState>();
                foreach (AnimationState state in fromAnimation)
                {
                    if(state != null)
                    {
                        states.Add(state);
                    }
                }

                return states.ToArray();
            }

            return new AnimationState[0];
        }

        /// <summary>
        /// Play an available Animation State in a given Animation object
        /// by starting at a named animation state's normalized time as
        /// well as set animation playback speed. Can also be used to
        /// unfreeze an animation by playing it afresh, since this
        /// visualises it completely by starting it at whatever normalized
        /// time and speed properties it should be running at.
        /// </summary>
        public static void PlayAnimation(Animation anim, String animName, QueueMode queue, float atNormalizedTime, float withSpeed)
        {
            AnimationState state = AnimationHelper.GetAnimationState(anim, animName);
            if (state != null)
            {
                // Set before playing so the clip starts from this point at this speed.
                state.normalizedTime = atNormalizedTime;
                state.speed = withSpeed;

                // StopAll stops every other animation, in all layers, when this one starts.
                PlayMode mode = PlayMode.StopAll;
                if (queue == QueueMode.PlayNow)
                {
                    anim.Play(animName, mode);
                }
                else
                {
                    anim.PlayQueued(animName, queue, mode);
                }
            }
        }

        /// <summary>
        /// Sample a named animation at the given normalized time,
        /// performing pose manipulation only. Subsequent pose sampling
        /// would still start at this pose.
        /// </summary>
        public static void SampleAnimation(Animation anim, String animName, float atNormalizedTime)
        {
            AnimationState state = AnimationHelper.GetAnimationState(anim, animName);
            if(anim != null && state != null)
            {
                // Stopping first keeps other states out of the sampled pose.
                anim.Stop();
                // Animation.Sample only applies enabled states.
                state.enabled = true; // Since Animation.Sample should only affect enabled AnimationStates
                state.normalizedTime = atNormalizedTime;
                anim.Sample();
                // Disabled again so the state does not start playing; the sampled pose stays until
                // something else moves it.
                state.enabled = false;
            }
        }

        #endregion
    }
}
