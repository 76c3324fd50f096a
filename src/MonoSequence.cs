/*
 * Abstract MonoBehaviour base for playable sequences: subclasses implement start, stop, reset and
 * status queries, and call the two protected raisers to notify subscribers when a sequence starts
 * or finishes.
 */
namespace eldalio.Misc
{
    public abstract class MonoSequence : UnityEngine.MonoBehaviour, ISequence
    {
        public event SequenceDelegate SequenceStartedEvent;
        public event SequenceDelegate SequenceFinishedEvent;

        public abstract void    StartSequence();
        public abstract void    StopSequence();
        public abstract void    ResetSequence(float lerpVal);

        public abstract bool    IsPlaying { get; }
        public abstract bool    IsFinished { get; }

        public abstract float   CurrentProgress { get; }

        /// <summary>
        /// Both raisers do nothing when no handler is attached; message defaults to an empty
        /// string.
        /// </summary>
        protected void RaiseSequenceStartedEvent(string message = "")
        {
            if (SequenceStartedEvent != null)
                SequenceStartedEvent(message);
        }

        protected void RaiseSequenceFinishedEvent(string message = "")
        {
            if (SequenceFinishedEvent != null)
                SequenceFinishedEvent(message);
        }
    }
}
