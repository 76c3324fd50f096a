using UnityEngine;
using System;
using System.Collections;


namespace Zenvoro.AR
{
	
	/// <summary>
	/// MonoBehaviour implementation of a IARModule.
	/// </summary>
	public class MonoARModule : MonoBehaviour, IARModule
	{
		//********** overridable definitions **********//
		
		/// <summary>
		/// This method is invoked by the relevant ModuleManager to determinate
		/// whether a trackable is relevant for this module.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// the IARTrackable to check
		///	</param>
		///
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		///
		/// <remarks>
		/// You should override this method and return true if the given IARTrackable is relevant to this module.
		/// </remarks>
		protected virtual bool CanHandleTrackable(IARTrackable trackable)  { return false; }
		
		
		/// <summary>
		/// Indicates whether this module can be replaced by other modules.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <remarks>
		/// You can override this method and return false if this module needs to run to completion.
		/// This is pretty neat for games.
		/// </remarks>
		protected virtual bool CanBeReplacedByOtherModule { get{ return true; } }
		
		
		/// <summary>
		/// Indicates whether this module should activate itself when tracking is found again.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <remarks>
		/// You should override this method and return false if the module's game object
		/// should not be activated when the controlling tracking method is found (meaning TrackingFound() is called).
		/// </remarks>
		///
		/// <seealso cref="ShouldDeactivateOnTrackingLost"/>
		protected virtual bool ShouldActivateOnTrackingFound { get{ return true; } }
		
		
		/// <summary>
		/// Indicates whether this module should deactivate itself when tracking is lost.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <remarks>
		/// You should override this method and return false if the module needs to continue running
		/// even if the controlling tracking method is lost (meaning TrackingLost() is called).
		/// </remarks>
		///
		/// <seealso cref="ShouldActivateOnTrackingFound"/>
		protected virtual bool ShouldDeactivateOnTrackingLost { get{ return true; } }
				
		
		
		/// <summary>
		/// Indicates whether this module should end, and be replaced by another module which can handle the current trackable.    
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <remarks>
		/// You should override this method if you want to decide wether this module should be ending.
		/// Defaults to false.
		/// </remarks>
		protected virtual bool ShouldEnd  { get{ return false; } } 
		
		
		
		/// <summary>
		/// Starts the module.
		/// </summary>
		///
		/// <remarks>
		/// You should override this method if you want to start portions of the module
		/// once the whole module is ready to use. (e.g. spinning, attaching effects, ...)
		/// </remarks>
		protected virtual void StartModule() {}
		
		
		/// <summary>
		/// Ends the module.
		/// </summary>
		///
		/// <remarks>
		/// You should override this method if you want to halt or remove portions of the module.
		/// (e.g. bouncing, deallocate data, ...)
		/// </remarks>
		protected virtual void EndModule()  {}
		
				
		/// <summary>
		/// Processes the fact that the IARTrackable got found when the module is loaded.
		/// </summary>
		///
		/// <remarks>
		/// (optional) You should override this method if you want to process the data of the found 
		/// IARTrackable when the module is loaded.
		/// </remarks>
		protected virtual void TrackingFound(IARTrackable trackable)  {}
		
		
		/// <summary>
		/// Processes the fact that the IARTrackable got lost when the module is loaded.
		/// </summary>
		///
		/// <remarks>
		/// (optional) You should override this method if you want to process the data of the lost 
		/// IARTrackable when the module is loaded.
		/// </remarks>
		protected virtual void TrackingLost(IARTrackable trackable)  {}
		
		
		
