namespace Zenvoro.Content
{
	/// <summary>
	/// Adds to IARPQCARBridge the target list mutators and the Notify calls whose comments say they
	/// raise its tracking events.
	/// </summary>
	public interface IARPQCARBridgeController : IARPQCARBridge
	{
		#region === Methods ===

		/// <summary>
		/// Clears the targets.
		/// </summary>
		void ClearTargets();

		/// <summary>
		/// Adds a target.
		/// </summary>
		/// <param name="target">Target.</param>
		void AddTarget(ITarget target);

		/// <summary>
		/// Adds targets.
		/// </summary>
		/// <param name="toAdd">To add.</param>
		void AddTargets(params ITarget[] toAdd);

		/// <summary>
		/// Removes a target
		/// </summary>
		/// <param name="target">Target.</param>
		void RemoveTarget(ITarget target);

		/// <summary>
		/// Removes targets.
		/// </summary>
		/// <param name="toRemove">To remove.</param>
		void RemoveTargets(params ITarget[] toRemove);

		/// <summary>
		/// Raise tracking started.
		/// </summary>
		/// <param name="trackable">Trackable.</param>
		void NotifyTrackingStarted(AR.IARTrackable trackable);

		/// <summary>
		/// Raise tracking found.
		/// </summary>
		/// <param name="trackable">Trackable.</param>
		void NotifyTrackingFound(AR.IARTrackable trackable);

		/// <summary>
		/// Raise tracking lost.
		/// </summary>
		/// <param name="trackable">Trackable.</param>
		void NotifyTrackingLost(AR.IARTrackable trackable);

		/// <summary>
		/// Scenes are identified by string IDs only.
		/// </summary>
		void NotifySceneStarted(string sceneID);
		void NotifySceneFinished(string sceneID);

		/// <summary>
		/// Each returns bool, so the caller learns whether the mode change was applied.
		/// </summary>
		bool ActivateTargetTriggerMode(ITarget target);
		bool ActivateTargetTrackingMode(ITarget target);
		bool ResetTargetTrackingMode(ITarget target);
		#endregion
	}
}
