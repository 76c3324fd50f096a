/*
 * Declares a playable sequence with start and stop, a reset that takes a float lerp value, play
 * and finish state, progress, and started and finished events that carry a string message.
 */
using UnityEngine;

namespace eldalio.Misc {
	public delegate void SequenceDelegate(string message);

	public interface ISequence {
		event SequenceDelegate SequenceStartedEvent;
		event SequenceDelegate SequenceFinishedEvent;


		void StartSequence();
		void StopSequence();
		void ResetSequence(float lerpVal);

		bool IsPlaying { get; }
		bool IsFinished { get; }

		float CurrentProgress { get; }
	}
}
