using System.Collections.Generic;
using UnityEngine;
using Vuforia;


namespace Zenvoro.AR.QCAR
{

	
	/// <summary>
	/// Bridges between the QCAR ARModuleTrackableEventHandler and ARModuleManager.
	/// </summary>
	public class QCARModuleManagerBridge : MonoBehaviour
	{
		/// <summary>
		/// The AR module manager.
		/// </summary>
		public ARModuleManager ModuleManager;
		
		
		/// <summary>
		/// Specifies whether to sync the AR module manager's state with QCAR.
		/// Defaults to TRUE.
		/// </summary>
		/// <remarks>
		/// This ensures that when the AR module manager is deactivated, 
		/// QCAR tracking and the camera view are shut off as well.
		/// This saves CPU load/battery energy.
		/// If you do this yourself with other events, you may want to disbale this behavior.
		/// </remarks>
		public bool MatchModuleManagerState = true;
		
		
		/// <summary>
		/// Specificies whether to print a debug Log message when a QCAR event was received.
		/// </summary>
		public bool PerformDebugLog;
		
		

			
		
		/// <summary>
		/// The trackable events are static, so this subscription outlives the instance unless
		/// OnDisable removes it. Enable and disable must stay paired.
		/// </summary>
		private void OnEnable()
		{
			// register for trackable events
			ARModuleTrackableEventHandler.Trackable_Found += OnTrackable_Found;
			ARModuleTrackableEventHandler.Trackable_Lost += OnTrackable_Lost;
			
			// register for module manager events
			if (ModuleManager!= null)
			{
				// Only the manager assigned at enable time is subscribed. OnDisable unsubscribes
				// whatever manager is assigned when it runs.
				ModuleManager.ManagerActivatedEvent += OnARManagerActivatedEvent;
				// The manager raises activation events only on changes, so its present state is
				// applied by hand below.
				ModuleManager.ManagerDeactivatedEvent += OnARManagerDeactivatedEvent;
				
				// update visibility of tracking images once 
					 if (ModuleManager.IsActive)   {   OnARManagerActivatedEvent(ModuleManager);   }
				else if (!ModuleManager.IsActive)  {   OnARManagerDeactivatedEvent(ModuleManager);   }
			}
		}
		
		private void OnDisable()
		{
			// release events from trackables
			ARModuleTrackableEventHandler.Trackable_Found -= OnTrackable_Found;
			ARModuleTrackableEventHandler.Trackable_Lost -= OnTrackable_Lost;
			
			// release events from module manager
			if (ModuleManager!= null)
			{
				ModuleManager.ManagerActivatedEvent -= OnARManagerActivatedEvent;
				ModuleManager.ManagerDeactivatedEvent -= OnARManagerDeactivatedEvent;
			}
		}
		
		
		
		
		
		
		/// <summary>
		/// Raised when a QCAR trackable got lost.
		/// </summary>
		private void OnTrackable_Lost(TrackableBehaviour trackable)
		{
			Log("OnTrackable_Lost: "+trackable.TrackableName);
			
			// A trackable lost before it was ever found has no wrapper and is not forwarded.
			if( ModuleManager!=null && registeredTrackables.ContainsKey(trackable) )
			{
				ModuleManager.TrackableLost(registeredTrackables[trackable]);
			}
		}
		
		/// <summary>
		/// Raised when a QCAR trackable got found.
		/// </summary>
		private void OnTrackable_Found(TrackableBehaviour trackable)
		{
			Log("OnTrackable_Found: "+trackable.TrackableName);
			
			// With no manager, no wrapper is created.
			if (ModuleManager!=null)
			{
				if (!registeredTrackables.ContainsKey(trackable))
				{
					// One wrapper per TrackableBehaviour is reused for every event. The manager
					// compares trackables by reference, so a fresh wrapper would look like a new
					// trackable each time. Wrappers are never removed.
					registeredTrackables.Add(trackable, new QCARTrackableBehaviourWrapper(trackable));
				}
				
				ModuleManager.TrackableFound(registeredTrackables[trackable]);
			}
		}
		
		
		
		/// <summary>
		/// Raised when the AR module manager got activated.
		/// </summary>
		private void OnARManagerActivatedEvent(IARModuleManager manager)
		{
			if (MatchModuleManagerState)
			{
				QCARHelper.SetState(true);
			}
		}
		
		/// <summary>
		/// Raised when the AR module manager got deactivated.
		/// </summary>
		private void OnARManagerDeactivatedEvent(IARModuleManager manager)
		{	
			if (MatchModuleManagerState)
			{
				QCARHelper.SetState(false);
			}
		}
		
		
		private void Log(string message)
		{
			if (PerformDebugLog)
			{
				Debug.Log(message);	
			}
		}
		
		
		private Dictionary<TrackableBehaviour, QCARTrackableBehaviourWrapper> registeredTrackables = new Dictionary<TrackableBehaviour, QCARTrackableBehaviourWrapper>();
	}
}
