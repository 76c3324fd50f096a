/*
 * Holds the settings for one animation playback: the state name, wrap mode, speed and starting
 * normalized time. The shorter constructors chain to the full one with speed 1, start time 0 and
 * WrapMode.Once where none is given. The AnimationState constructors copy these values from a live
 * state through Match. The values can be read only through the explicitly implemented
 * IAnimPlayInstruction members.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content
{
    public struct AnimPlayInstruction : IAnimPlayInstruction
    {
        #region Helper variables

        private String Name;
        private WrapMode Wrapping;
        private float Speed;
        private float NormalizedTime;

        #endregion

        #region Constructors

        public AnimPlayInstruction(String name, WrapMode wrapping, float speed, float normalizedTime)
        {
            Name = name;
            Wrapping = wrapping;
            Speed = speed;
            NormalizedTime = normalizedTime;
        }

        public AnimPlayInstruction(String name, WrapMode wrapping, float speed)
            : this(name, wrapping, speed, 0)
        {
        }


        public AnimPlayInstruction(String name, WrapMode wrapping)
            : this(name, wrapping, 1, 0)
        {
        }

        public AnimPlayInstruction(String name)
            : this(name, WrapMode.Once, 1, 0)
        {
        }

        public AnimPlayInstruction(AnimationState state)
            : this(state, true)
        {
        }

        public AnimPlayInstruction(AnimationState state, bool matchTime)
            : this()
        {
            // Because ": this()" first zeroes every field, a null state leaves Name null, Speed 0
            // and NormalizedTime 0.
            if(state != null)
            {
                this.Match(state, matchTime);
            }
        }

        #endregion

        #region IAnimPlayInstruction Members

        String IAnimPlayInstruction.Name
        {
            get { return Name; }
        }

        WrapMode IAnimPlayInstruction.Wrapping
        {
            get { return Wrapping; }
        }

        float IAnimPlayInstruction.Speed
        {
            get { return Speed; }
        }

        float IAnimPlayInstruction.NormalizedTime
        {
            get { return NormalizedTime; }
        }

        #endregion

        #region Helper methods

        public void Match(AnimationState state)
        {
            this.Match(state, true);
        }

        public void Match(AnimationState state, bool matchTime)
        {
            // Overwrites all four fields in place; since this is a struct, it changes only the
            // copy it is called on.
            this.Name = state.name;
            this.Wrapping = state.wrapMode;
            this.Speed = state.speed;
            // With matchTime false, playback restarts from the beginning instead of the state's
            // current position.
            this.NormalizedTime = (matchTime ? state.normalizedTime : 0);
        }

        #endregion
    }
}
