using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


namespace Zenvoro.AR
{
	/// <summary>
	/// A Unity AR module manager.
	/// </summary>
	///
	/// <content type="application/x-cs">
	///    public class SimpleClass : MonoBehaviour
	///    {
	///        void Awake()
	///        {
	///            ARModuleManager arModuleManager = (ARModuleManager)GetComponent( typeof(ARModuleManager) );
	///            arModuleManager.AddModule(new SimpleBasicARModule_loadingName());
	///        }
	///    }
	/// </content>
	public class ARModuleManager : MonoBehaviour, IARModuleManager, IARModuleManagerStatus
	{
		/// <summary>
		/// Updates the internal state each time the update loop gets called.
		/// </summary>
		private void Update()
		{
			// Runs every frame, so a module's ShouldEnd is polled once per frame while this
			// component is enabled.
			UpdateInternalState();
		}
		
		/// <summary>
		/// Updates the internal state of the module manager.
		/// </summary>
		public void UpdateInternalState()
		{
			// ShouldEnd can stay true while the module unloads. ShutDownCurrentModule skips a
			// module that is already unloading, so EndModule is not repeated on later frames. If
			// no next module is pending, the manager ends up with no current module.
			if (currentModule!=null && currentModule.ShouldEnd)
			{
				ShutDownCurrentModule();
			}
		}
		
		/// <summary>
		/// Activates the module manager.
		/// </summary>
		public void Activate()
		{
			// isActive starts true, so the first Activate call changes nothing and raises no
			// event.
			SetState(true);
		}
		
		/// <summary>
		/// Deactivates the module manager.
		/// </summary>
		/// Deactivation is done by ending the current module.
		/// When tracking is resumed, it will thus load a new module.
		public void Deactivate()
		{
			SetState(false);
		}
		
		/// <summary>
		/// Adds a module to the module manager.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// the module to add
		/// </param>
		public void AddModule(IARModule module)
		{
			// Null and already registered modules are ignored. Registration order matters, because
			// FindModuleForTrackable returns the first module that accepts a trackable.
			if (module!=null && 
			    !moduleList.Contains(module))
			{
				moduleList.Add(module);
			}
		}
		
		/// <summary>
		/// Removes a module from this module manager.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// the module to remove
		/// </param>
		public void RemoveModule(IARModule module)
		{
			// Only the list changes. A module that is current, or pending as next, keeps running
			// or is still promoted.
			moduleList.Remove(module);
		}
				
		/// <summary>
		/// Ends the current module.
		/// </summary>
		///
		/// <param name="stopUpcomingModules">
		/// A <see cref="System.Boolean"/>
		/// if true, we skip any requested module change, and stick with current module
		/// if false, we continue by starting the new module
		/// </param>
		public void EndCurrentModule(bool stopUpcomingModules)
		{
			// stop upcoming module (optional)
			if (stopUpcomingModules)
			{
				// The pending module must be cleared before shutting down. Otherwise, once the
				// current module finishes unloading, SetCurrentModuleToNext would start it.
				nextModule = null;
				nextTrackable = null;
			}
			
			// shut down the current module
			ShutDownCurrentModule();
		}
		
		//********** trackable handling **********//
		
