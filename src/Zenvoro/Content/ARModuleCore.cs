/*
 * Declares only delegates and interfaces for an AR system: a manager that holds modules, is told
 * when trackables are found or lost, and reports activation, module changes and load or unload
 * progress through events. Modules expose a load, start, end and unload lifecycle with progress
 * values and state flags, and trackables are identified by an ID, a name and a GameObject.
 */
using UnityEngine;

namespace Zenvoro.AR
{
	public delegate void ARModuleManagerDelegate(IARModuleManager manager);
	public delegate void ARTrackableDelegate(IARTrackable trackable);
	public delegate void ARModuleDelegate(IARModule module);
	/// <summary>
	/// Carries both the module and the trackable; used by the module-level tracking events.
	/// </summary>
	public delegate void ARModuleTrackableDelegate(IARModule module, IARTrackable trackable);

    /// <summary>
    /// Read-only side of the manager: events and state that observers can use without being able to
    /// activate it or change its modules.
    /// </summary>
    public interface IARModuleManagerStatus
    {
        event ARModuleManagerDelegate ManagerActivatedEvent;
        event ARModuleManagerDelegate ManagerDeactivatedEvent;
        event ARModuleDelegate CurrentModuleChangedEvent;
        event ARTrackableDelegate TrackableFoundEvent;
        event ARTrackableDelegate TrackableLostEvent;
        event ARModuleDelegate ModuleLoadedEvent;
        event ARModuleDelegate ModuleStartedEvent;
        event ARModuleDelegate ModuleEndedEvent;
        event ARModuleDelegate ModuleUnloadedEvent;
        bool IsActive { get; }
        bool HasCurrentModule { get; }
        bool IsTracking { get; }
        IARModule CurrentModule { get; }
        IARTrackable CurrentTrackable { get; }
        IARModule[] Modules { get; }
        bool IsLoadingModule { get; }
        bool IsUnloadingModule { get; }
        float ModuleLoadProgress { get; }
        float ModuleUnloadProgress { get; }
    }
	
	/// <summary>
	/// Adds the control operations to the status view, so a single object can be handed out as
	/// either the status view or the full manager.
	/// </summary>
	public interface IARModuleManager : IARModuleManagerStatus
	{
		void Activate();
		void Deactivate();
		
		void AddModule(IARModule module);
		void RemoveModule(IARModule module);
		void EndCurrentModule(bool stopUpcomingModules);
		
		void TrackableFound(IARTrackable trackable);
		void TrackableLost(IARTrackable trackable);
	}

	/// <summary>
	/// A module reports its own lifecycle through events and polling properties, and states whether
	/// it can take a given trackable.
	/// </summary>
	public interface IARModule
	{
		event ARModuleDelegate ModuleLoadedEvent;
		event ARModuleDelegate ModuleStartedEvent;
		event ARModuleDelegate ModuleEndedEvent;
		event ARModuleDelegate ModuleUnloadedEvent;

		event ARModuleTrackableDelegate TrackingFoundEvent;
		event ARModuleTrackableDelegate TrackingLostEvent;
		
		bool CanHandleTrackable(IARTrackable trackable);
		void LoadModule();
   	 	void StartModule();
    	void EndModule();
    	void UnloadModule();
    	bool IsLoading { get; }
    	bool IsLoaded { get; }
    	float LoadProgress { get; }
    	bool IsUnloading { get; }
    	bool IsUnloaded { get; }
    	float UnloadProgress { get; }
		void TrackingFound(IARTrackable trackable);
		void TrackingLost(IARTrackable trackable);
		bool ShouldEnd { get; }
    	bool CanBeReplacedByOtherModule { get; }
	}

	public interface IARTrackable
	{
		string ID { get; }
		string Name { get; }
		GameObject GameObject { get; }
	}
}
