namespace Zenvoro.Content
{
	/// <summary>
	/// Anim sequence delegate.
	/// </summary>
	public delegate void AnimSequenceDelegate(IAnimSequence sequence);

	/// <summary>
	/// Anim sequence_ started anim delegate.
	/// </summary>
	public delegate void AnimSequence_StartedAnimDelegate(IAnimSequence sequence, string animName);

	/// <summary>
	/// Anim sequence_ finished anim delegate.
	/// </summary>
	public delegate void AnimSequence_FinishedAnimDelegate(IAnimSequence sequence, string animName);

	/// <summary>
	/// Anim sequence_ anim event delegate.
	/// </summary>
	public delegate void AnimSequence_AnimEventDelegate(IAnimSequence sequence, string animName, UnityEngine.AnimationEvent animEvent);

	/// <summary>
	/// Declares the same started and finished events as IAnimSequence, with the same delegates.
	/// </summary>
	public interface ISceneContentInteraction_Anim
	{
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
		/// playNow is a plain bool here, unlike IAnimSequence.PlayAnim, which takes Unity's
		/// QueueMode.
		/// </summary>
		void PlayAnim(string name, bool playNow); 
	}
}
