/*
 * Keeps a shared registry of AR targets and turns tracker notifications into target state and
 * events. The Notify methods find the target by the trackable's ID and update the tracked and
 * module targets before raising the matching event, so handlers already see the new state. The
 * module target changes only through SetModuleTarget. It is set by a found target or a scene
 * start, and cleared by a scene finish or by removing the target. The mode methods replace a
 * target's current rules, then raise a mode event followed by TrackingModeChangedEvent.
 */
namespace Zenvoro.Content
{
	using System.Collections.Generic;
	using System.Linq;

	using Zenvoro.AR;

	/// <summary>
	/// The AR targets of the loaded scene and their tracking state: the target tracked now, and the module target,
	/// the target whose content is shown, until a found target replaces it (when its rules allow).
	/// </summary>
	public class ARPQCARBridge : IARPQCARBridgeController
	{
		private static ARPQCARBridge sharedInstance;

		public static IARPQCARBridge SharedInstance
		{
			get { return SharedController; }
		}

		/// <summary>
		/// Both static properties return the same lazily created instance, typed as the read-only
		/// interface or the controlling interface.
		/// </summary>
		public static IARPQCARBridgeController SharedController
		{
			get
			{
				if (sharedInstance == null)
					sharedInstance = new ARPQCARBridge();
				return sharedInstance;
			}
		}

		/// <summary>
		/// Never holds null or duplicate entries, because AddTarget filters both out.
		/// </summary>
		private List<ITarget> targets = new List<ITarget>();
		private ITarget currentTrackingTarget;
		private ITarget currentModuleTarget;

		#region === Events ===

		public event TrackingDelegate TrackingStartedEvent;
		public event TrackingDelegate TrackingFoundEvent;
		public event TrackingDelegate TrackingLostEvent;
		public event TargetChangedDelegate CurrentModuleTargetChangedEvent;
		public event TargetStateDelegate TrackingModeActivatedEvent;
		public event TargetStateDelegate TriggerModeActivatedEvent;
		public event TargetStateDelegate TrackingModeResetEvent;
		public event TrackingModeChangedDelegate TrackingModeChangedEvent;

		#endregion

		#region === IARPQCARBridge ===

		public ITarget[] Targets
		{
			// Returns a copy, so callers can change the registry while looping over the result;
			// ClearTargets relies on this.
			get { return targets.ToArray(); }
		}

		public string[] TargetNames
		{
			get { return targets.Select(t => t.Name).ToArray(); }
		}

		public ITarget CurrentTrackingTarget
		{
			get { return currentTrackingTarget; }
		}

		public ITarget CurrentModuleTarget
		{
			get { return currentModuleTarget; }
		}

		public bool HasTarget(IARTrackable forTrackable)
		{
			return TargetForTrackable(forTrackable) != null;
		}

		public bool HasTarget(string markerName)
		{
			return TargetForName(markerName) != null;
		}

		public ITarget TargetForTrackable(IARTrackable trackable)
		{
			// Returns the first target whose ID equals the trackable's ID; a null trackable or no
			// match gives null.
			return trackable == null ? null : targets.Find(t => t.ID == trackable.ID);
		}

		public ITarget TargetForName(string markerName)
		{
			return targets.Find(t => t.Name == markerName);
		}

		/// <summary>
		/// A target with no current rules is in neither trigger mode nor tracking mode.
		/// </summary>
		public bool TargetIsInTriggerMode(ITarget target)
		{
			return target != null && target.CurrentRules != null && !target.CurrentRules.DeactivateOnTrackingLost;
		}

		public bool TargetIsInTrackingMode(ITarget target)
		{
			return target != null && target.CurrentRules != null && target.CurrentRules.DeactivateOnTrackingLost;
		}

		#endregion

		#region === IARPQCARBridgeController ===

		public void ClearTargets()
		{
			RemoveTargets(Targets);
		}

		public void AddTarget(ITarget target)
		{
			if (target != null && !targets.Contains(target))
				targets.Add(target);
		}

		public void AddTargets(params ITarget[] toAdd)
		{
			foreach (ITarget target in toAdd)
				AddTarget(target);
		}

		public void RemoveTarget(ITarget target)
		{
			// Unknown targets are ignored. The tracking target is cleared without an event, but
			// the module target is cleared through SetModuleTarget so
			// CurrentModuleTargetChangedEvent fires.
			if (!targets.Remove(target))
				return;
			if (currentTrackingTarget == target)
				currentTrackingTarget = null;
			if (currentModuleTarget == target)
				SetModuleTarget(null);
		}