		/// <summary>
		/// Performs the operation that loads the module resources.
		/// </summary>
		///
		/// <remarks>
		/// This is an IEnumerator because it might take a long time to load the resources.
		/// Therefore the loading operation is called through a "loop".
		/// If you perform a yield return null after some calls to the Unity interface, 
		/// that means that next frame the yield will call it again - and load the resource in a "table tennis" matter.
		/// If you leave out any yield calls Unity will load whole blocking, 
		/// as it cannot do anything else until the resources are loaded off the hard drive. 
		/// </remarks>
		///
		/// <example>
		/// GameObject prefab = null;
		/// string resourceNameInPlugin = "prefabInResources";
		/// 
		/// // start loading
		/// ResourceRequest request = Resources.LoadAsync(resourceNameInPlugin);
		/// loadProgress = request.progress;
		/// while(!request.isDone) // don't continue loading while it's busy with the request
		/// {
		///		yield return null;  // wait for frame end
		///		loadProgress = request.progress;
		/// }
		/// 
		/// // try to load prefab
		/// if (request.asset!=null)
		/// {
		///		prefab = request.asset as GameObject;
		/// }
		/// else
		/// {
		///		Debug.LogWarning("no resource found at path '"+resourceNameInPlugin+"'!");
		/// }
		/// 
		/// // end of loading
		/// yield break;
		/// </example>
		///
		/// <returns>
		/// A <see cref="IEnumerator"/>
		/// The loading operation, returns null if no loading operation is required.
		/// </returns>
		protected virtual IEnumerator LoadOperation()   {   return null;   }
		
		
		/// <summary>
		/// Performs the operation that unloads the module resources.
		/// </summary>
		///
		/// <remarks>
		/// This is an IEnumerator because it might take a long time to unload the resources.
		/// Therefore the unloading operation is called through a "loop".
		/// If you perform a yield return null after some calls to the Unity interface, 
		/// that means that next frame the yield will call it again - and unload the resource in a "table tennis" matter.
		/// If you leave out any yield calls Unity will unload whole blocking, 
		/// as it cannot do anything else until the resources are unloaded off the memory. 
		/// </remarks>
		///
		/// <example>
		///	// unload the resource held by the resource reference 
		///	if(resourceReference!=null)
		///	{
		///		Resources.UnloadAsset(resourceReference);
		///		resourceReference = null;
		///	}
		/// 
		///	// unload all unused assets (that includes ours that have just been released with the UnloadAsset() )
		///	AsyncOperation unload = Resources.UnloadUnusedAssets();
		///	while(!unload.isDone)
		///	{
		///		unloadProgress = unload.progress;
		///		yield return null;
		///	}
		///
		///	yield break;
		/// </example>
		///
		/// <returns>
		/// A <see cref="IEnumerator"/>
		/// The unloading operation, returns null if no unloading operation is required
		/// </returns>
		protected virtual IEnumerator UnloadOperation()  {   return null;   }
		
		
		
		//********** internal definitions **********//
		
		/// <summary>
		/// indicates whether this module can handle the given trackable.
		/// </summary>
		///
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		bool IARModule.CanHandleTrackable(IARTrackable trackable)   {   return CanHandleTrackable(trackable);   }
		
		/// <summary>
		/// indicates whether this module can be interrupted/replaced by other modules
		/// </summary>
		///
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		bool IARModule.CanBeReplacedByOtherModule  {   get{ return CanBeReplacedByOtherModule; }   }
		
		/// <summary>
		/// indicates whether this module should end, and be replaced by another module which can handle the current trackable.
		/// </summary>
		///
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		bool IARModule.ShouldEnd  { get{ return ShouldEnd; } }
		
		
		
		/// <summary>
		/// Starts the module.
		/// </summary>
		void IARModule.StartModule()
		{
			// The hook runs before the event, so listeners such as ARModuleManager see the module
			// already started.
			StartModule();
			
			// fire event
			RaiseModuleStartedEvent(this);
		}
		
		/// <summary>
		/// Stops the module.
		/// </summary>
		void IARModule.EndModule()
		{
			// ARModuleManager answers ModuleEndedEvent by calling UnloadModule. Unloading
			// therefore begins, and can finish, before this call returns.
			EndModule();
			
			// fire event
			RaiseModuleEndedEvent(this);
		}
		
		
		/// <summary>
		/// Processes the fact that the IARTrackable got found when the module is loaded.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		void IARModule.TrackingFound(IARTrackable trackable)
		{
			// The hook runs first, then the event, then activation, so both the hook and listeners
			// see the game object still in its previous active state.
			TrackingFound(trackable);
			
			// fire event
			RaiseTrackingFoundEvent(this, trackable);
			
			if (ShouldActivateOnTrackingFound)
			{
				// Activating the game object resumes Update, which is what pumps pending load and
				// unload operations.
				gameObject.SetActive(true);
			}
		}
		
