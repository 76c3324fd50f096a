/*
 * Declares two module contracts: a basic one with an active flag and activate/deactivate calls,
 * and a loader extension that splits work into four phases (init, uninit, content load, content
 * unload). Each phase gets a will, a done and a failed event, running and completed flags, and a
 * progress value.
 */
namespace eldalio.Modules
{
    // Represents an object that needs to be safely activated/deactivated
    // and manages that.
    public interface IBasicModule
    {
        bool    ModuleIsActive  { get; }

        void    ActivateModule();
        void    DeactivateModule();
    }

    // Extends the IBasicModule interface, so that implementing objects
    // become a more complicated loader module that abstracts the concept
    // of loading/unloading content.
    public interface ILoaderModule : IBasicModule
    {
        /// <summary>
        /// Failed events also carry the exception that ended the phase, alongside the module.
        /// </summary>
        event ILoaderModuleDelegate      ModuleWillInitEvent;
        event ILoaderModuleDelegate      ModuleInitedEvent;
        event ILoaderModuleErrorDelegate ModuleInitFailedEvent;

        event ILoaderModuleDelegate      ModuleWillUninitEvent;
        event ILoaderModuleDelegate      ModuleUninitedEvent;
        event ILoaderModuleErrorDelegate ModuleUninitFailedEvent;

        event ILoaderModuleDelegate      ModuleWillLoadContentEvent;
        event ILoaderModuleDelegate      ModuleContentLoadedEvent;
        event ILoaderModuleErrorDelegate ModuleContentLoadFailedEvent;

        event ILoaderModuleDelegate      ModuleWillUnloadContentEvent;
        event ILoaderModuleDelegate      ModuleContentUnloadedEvent;
        event ILoaderModuleErrorDelegate ModuleContentUnloadFailedEvent;

        /// <summary>
        /// In LoaderModuleBehaviour a running flag means the phase's enumerator is still stored,
        /// and a completed flag means its last run ended without an exception.
        /// </summary>
        bool    IsInitialising  { get; }
        bool    IsUninitialising{ get; }
        bool    IsInitialised   { get; }
        bool    IsUninitialised { get; }

        float   InitialisationProgress   { get; }
        float   UninitialisationProgress { get; }

        bool    IsLoadingContent  { get; }
        bool    IsUnloadingContent{ get; }
        bool    ContentLoaded     { get; }
        bool    ContentUnloaded   { get; }

        float   ContentLoadProgress   { get; }
        float   ContentUnloadProgress { get; }

        /// <summary>
        /// LoaderModuleBehaviour also offers a parameterless LoadContent that reuses the content
        /// stored by the last call to this one.
        /// </summary>
        void    LoadContent(object contentToLoad);
        void    UnloadContent();
    }
}