		/// <summary>
		/// to be called in case a new IARTrackable has been found.
		/// the module that matches this trackable be made active.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// the IARTrackable that has been found
		/// </param>
		public void TrackableFound(IARTrackable trackable)
		{
			// if module manager is not active, ignore this call
			if (!isActive)   {   return;   }
			// Null is rejected, so trackedTrackables never holds null. IsTracking is therefore
			// false while there is no current trackable.
			if (trackable==null)   {   return;   }
			
			// add to tracked list, fire events
			if (!trackedTrackables.Contains(trackable))
			{
				// TrackableFoundEvent fires only on the first report. Repeated found calls for an
				// already tracked trackable still reach the module logic below.
				trackedTrackables.Add(trackable);
				RaiseTrackableFoundEvent(trackable);
			}
			
			// can the current module handle this trackable? then let the module know
			if (currentModule!=null && currentTrackable==trackable)
			{
				currentModule.TrackingFound(trackable);
			}
			else
			if (currentModule!=null)
			{
				if (currentTrackable==trackable)  // current module is also interested in this trackable
				{
					currentModule.TrackingFound(trackable);
				}
				else
				if (currentModule.CanHandleTrackable(trackable))  // is current module able to handle this trackable too?
				{
					// The module adopts the new trackable without being reloaded. The previous
					// trackable stays in trackedTrackables, and the module gets no lost call for
					// it later.
					currentTrackable = trackable;
					currentModule.TrackingFound(trackable);
				}
				else
				if (currentModule.CanBeReplacedByOtherModule)  // can this module also be "replaced" ?
				{
					// find appropriate next module
					IARModule module = FindModuleForTrackable(moduleList, trackable);
					if (module!=null)
					{
						nextModule = module;
						nextTrackable = trackable;
						// If the current module is already unloading, EndModule is skipped. The
						// pending module set here is then picked up when unloading completes, and
						// a later found trackable can overwrite it before that.
						ShutDownCurrentModule(); // this will trigger SetCurrentModuleToNext()
					}
					else
					{
						// module cannot handle the new trackable, 
						// and there is no other module able to handle it
						// --> do nothing, the current module stays current
					}
				}
			}
			else
			{
				// With no current module, ShutDownCurrentModule promotes the pending module
				// immediately.
				IARModule module = FindModuleForTrackable(moduleList, trackable);
				if (module!=null)
				{
					nextModule = module;
					nextTrackable = trackable;
					ShutDownCurrentModule(); // this will trigger SetCurrentModuleToNext()
				}
			}
		}
		
		/// <summary>
		/// to be called in case an IARTrackable is lost.
		/// the module that matches this trackable will be informed about the loss.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// the IARTrackable that has been lost
		/// </param>
		public void TrackableLost(IARTrackable trackable)
		{
			// if module manager is not active, ignore this call
			if (!isActive)   {   return;   }
			if (trackable==null)   {   return;   }
			
			// currentTrackable is kept after a loss. When the same trackable is found again, the
			// current module is told directly instead of being replaced.
			if (currentModule!=null && currentTrackable==trackable)
			{
				currentModule.TrackingLost(currentTrackable);
			}
			
			// A switch still waiting for the current module to unload is cancelled here. The
			// current module still ends, and the manager is then left without a module.
			if (nextModule!=null && nextTrackable==trackable)
			{
				nextModule = null;
				nextTrackable = null;
			}
			
			// remove from tracked list, fire events
			if (trackedTrackables.Remove(trackable))
			{
				// The lost event fires only for trackables that earlier raised a found event.
				RaiseTrackableLostEvent(trackable);
			}
		}
		
		
		
		
		//********** IARModuleManagerStatus interface implementation **********//
		
		/// <summary>
		/// Retrieves the currently active module.
		/// </summary>
		/// <value>
		/// A <see cref="IARModule"/>
		/// </value>
		public IARModule CurrentModule
		{
			get{return currentModule;}
		}
		
		/// <summary>
		/// Retrieves the tracable handled by the currently active module.
		/// </summary>
		/// <value>
		/// A <see cref="IARTrackable"/>
		/// </value>
		public IARTrackable CurrentTrackable
		{
			get{return currentTrackable;}
		}
		
		/// <summary>
		/// Indicates wether this module mananger currently has a module set.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool HasCurrentModule
		{
			get{return (currentModule!=null);}
		}
		
				
		/// <summary>
		/// Indicates whether this module manager is active.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsActive
		{
			get{return isActive;}
		}
		
		/// <summary>
		/// Indicates whether the current module is currently loading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsLoadingModule
		{
			get{return ((currentModule!=null) && currentModule.IsLoading);}
		}
		
		/// <summary>
		/// Indicates whether the current module is currently unloading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsUnloadingModule
		{
			get{return ((currentModule!=null) && currentModule.IsUnloading);}
		}
		
		/// <summary>
		/// Indicates whether the current module's trackable is currently being tracked.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsTracking
		{
			get{return (trackedTrackables.Contains(currentTrackable));}
		}
		
		
		/// <summary>
		/// Indicates the progress the current module has in its loading process.
		/// </summary>
		/// <value>
		/// A <see cref="System.Single"/>
		/// </value>
		public float ModuleLoadProgress
		{
			get{return (currentModule==null ? 0.0f : currentModule.LoadProgress);}
		}
		