		/// <summary>
		/// Processes the fact that the IARTrackable got lost when the module is loaded.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		void IARModule.TrackingLost(IARTrackable trackable)
		{
			TrackingLost(trackable);
			
			// fire event
			RaiseTrackingLostEvent(this, trackable);
			
			// ARModuleManager also calls this with null for a newly loaded module whose trackable
			// is not tracked, so the hook has to accept null.
			if (ShouldDeactivateOnTrackingLost)
			{
				// While the object is inactive, Unity does not call Update. A load or unload
				// operation that yields stops advancing until the object is active again.
				gameObject.SetActive(false);
			}
		}
		
		
		/// <summary>
		/// Loads the module.
		/// </summary>
		/// <remarks>
		/// Prepares resources of the module to be loaded.
		/// This method does not instantiate the game objects.
		/// </remarks>
		void IARModule.LoadModule()
		{
			// Calling LoadModule again replaces a running operation, and the old enumerator is
			// dropped without a completion event.
			loadProgress = 0.0f;
			loadOpCompleted = false;
			
			loadOp = LoadOperation();
			if (loadOp==null)
			{
				// An empty operation keeps a single completion path: progress 1, IsLoaded true and
				// ModuleLoadedEvent, even for modules with nothing to load.
				loadOp = EmptyOperation();
			}
			// The first MoveNext runs the operation up to its first yield immediately. An
			// operation without yields completes and raises ModuleLoadedEvent before LoadModule
			// returns, and the manager answers that event with StartModule.
			PumpLoadOp();  // pump the operation right away, just in case it has no "yield" statements that work during Awake/Start
		}
		
		/// <summary>
		/// Unloads the module.
		/// </summary>
		void IARModule.UnloadModule()
		{
			// As with loading, a running unload is replaced without a completion event.
			unloadProgress = 0.0f;
			unloadOpCompleted = false;
			
			unloadOp = UnloadOperation();
			if (unloadOp==null)
			{
				unloadOp = EmptyOperation();
			}
			// Completion within this call raises ModuleUnloadedEvent. The manager then promotes
			// and loads the next module, all nested inside this call.
			PumpUnloadOp();  // pump the operation right away, just in case it has no "yield" statements that work during Awake/Start
		}
		
		
		/// <summary>
		/// Indicates whether the module is currently loading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsLoading    { get{return (loadOp!=null);} }
		
		/// <summary>
		/// Indicates whether the module is currently unloading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsUnloading    { get{return (unloadOp!=null);} }
		
		/// <summary>
		/// Indicates whether the module has finished loading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsLoaded  {  get{return loadOpCompleted;}  }
		
		/// <summary>
		/// Indicates whether the module has finished unloading.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool IsUnloaded  {  get{return unloadOpCompleted;}  }
		
		/// <summary>
		/// Indicates the module's progress in its loading process.
		/// </summary>
		/// <value>
		/// A <see cref="System.Single"/>
		/// a value between 0.0f and 1.0f where 1.0f is the fully loaded state
		/// </value>
		public float LoadProgress      { get{return loadProgress;} }
		
		/// <summary>
		/// Indicates the module's progress in its unloading process.
		/// </summary>
		/// <value>
		/// A <see cref="System.Single"/>
		/// a value between 0.0f and 1.0f where 1.0f is the fully unloaded state
		/// </value>
		public float UnloadProgress    { get{return unloadProgress;} }
		
		
		/// <summary>
		/// The event fired when this module completed loading.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleDelegate ModuleLoadedEvent;
		
		/// <summary>
		/// The event fired when this module completed unloading.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleDelegate ModuleUnloadedEvent;
		
		/// <summary>
		/// The event fired when this module just started.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleDelegate ModuleStartedEvent;
		
		/// <summary>
		/// The event fired when this module just ended.
		/// This module is most likely going to be unloaded next.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleDelegate ModuleEndedEvent;
		
		/// <summary>
		/// The event fired when a trackable got found while this module was loaded.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleTrackableDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleTrackableDelegate TrackingFoundEvent;
		
		/// <summary>
		/// The event fired when an trackable got lost while this module was loaded.
		/// </summary>
		/// <value>
		/// A <see cref="ARModuleTrackableDelegate"/>
		/// </value>
		/// <remarks>
		/// IARModule
		/// </remarks>
		public event ARModuleTrackableDelegate TrackingLostEvent;

		
		
		
		
		
		/// <summary>
		/// progress of loading
		/// </summary>
		protected float loadProgress  = 0.0f;
		
