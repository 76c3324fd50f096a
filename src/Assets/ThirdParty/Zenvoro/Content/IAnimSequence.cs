using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Anim sequence.
	/// </summary>
	public interface IAnimSequence
	{
		#region === Events ===

		/// <summary>
		/// Occurs when an animation starts - called after Play and Blend events.
		/// </summary>
		event AnimSequence_StartedAnimDelegate AnimationStartedEvent;

		/// <summary>
		/// Occurs when this animation sequence has finished - sequences are started as a collection, can 
		/// only be considered finished when all animations have been played once.
		/// </summary>
		event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent;

		/// <summary>
		/// Occurs when an animation event received - see AnimEventData.
		/// </summary>
		event AnimSequence_AnimEventDelegate AnimationEventReceivedEvent;
		#endregion

		#region === Methods ===
		#region === Play ===
		/// <summary>
		/// This overload takes no queue mode. Which QueueMode it uses is left to the
		/// implementation.
		/// </summary>
		void PlayAnim(IAnimPlayInstruction instructions);
		/// <summary>
		/// Unity's QueueMode chooses between playing now and waiting for the other animations to
		/// complete.
		/// </summary>
		void PlayAnim(IAnimPlayInstruction instructions, QueueMode queue);
		#endregion
		#endregion
	}
}