		/// <summary>
		/// Indicates the progress the current module has in its unloading process.
		/// </summary>
		/// <value>
		/// A <see cref="System.Single"/>
		/// </value>
		public float ModuleUnloadProgress
		{
			get{return (currentModule==null ? 0.0f : currentModule.UnloadProgress);}
		}
		
		/// <summary>
		/// Retrieves an array of all modules currently registered to this module manager.
		/// </summary>
		/// <value>
		/// A <see cref="IARModule[]"/>
		/// </value>
		public IARModule[] Modules
		{
			// Returns a copy, so changing the array neither registers nor removes modules.
			get{return moduleList.ToArray();}
		}
		

		
		/// <summary>
		/// The event fired when the module manager got activated.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleManagerDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleManagerDelegate ManagerActivatedEvent;
		
		/// <summary>
		/// The event fired when the module manager got deactivated.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleManagerDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleManagerDelegate ManagerDeactivatedEvent;
		
		/// <summary>
		/// The event fired when this module manager set a new module as current module.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleDelegate CurrentModuleChangedEvent;
		
		/// <summary>
		/// The event fired when a registered module finished loading.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleDelegate ModuleLoadedEvent;
		
		/// <summary>
		/// The event fired when a registered module just started.
		/// This module was previously loaded.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleDelegate ModuleStartedEvent;
		
		/// <summary>
		/// The event fired when a registered module just ended.
		/// This module is most likely going to be unloaded next.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleDelegate ModuleEndedEvent;
		
		/// <summary>
		/// The event fired when a registered module finished unloading.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARModuleDelegate ModuleUnloadedEvent;
		
		/// <summary>
		/// The event fired when an IARTrackable the module manager is handling has been found.
		/// </summary>
		/// <value>
		/// A <see cref="ARTrackableDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARTrackableDelegate TrackableFoundEvent;
		
		/// <summary>
		/// The event fired when an IARTrackable the module manager is handling has been lost. 
		/// </summary>
		/// <value>
		/// A <see cref="ARTrackableDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModuleManagerStatus
		/// </remarks>
		public event ARTrackableDelegate TrackableLostEvent;
		
		
		
		
		
		/// <summary>
		/// active?
		/// </summary>
		private bool isActive = true;
		
		/// <summary>
		/// registered modules
		/// </summary>
		private List<IARModule> moduleList = new List<IARModule>();  // all modules associated/registered with this module manager
		
		/// <summary>
		/// currently loaded module
		/// </summary>
		private IARModule currentModule;  // the module currently loaded
		
		/// <summary>
		/// trackable associated with currently loaded module
		/// </summary>
		private IARTrackable currentTrackable;
		
		/// <summary>
		/// next module to load, after the current module unloads
		/// if null, leave the current module loaded
		/// </summary>
		private IARModule nextModule;
		
		/// <summary>
		/// trackable for the module to load next
		/// </summary>
		private IARTrackable nextTrackable;
		
		
		/// <summary>
		/// list of current trackables for which the module manager is finding modules
		/// </summary>
		private List<IARTrackable> trackedTrackables = new List<IARTrackable>();
		
		
		
		
		/// <summary>
		/// Toggles the activity of the module manager.
		/// </summary>
		///
		/// <param name="toActive">
		/// A <see cref="System.Boolean"/>
		/// </param>
		private void SetState(bool toActive)
		{
			// Events fire only on real transitions, so repeated Activate or Deactivate calls have
			// no effect.
			if (isActive==toActive)   {   return;   }
			
			// isActive changes before any notification. TrackableFound and TrackableLost calls
			// made from event handlers during deactivation are therefore ignored.
			isActive = toActive;
			
			if (isActive)
			{
				RaiseManagerActivatedEvent(this);
			}
			else  // deactivation
			{
				// stop upcoming module
				nextModule = null;
				// Cleared before ShutDownCurrentModule so that the ending module is not followed
				// by another one.
				nextTrackable = null;
				
				// mark all trackables as lost and fire lost-event each time
				while (trackedTrackables.Count>0)
				{
					// Each trackable is still in the list while its lost event fires and is
					// removed only afterwards, so the loop runs once per entry.
					IARTrackable trackable = trackedTrackables[0];
					if (trackable!=null) // inform each module and fire event
					{
						// inform the module
						if (currentModule!=null && currentTrackable==trackable)
						{
							currentModule.TrackingLost(currentTrackable);
						}
						
						// fire event
						RaiseTrackableLostEvent(trackable);
					}
					trackedTrackables.RemoveAt(0);
				}
				
				// If unloading completes synchronously, the current module is already null when
				// ManagerDeactivatedEvent fires. Otherwise it is still current and unloading at
				// that point.
				ShutDownCurrentModule();
				RaiseManagerDeactivatedEvent(this);
			}
		}
		