		/// <summary>
		/// progress of unloading
		/// </summary>
		protected float unloadProgress  = 0.0f;
		

		
		
		
		/// <summary>
		/// Raised when the module has finished loading.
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
		/// Raised when the module has finished unloading.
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
		/// Raised when the module has just started.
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
		/// Raised when the module has just ended.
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
		/// Raised when a trackable has been found while this module was loaded.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		private void RaiseTrackingFoundEvent(IARModule module, IARTrackable trackable)
		{
			if (TrackingFoundEvent!=null)
			{
				TrackingFoundEvent(module,trackable);
			}
		}
		
		/// <summary>
		/// Raised when a trackable got lost while this module was loaded.
		/// </summary>
		///
		/// <param name="module">
		/// A <see cref="IARModule"/>
		/// </param>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// </param>
		private void RaiseTrackingLostEvent(IARModule module, IARTrackable trackable)
		{
			if (TrackingLostEvent!=null)
			{
				TrackingLostEvent(module,trackable);
			}
		}
		

		
		//********** monobehaviour implementations **********//
		
		/// <summary>
		/// Updates the modules internal state (and processes loadOp/unloadOp).
		/// </summary>
		///
		/// <remarks>
		/// Note:   This class has an internal Update() function.
		/// If you extend this class and want to use the Update() too, call MonoARModule.Update() first.
		/// </remarks>
		protected void Update()
		{
			// Each operation advances one MoveNext per frame, and the yielded value is ignored.
			// Yielding a WaitForSeconds or an AsyncOperation therefore waits exactly one frame,
			// not until it finishes, so poll isDone in a loop as the examples do.
			PumpLoadOp();
			// Load is pumped first, so both operations can advance in the same frame.
			PumpUnloadOp();
			
			// A subclass that declares its own Update replaces this one for Unity. Load and unload
			// then stop advancing unless it calls this method.
			UpdateLogic();
		}
		
		/// <summary>
		/// Updates the modules logic once per frame.
		/// </summary>
		///
		/// <remarks>
		/// Note:   This class calls UpdateLogic() in Update()
		/// If you extend this class and want to use the Update() too, call MonoARModule.Update() first.
		/// </remarks>
		protected virtual void UpdateLogic()  {}
		

		
		
		
		/// <summary>
		/// the load operation of this module - null if no loading required
		/// </summary>
		private IEnumerator loadOp = null;
		
		/// <summary>
		/// the unload operation of this module - null if no unloading
		/// is required
		/// </summary>
		private IEnumerator unloadOp = null;
		
		/// <summary>
		/// indicated whether this module has loaded all resources required
		/// </summary>
		private bool loadOpCompleted  = false;
		
		/// <summary>
		/// indicated whether this module has unloaded all resources required
		/// </summary>
		private bool unloadOpCompleted  = false;
		
		
		
		
		/// <summary>
		/// Pumps loadOp while not null.
		/// </summary>
		private void PumpLoadOp()
		{
			// run load op
			if (loadOp!=null)
			{
				// in case the load operation is complete, raise event etc.
				if(!loadOp.MoveNext())
				{
					// mark as completed
					loadProgress = 1.0f;
					// Progress is forced to 1 regardless of what the operation last assigned.
					// loadOp is cleared before the event, so IsLoading is false inside handlers,
					// and a LoadModule called from a handler is not wiped out afterwards.
					loadOpCompleted = true;
					
					// release call
					loadOp = null;
					
					// fire event
					RaiseModuleLoadedEvent(this);
				}
			}
		}
		
		/// <summary>
		/// Pumps unloadOp while not null.
		/// </summary>
		private void PumpUnloadOp()
		{
			// run unload op
			if (unloadOp!=null)
			{
				// in case the unload operation is complete, raise event etc.
				if( !unloadOp.MoveNext() )
				{
					// mark as completed
					unloadProgress = 1.0f;
					// Cleared before the event for the same reason. The manager's handler loads
					// the next module from inside this event.
					unloadOpCompleted = true;
					
					// release call
					unloadOp = null;
					
					// fire event
					RaiseModuleUnloadedEvent(this);
				}
			}
		}
		
		
		/// <summary>
		/// Dummy operation in case no operation was specified.
		/// </summary>
		///
		/// <returns>
		/// A <see cref="IEnumerator"/>
		/// </returns>
		private IEnumerator EmptyOperation()
		{
			// MoveNext returns false on the first call, so an empty operation completes in a
			// single pump.
			yield break;
		}
	}
}
