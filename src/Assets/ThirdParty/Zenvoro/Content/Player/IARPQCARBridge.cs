namespace Zenvoro.Content
{
	#region === Delegates ===

	/// <summary>
	/// Passes both the ITarget and the raw trackable, so a handler need not look one up from the
	/// other.
	/// </summary>
	public delegate void TrackingDelegate(ITarget target, AR.IARTrackable trackable);
	/// <summary>
	/// The new target comes first and the previous one second.
	/// </summary>
	public delegate void TargetChangedDelegate(ITarget newTarget, ITarget prevTarget);
	public delegate void TargetStateDelegate(ITarget target);
	public delegate void TrackingModeChangedDelegate(ITarget target);
	#endregion

	public interface IARPQCARBridge
	{
		#region === Events ===

		event TrackingDelegate TrackingStartedEvent;
		event TrackingDelegate TrackingFoundEvent;
		event TrackingDelegate TrackingLostEvent;

		/// <summary>
		/// Occurs when tracked target changed event.
		/// </summary>
		event TargetChangedDelegate CurrentModuleTargetChangedEvent;

		/// <summary>
		/// Occurs when tracking mode has been activated for a particular target.
		/// </summary>
		event TargetStateDelegate TrackingModeActivatedEvent;

		/// <summary>
		/// Occurs when trigger mode has been activated for a particular target.
		/// </summary>
		event TargetStateDelegate TriggerModeActivatedEvent;

		/// <summary>
		/// Occurs when reset from tracking mode event.
		/// </summary>
		event TargetStateDelegate TrackingModeResetEvent;

		/// <summary>
		/// Occurs when tracking mode changed event.
		/// </summary>
		event TrackingModeChangedDelegate TrackingModeChangedEvent;

		#endregion

		#region === Methods ===

		bool HasTarget(AR.IARTrackable forTrackable);
		bool HasTarget(string markerName);

		/// <summary>
		/// Lookup by trackable or by marker name. Use HasTarget to check first rather than relying
		/// on what a miss returns.
		/// </summary>
		ITarget TargetForTrackable(AR.IARTrackable trackable);
		ITarget TargetForName(string markerName);
		ITarget[] Targets { get; }
		string[] TargetNames { get; }

		/// <summary>
		/// CurrentTrackingTarget and CurrentModuleTarget are separate. The module target is the one
		/// reported by CurrentModuleTargetChangedEvent.
		/// </summary>
		ITarget CurrentTrackingTarget { get; }

		ITarget CurrentModuleTarget { get; }

		/// <summary>
		/// Trigger mode and tracking mode are asked about separately. This interface does not say
		/// whether both can hold at once.
		/// </summary>
		bool TargetIsInTriggerMode(ITarget target);
		bool TargetIsInTrackingMode(ITarget target);

		#endregion
	}
}