		/// <summary>
		/// Sets the current module to the value of the next module.
		/// </summary>
		private void SetCurrentModuleToNext()
		{
			// make nextModule the current module
			SetCurrentModuleAndTrackable(nextModule, nextTrackable);
			
			// reset variables of next module
			nextModule = null;
			nextTrackable = null;
		}
		
		
		/// <summary>
		/// Sets the currently highlighted module and the current trackable.
		/// Ends current module and loads, and then starts the new one.
		/// </summary>
		///
		/// <param name="toModule">
		/// A <see cref="IARModule"/>
		/// </param>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		private void SetCurrentModuleAndTrackable(IARModule toModule, IARTrackable trackable)
		{
			// if new module is different
			if (toModule != currentModule)
			{
				// unregister events from current module
				if (currentModule!=null)
				{
					// Handlers are detached from the old module first, so its later load or unload
					// completions no longer drive this manager.
					currentModule.ModuleLoadedEvent -= this.OnCurrentModuleModuleLoadedEvent;
					currentModule.ModuleStartedEvent -= this.OnCurrentModuleStartedEvent;
					currentModule.ModuleEndedEvent -= this.OnCurrentModuleEndedEvent;
					currentModule.ModuleUnloadedEvent -= this.OnCurrentModuleUnloadedEvent;
				}
				
				// register new module
				currentModule = toModule;
				// Only reached for a different module. Passing the current module again neither
				// reloads it nor changes currentTrackable.
				currentTrackable = trackable;
				
				// load new current module + register events
				if (currentModule != null)
				{
					// register important events
					currentModule.ModuleLoadedEvent += this.OnCurrentModuleModuleLoadedEvent;
					// Subscribing before LoadModule is required. A load operation without yields
					// completes inside LoadModule and raises ModuleLoadedEvent at once, and that
					// event must reach this manager for the module to be started.
					currentModule.ModuleStartedEvent += this.OnCurrentModuleStartedEvent;
					currentModule.ModuleEndedEvent += this.OnCurrentModuleEndedEvent;
					currentModule.ModuleUnloadedEvent += this.OnCurrentModuleUnloadedEvent;
					
					// load module
					currentModule.LoadModule();
					
					// inform the new module about the current tracking status
					if (trackedTrackables.Contains(currentTrackable))
					{
						// Tracking status is reported after loading begins. With a synchronous
						// load, the module is already started when TrackingFound arrives.
						currentModule.TrackingFound(currentTrackable);
					}
					else
					{
						// With the default MonoARModule behaviour, this deactivates the module's
						// game object. That also stops its Update from pumping a load operation
						// that yields.
						currentModule.TrackingLost(null);
					}
				}
								
				// fire events
				RaiseCurrentModuleChangedEvent(currentModule);
			}
		}
		
		
		/// <summary>
		/// Shuts down the currently loaded module.
		/// If there is no current module, the next module is made current.
		/// </summary>
		private void ShutDownCurrentModule()
		{
			// A module already unloading is left alone. The pending module is promoted by
			// OnCurrentModuleUnloadedEvent once that unload completes.
			if (currentModule != null &&
			    !currentModule.IsUnloading)
			{
				currentModule.EndModule();
			}
			else
			if (currentModule == null)
			{
				// With nothing to end, the pending module becomes current at once, and that module
				// may be null.
				SetCurrentModuleToNext();
			}
		}
		
		
		/// <summary>
		/// Finds the next applicable module in a list of modules for the given IARTrackable.
		/// </summary>
		///
		/// <param name="modules">
		/// A <see cref="IEnumerable<IARModule>"/>
		/// </param>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		///
		/// <returns>
		/// A <see cref="IARModule"/>, the module appropriate for the given IARTrackable
		/// </returns>
		private static IARModule FindModuleForTrackable(IEnumerable<IARModule> modules, IARTrackable trackable)
		{
			if (modules==null)   {   return null;   }
			if (trackable==null)   {   return null;   }
			
			foreach (IARModule module in modules)
			{
				// Null entries are skipped, and the first accepting module wins.
				if (module==null)  continue;
				if (module.CanHandleTrackable(trackable))
				{
					return module;
				}
			}
			
			return null;
		}
		
		
		/// <summary>
		/// Raised when any current module has been unloaded.
		/// </summary>
		private void OnCurrentModuleUnloadedEvent(IARModule module)
		{
			// The unloaded event is raised while the old module is still current. Promotion comes
			// afterwards and may set currentModule to null, raising CurrentModuleChangedEvent with
			// null.
			RaiseModuleUnloadedEvent(currentModule);
			SetCurrentModuleToNext();
		}
		
