using System.Collections;

namespace eldalio.Misc
{
    // This implements IEnumerator-backed sequence (Start/StopSequence)
    // that uses TransitionLogic to abstract the logic for where we
    // are in the sequence.
    public abstract class SimpleMonoSequence : MonoSequence
    {
        protected string        startMessage;
        protected string        finishMessage;

        private   IEnumerator   currentOp;
        private   float         currentProgress;

        // This is the core function, given a time lerp val,
        // it must return percentage based (0-1) progress
        // with which we access a sequence of actions.
        protected abstract float TransitionLogic(float t);

        // Optional update hook for child classes.
        protected virtual void  UpdateLogic()
        {

        }

        // Optional clean-up. This is called when a ResetSequence()
        // is called in the middle of a potential sequence.
        protected virtual void  ResetState(float t)
        {

        }

        // Optional clean-up. Performed when the sequence is
        // explicitly ended. I.e. Case where we ran sequence for
        // 100%, then this is called at the end of a sequence.
        protected virtual void  FinaliseState()
        {

        }

        protected virtual bool  GetIsPlaying()
        {
            return currentOp != null;
        }

        protected virtual bool  GetIsFinished()
        {
            // A sequence stopped before progress reaches 1 does not count as finished.
            return !IsPlaying && currentProgress >= 1.0f;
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
            get { return currentProgress; }
        }

        public override void    StopSequence()
        {
            if (IsPlaying)
            {
                currentOp = null;
            }
        }

        public override void    StartSequence()
        {
            // Starting resumes from currentProgress without resetting it. At 1 or more, the first
            // step skips straight to FinaliseState and the finished event, so replaying needs
            // ResetSequence with a lower value.
            if (!IsPlaying)
                currentOp = SequenceOperationLogic();
        }

        public override void    ResetSequence(float lerpVal)
        {
            // Stopping this way raises no finished event and skips FinaliseState.
            StopSequence();

            // Stored as given, without clamping.
            currentProgress = lerpVal;

            ResetState(currentProgress);
        }

        void    Update()
        {
            // One TransitionLogic step runs per frame. The started event fires on the first Update
            // after StartSequence, not inside it.
            if (IsPlaying && !currentOp.MoveNext())
                currentOp = null;
        }

        private IEnumerator SequenceOperationLogic()
        {
            RaiseSequenceStartedEvent(startMessage);

            // TransitionLogic must eventually return 1 or more, otherwise the sequence never
            // finishes.
            while (currentProgress < 1.0f)
            {
                currentProgress = TransitionLogic(currentProgress);

                yield return false;
            }

            FinaliseState();

            RaiseSequenceFinishedEvent(finishMessage);
        }
    }
}