		public void RemoveTargets(params ITarget[] toRemove)
		{
			foreach (ITarget target in toRemove)
				RemoveTarget(target);
		}

		public void NotifyTrackingStarted(IARTrackable trackable)
		{
			// Unlike found and lost, this raises its event even for an unknown trackable, passing
			// a null target.
			RaiseTrackingEvent(TrackingStartedEvent, TargetForTrackable(trackable), trackable);
		}

		public void NotifyTrackingFound(IARTrackable trackable)
		{
			ITarget target = TargetForTrackable(trackable);
			if (target == null)
				return;

			currentTrackingTarget = target;
			// The found target becomes the module target when there is none, or when it differs
			// from the current one and the current one has no rules or allows replacement.
			// Example: module target A has rules that forbid replacement and B is found; B becomes
			// the tracking target, but A stays the module target.
			if (currentModuleTarget == null || (currentModuleTarget != target && (currentModuleTarget.CurrentRules == null || currentModuleTarget.CurrentRules.CanBeReplacedByOtherModule)))
				SetModuleTarget(target);

			RaiseTrackingEvent(TrackingFoundEvent, target, trackable);
		}

		public void NotifyTrackingLost(IARTrackable trackable)
		{
			ITarget target = TargetForTrackable(trackable);
			if (target == null)
				return;

			// Losing tracking leaves the module target in place; only a scene finish, a
			// replacement or a removal clears it.
			if (currentTrackingTarget == target)
				currentTrackingTarget = null;

			RaiseTrackingEvent(TrackingLostEvent, target, trackable);
		}

		public void NotifySceneStarted(string sceneID)
		{
			// When no target is tracked, or the tracked target's content does not match the
			// started scene, nothing changes.
			if (currentTrackingTarget != null && currentTrackingTarget.RelevantContentName == sceneID)
				SetModuleTarget(currentTrackingTarget);
		}

		public void NotifySceneFinished(string sceneID)
		{
			if (currentModuleTarget != null && currentModuleTarget.RelevantContentName == sceneID)
				SetModuleTarget(null);
		}

		public bool ActivateTargetTriggerMode(ITarget target)
		{
			return SetTargetMode(target, false, TriggerModeActivatedEvent);
		}

		public bool ActivateTargetTrackingMode(ITarget target)
		{
			return SetTargetMode(target, true, TrackingModeActivatedEvent);
		}

		public bool ResetTargetTrackingMode(ITarget target)
		{
			return SetTargetMode(target, null, TrackingModeResetEvent);
		}

		#endregion

		#region === Private ===

		/// <summary>
		/// Trigger mode keeps the content once found (not deactivated on tracking lost), tracking mode shows it
		/// only while tracked; null goes back to the target's default rules.
		/// </summary>
		private bool SetTargetMode(ITarget target, bool? deactivateOnTrackingLost, TargetStateDelegate modeEvent)
		{
			// Returns false for null or unregistered targets and raises no events.
			if (target == null || !targets.Contains(target))
				return false;

			if (deactivateOnTrackingLost == null)
			{
				target.ResetCurrentRules();
			}
			else
			{
				TrackingRules rules = new TrackingRules();
				// Keeps the replaceable flag from the current rules, and treats the target as
				// replaceable when it has no rules.
				rules.CanBeReplacedByOtherModule = target.CurrentRules == null || target.CurrentRules.CanBeReplacedByOtherModule;
				rules.DeactivateOnTrackingLost = deactivateOnTrackingLost.Value;
				target.SetCurrentRules(rules);
			}

			// The specific mode event fires before the general TrackingModeChangedEvent.
			if (modeEvent != null)
				modeEvent(target);
			if (TrackingModeChangedEvent != null)
				TrackingModeChangedEvent(target);
			return true;
		}

		private void SetModuleTarget(ITarget target)
		{
			ITarget prevTarget = currentModuleTarget;
			if (prevTarget == target)
				return;

			currentModuleTarget = target;
			// Handlers receive the new target first and the previous one second; either can be
			// null.
			if (CurrentModuleTargetChangedEvent != null)
				CurrentModuleTargetChangedEvent(target, prevTarget);
		}

		private static void RaiseTrackingEvent(TrackingDelegate trackingEvent, ITarget target, IARTrackable trackable)
		{
			if (trackingEvent != null)
				trackingEvent(target, trackable);
		}

		#endregion
	}
}