		/// <summary>
		/// Raised when any current module has ended.
		/// </summary>
		private void OnCurrentModuleEndedEvent(IARModule module)
		{
			RaiseModuleEndedEvent(currentModule);
			// Ending always leads straight into unloading, so a current module is never ended but
			// kept loaded.
			currentModule.UnloadModule();
		}
		
		/// <summary>
		/// Raised when any current module has started
		/// </summary>
		private void OnCurrentModuleStartedEvent(IARModule module)
		{
			// Handlers are attached only to the current module, so currentModule and the module
			// argument are the same object here.
			RaiseModuleStartedEvent(currentModule);
		}
		
		/// <summary>
		/// Raised when any current module completes its loading state.
		/// </summary>
		private void OnCurrentModuleModuleLoadedEvent(IARModule module)
		{
			// fire event
			RaiseModuleLoadedEvent(currentModule);
			
			// start module
			currentModule.StartModule();
		}
		
		
		
		
		/// <summary>
		/// Raises the ManagerActivatedEvent() event.
		/// </summary>
		///
		/// <param name="manager">
		/// A <see cref="IARModuleManager"/>
		/// </param>
		private void RaiseManagerActivatedEvent(IARModuleManager manager) 
		{
			if (ManagerActivatedEvent!=null)
			{
				ManagerActivatedEvent(manager);
			}
		}
		
		/// <summary>
		/// Raises the ManagerdeactivatedEvent() event.
		/// </summary>
		///
		/// <param name="manager">
		/// A <see cref="IARModuleManager"/>
		/// </param>
		private void RaiseManagerDeactivatedEvent(IARModuleManager manager)
		{
			if (ManagerDeactivatedEvent!=null)
			{
				ManagerDeactivatedEvent(manager);
			}
		}
		
		/// <summary>
		/// Raises the CurrentModuleChangedEvent() event.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		private void RaiseCurrentModuleChangedEvent(IARModule module)
		{
			if (CurrentModuleChangedEvent!=null)
			{
				CurrentModuleChangedEvent(module);
			}
		}
		
		/// <summary>
		/// Raises the ModuleLoadedEvent() event.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		private void RaiseModuleLoadedEvent(IARModule module)
		{
			if (ModuleLoadedEvent!=null)
			{
				ModuleLoadedEvent(module);
			}
		}
		
		/// <summary>
		/// Raises the ModuleStartedEvent() event.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		private void RaiseModuleStartedEvent(IARModule module)
		{
			if (ModuleStartedEvent!=null)
			{
				ModuleStartedEvent(module);
			}
		}
		
		/// <summary>
		/// Raises the ModuleEndedEvent() event.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		private void RaiseModuleEndedEvent(IARModule module)
		{
			if (ModuleEndedEvent!=null)
			{
				ModuleEndedEvent(module);
			}
		}
		
		/// <summary>
		/// Raises the ModuleUnloadedEvent() event.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		private void RaiseModuleUnloadedEvent(IARModule module)
		{
			if (ModuleUnloadedEvent!=null)
			{
				ModuleUnloadedEvent(module);
			}
		}
		
		/// <summary>
		/// Raises the TrackableFoundEvent() event.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		private void RaiseTrackableFoundEvent(IARTrackable trackable)
		{
			if (TrackableFoundEvent!=null)
			{
				TrackableFoundEvent(trackable);
			}
		}
		
		/// <summary>
		/// Raises the TrackableLostEvent() event.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		private void RaiseTrackableLostEvent(IARTrackable trackable)
		{
			if (TrackableLostEvent!=null)
			{
				TrackableLostEvent(trackable);
			}
		}
	}
}
