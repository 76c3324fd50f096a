/*
 * Runs a module's lifecycle as four step-wise operations (init, uninit, content load, content
 * unload) that subclasses fill in by overriding hook methods, each returning an IEnumerator or
 * null. ActivateModule, DeactivateModule, LoadContent and UnloadContent each build a wrapper
 * enumerator, run its first step at once and store it in a field; Update then calls
 * PumpLoadOperations, which advances every stored enumerator by one step and clears the field when
 * it ends. Each wrapper resets its completed flag and progress, raises a Will event, drives a
 * LoaderModuleOpPerformer over the hook and its cleanup hook, and then raises either the done
 * event with progress 1 or the Failed event with the caught exception. Deactivation first runs a
 * full content unload when ShouldUnloadContentOnDeactivation is true.
 */
using System;
using System.Collections;

using UnityEngine;

namespace eldalio.Modules
{
    /*
        Extension of the IBasicModule interface implementing the ILoaderModule
        one.

        Generalises complicated module loading logic, giving user a predictable(-ish)
        flow that is pumped from Update().
    */
    public abstract class LoaderModuleBehaviour : MonoBehaviour, IBasicModule, ILoaderModule
    {
        /// <summary>
        /// Will events are raised during the first enumerator step, which for ActivateModule,
        /// DeactivateModule, LoadContent and UnloadContent runs inside the call itself; the unload
        /// started by deactivation raises its Will event on a later Update instead.
        /// </summary>
        public event ILoaderModuleDelegate       ModuleWillInitEvent;
        public event ILoaderModuleDelegate       ModuleInitedEvent;
        public event ILoaderModuleErrorDelegate  ModuleInitFailedEvent;

        public event ILoaderModuleDelegate       ModuleWillUninitEvent;
        public event ILoaderModuleDelegate       ModuleUninitedEvent;
        public event ILoaderModuleErrorDelegate  ModuleUninitFailedEvent;

        public event ILoaderModuleDelegate       ModuleWillLoadContentEvent;
        public event ILoaderModuleDelegate       ModuleContentLoadedEvent;
        public event ILoaderModuleErrorDelegate  ModuleContentLoadFailedEvent;

        public event ILoaderModuleDelegate       ModuleWillUnloadContentEvent;
        public event ILoaderModuleDelegate       ModuleContentUnloadedEvent;
        public event ILoaderModuleErrorDelegate  ModuleContentUnloadFailedEvent;

        // Keep a reference to content to load, to be used in child classes.
        protected object            contentToLoad;

        // Store whether or not THIS MODULE is active
        // NOT (Init or Uninit) operation!
        private bool                isActive;

        // Running operations
        private IEnumerator         initOp;
        /// <summary>
        /// Each field is non-null while its operation runs: set when started, cleared by
        /// PumpLoadOperations once its enumerator ends, and overwritten without any done or failed
        /// event if the same operation is started again.
        /// </summary>
        private IEnumerator         uninitOp;
        private IEnumerator         loadOp;
        private IEnumerator         unloadOp;

        // Progress for above ops.
        private float               initProgress;
        /// <summary>
        /// Reset to 0 when the operation starts, updated from the performer's Progress after each
        /// step, then forced to 1 on success or back to 0 on failure.
        /// </summary>
        private float               uninitProgress;
        private float               loadProgress;
        private float               unloadProgress;

        // Booleans for storing whether or not last operation
        // completed successfully.
        private bool                initOpCompleted;
        /// <summary>
        /// Cleared when the matching operation starts and set only on success; init and uninit
        /// never clear each other's flag, so after a full activate/deactivate cycle IsInitialised
        /// and IsUninitialised both read true.
        /// </summary>
        private bool                uninitOpCompleted;
        private bool                loadOpCompleted;
        private bool                unloadOpCompleted;

        // Event callers.
        #region EventFunctions

        private void    RaiseModuleInitedEvent(ILoaderModule module)
        {
            // Each raiser skips the call when the event has no subscribers; handlers run
            // synchronously, and an exception from one propagates out of the enumerator step that
            // raised it.
            if (ModuleInitedEvent != null)
                ModuleInitedEvent(module);
        }

        private void    RaiseModuleUninitedEvent(ILoaderModule module)
        {
            if (ModuleUninitedEvent != null)
                ModuleUninitedEvent(module);
        }

        private void    RaiseModuleWillInitEvent(ILoaderModule module)
        {
            if (ModuleWillInitEvent != null)
                ModuleWillInitEvent(module);
        }

        private void    RaiseModuleWillUninitEvent(ILoaderModule module)
        {
            if (ModuleWillUninitEvent != null)
                ModuleWillUninitEvent(module);
        }

        private void    RaiseModuleModuleInitFailedEvent(ILoaderModule module, Exception ex)
        {
            if (ModuleInitFailedEvent != null)
                ModuleInitFailedEvent(module, ex);
        }

        private void    RaiseModuleUninitFailedEvent(ILoaderModule module, Exception ex)
        {
            if (ModuleUninitFailedEvent != null)
                ModuleUninitFailedEvent(module, ex);
        }

        private void    RaiseModuleContentLoadedEvent(ILoaderModule module)
        {
            if (ModuleContentLoadedEvent != null)
                ModuleContentLoadedEvent(module);
        }

        private void    RaiseModuleContentUnloadedEvent(ILoaderModule module)
        {
            if (ModuleContentUnloadedEvent != null)
                ModuleContentUnloadedEvent(module);
        }

        private void    RaiseModuleWillLoadContentEvent(ILoaderModule module)
        {
            if (ModuleWillLoadContentEvent != null)
                ModuleWillLoadContentEvent(module);
        }

        private void    RaiseModuleWillUnloadContentEvent(ILoaderModule module)
        {
            if (ModuleWillUnloadContentEvent != null)
                ModuleWillUnloadContentEvent(module);
        }

        private void    RaiseModuleContentLoadFailedEvent(ILoaderModule module, Exception ex)
        {
            if (ModuleContentLoadFailedEvent != null)
                ModuleContentLoadFailedEvent(module, ex);
        }

        private void    RaiseModuleContentUnloadFailedEvent(ILoaderModule module, Exception ex)
        {
            if (ModuleContentUnloadFailedEvent != null)
                ModuleContentUnloadFailedEvent(module, ex);
        }

        #endregion

        /// <summary>
        /// A subclass that overrides Update must still call base.Update() or PumpLoadOperations, or
        /// every operation stops after its first step.
        /// </summary>
        protected virtual void Update()
        {
            PumpLoadOperations();
        }

        // Don't really like this one, but saves copies.
        protected virtual object        ContentToLoad
        {
            // Hooks can read the last value passed to LoadContent(object) through this; the
            // parameterless LoadContent leaves it unchanged.
            get { return contentToLoad; }
        }

        // On by default.
        protected virtual bool          ShouldUnloadContentOnDeactivation
        {
            // When true, deactivation runs a full content unload and waits for it to end before
            // UninitOperation is called.
            get { return true; }
        }

        // Provide hooks for child classes, so that they can provide custom
        // initialisation/deallocation logic.

        protected virtual IEnumerator   InitOperation(LoaderModuleProgressCB progressCB)
        {
            // Each phase hook returns its steps as an IEnumerator and may report progress through
            // progressCB; returning null, as these defaults do, gives a phase with no steps that
            // RunLogic finishes without an exception.
            return null;
        }

        protected virtual IEnumerator   UninitOperation(LoaderModuleProgressCB progressCB)
        {
            return null;
        }

        /// <summary>
        /// Cleanup hooks run only after their matching phase failed; errors inside them are logged
        /// as warnings and do not replace the original failure.
        /// </summary>
        protected virtual IEnumerator   CleanupFailedInitOperation()
        {
            return null;
        }

        protected virtual IEnumerator   CleanupFailedUninitOperation()
        {
            return null;
        }

        protected virtual IEnumerator   LoadOperation(LoaderModuleProgressCB progressCB)
        {
            return null;
        }

        protected virtual IEnumerator   UnloadOperation(LoaderModuleProgressCB progressCB)
        {
            return null;
        }

        protected virtual IEnumerator   CleanupFailedLoadOperation()
        {
            return null;
        }

        protected virtual IEnumerator   CleanupFailedUnloadOperation()
        {
            return null;
        }

        // Some getters that return wrapped up information about the
        // above booleans.
        #region GetterFunctions

        public bool     ModuleIsActive
        {
            get { return isActive; }
        }

        public bool     IsInitialising
        {
            // Inside a done or failed handler this still reads true, because the field is cleared
            // only after MoveNext has returned false.
            get { return initOp != null; }
        }

        public bool     IsUninitialising
        {
            get { return uninitOp != null; }
        }

        public bool     IsInitialised
        {
            get { return initOpCompleted; }
        }

        public bool     IsUninitialised
        {
            get { return uninitOpCompleted; }
        }

        public float    InitialisationProgress
        {
            get { return initProgress; }
        }

        public float    UninitialisationProgress
        {
            get { return uninitProgress; }
        }

        public bool     IsLoadingContent
        {
            get { return loadOp != null; }
        }

        public bool     IsUnloadingContent
        {
            get { return unloadOp != null; }
        }

        public bool     ContentLoaded
        {
            get { return loadOpCompleted; }
        }

        public bool     ContentUnloaded
        {
            get { return unloadOpCompleted; }
        }

        public float    ContentLoadProgress
        {
            get { return loadProgress; }
        }

        public float    ContentUnloadProgress
        {
            get { return unloadProgress; }
        }

        #endregion

        // Activation/Deactivation logic. Public ones are reachable from IBasicModule.
        #region ActivationFunctions

        public void     ActivateModule()
        {
            SetState(true);
        }

        public void     DeactivateModule()
        {
            SetState(false);
        }

        #endregion

        // Content load/unload logic. Public ones are reachable from ILoaderModule.
        #region ContentLoadUnloadFunctions

        public void     LoadContent()
        {
            // Reuses whatever contentToLoad was stored last, which is null if LoadContent(object)
            // was never called.
            StartLoadingContent();
        }

        public void     LoadContent(object contentToLoad)
        {
            this.contentToLoad = contentToLoad;
            StartLoadingContent();
        }

        public void     UnloadContent()
        {
            StartUnloadingContent();
        }

        #endregion

        // Logic for activating/deactivating this module.
        private void    SetState(bool toState)
        {
            // A call with the current state does nothing, so activating an already active module
            // does not restart initialisation.
            if (isActive != toState)
            {
                // Starts off initialisation/uninitialisation.
                if (toState) {
                    // Starting one direction abandons any running opposite operation: its
                    // enumerator is dropped, so neither its events nor its cleanup hook run.
                    uninitOp = null;
                    initOp = InitEnumerator();
                    // This first step runs inside the call, so the reset flags and the Will event
                    // are in place before ActivateModule returns.
                    initOp.MoveNext();
                } else {
                    initOp = null;
                    uninitOp = UninitEnumerator();
                    uninitOp.MoveNext();
                }

                // isActive changes only after that first step, so handlers of the Will event still
                // read the old ModuleIsActive value.
                isActive = toState;
            }
        }

        // Logic for starting/ending load/unload of content.
        private void    StartLoadingContent()
        {
            // Starting again while a load runs replaces the old enumerator, which then never
            // raises its done or failed event.
            loadOp = LoadEnumerator();
            loadOp.MoveNext();
        }

        private void    StartUnloadingContent()
        {
            unloadOp = UnloadEnumerator();
            unloadOp.MoveNext();
        }

        // Pumps any running operations.
        protected void  PumpLoadOperations()
        {
            // Each running operation advances one step per call in the fixed order init, uninit,
            // load, unload; because uninit is pumped before unload, uninit sees an unload finish
            // one Update after the unload's last step.
            if (initOp != null && !initOp.MoveNext()) {
                initOp = null;
            }

            if (uninitOp != null && !uninitOp.MoveNext()) {
                uninitOp = null;
            }

            if (loadOp != null && !loadOp.MoveNext()) {
                loadOp = null;
            }

            if (unloadOp != null && !unloadOp.MoveNext()) {
                unloadOp = null;
            }
        }

        // This is the core enumerator that runs any given logic.
        // It uses ModuleOpPerformer to access logic, including
        // CleanupFailed, and reports its progress on every step.
        private IEnumerator RunLoadOpPerformer(LoaderModuleOpPerformer op,
                                               LoaderModuleProgressCB progressCB)
        {
            // Reports progress after every step for which the performer yields another step; the
            // caller then overwrites the last value with 1 or 0.
            if (op != null)
            {
                while (op.MoveNext())
                {
                    progressCB(op.Progress);
                    yield return false;
                }
            }
        }

        // All the *Operations() come here with their respective function enumerator
        // passed in as the logicRunner function. The core logic also fires the
        // relevant events with the results.

        #region LoadUnloadEnumerators

        // Loading Module
        private IEnumerator InitEnumerator()
        {
            initOpCompleted = false;
            initProgress    = 0.0f;

            LoaderModuleOpPerformer moduleOp =
                new LoaderModuleOpPerformer("init operation",
                                            InitOperation,
                                            CleanupFailedInitOperation);
            // Building these enumerators runs no performer step; the hook is first reached by the
            // op.MoveNext() below, after the Will event.
            IEnumerator op = RunLoadOpPerformer(moduleOp, (p) => { initProgress = p; } );

            // At this point, io/network stuff should be started.
            // Can also be used to stop particular functions from
            // updating/firing.
            RaiseModuleWillInitEvent(this);

            if (op != null)
            {
                // Each performer step costs one yield here, so one Update advances the hook by one
                // step.
                while (op.MoveNext())
                {
                    yield return false;
                }

                op = null;
            }

            // Success is decided only by moduleOp.Exception being null once stepping ends.
            if (moduleOp.Exception == null)
            {
                initOpCompleted  = true;
                initProgress     = 1.0f;

                RaiseModuleInitedEvent(this);
            } else {
                initOpCompleted  = false;
                initProgress     = 0.0f;

                RaiseModuleModuleInitFailedEvent(this, moduleOp.Exception);
            }
        }

        // Unloading Module
        private IEnumerator UninitEnumerator()
        {
            uninitOpCompleted   = false;
            uninitProgress      = 0.0f;

            // Notify any components inside this module that something is
            // about to go on, so they can run any relevant code before
            // we teardown the module.
            RaiseModuleWillUninitEvent(this);

            // If we want to unload any content, do so now.
            if (ShouldUnloadContentOnDeactivation)
            {
                // Assigned without an immediate MoveNext, so PumpLoadOperations gives this unload
                // its first step, Will event included, on a later Update; any unload already
                // running is replaced.
                unloadOp        = UnloadEnumerator();

                // Waits only for the field to clear, not for success, so a failed unload still
                // lets uninitialisation continue; an UnloadContent call during the wait makes this
                // loop wait for that newer unload.
                while (unloadOp != null)
                {
                    yield return false;
                }
            }

            LoaderModuleOpPerformer moduleOp =
                new LoaderModuleOpPerformer("uninit operation",
                                            UninitOperation,
                                            CleanupFailedUninitOperation);
            IEnumerator op = RunLoadOpPerformer(moduleOp, (p) => { uninitProgress = p; } );

            if (op != null)
            {
                while (op.MoveNext())
                {
                    yield return false;
                }

                op = null;
            }

            if (moduleOp.Exception == null)
            {
                uninitOpCompleted = true;
                uninitProgress    = 1.0f;

                RaiseModuleUninitedEvent(this);
            } else {
                uninitOpCompleted = false;
                uninitProgress    = 0.0f;

                RaiseModuleUninitFailedEvent(this, moduleOp.Exception);
            }
        }

        // Loading Content
        private IEnumerator LoadEnumerator()
        {
            loadOpCompleted     = false;
            loadProgress        = 0.0f;

            LoaderModuleOpPerformer moduleOp =
                new LoaderModuleOpPerformer("load operation",
                                            LoadOperation,
                                            CleanupFailedLoadOperation);
            IEnumerator op = RunLoadOpPerformer(moduleOp, (p) => { loadProgress = p; } );

            RaiseModuleWillLoadContentEvent(this);

            if (op != null)
            {
                while (op.MoveNext())
                {
                    yield return false;
                }

                op = null;
            }

            // loadOpCompleted was cleared at the start, so after a failure ContentLoaded reads
            // false even if an earlier load had succeeded.
            if (moduleOp.Exception == null)
            {
                loadOpCompleted     = true;
                loadProgress        = 1.0f;

                RaiseModuleContentLoadedEvent(this);
            } else {
                loadOpCompleted     = false;
                loadProgress        = 0.0f;

                RaiseModuleContentLoadFailedEvent(this, moduleOp.Exception);
            }

        }

        // Unloading Content
        private IEnumerator UnloadEnumerator()
        {
            // Content flags are independent: finishing an unload does not clear ContentLoaded, and
            // a load does not clear ContentUnloaded.
            unloadOpCompleted   = false;
            unloadProgress      = 0.0f;

            LoaderModuleOpPerformer moduleOp =
                new LoaderModuleOpPerformer("unload operation",
                                            UnloadOperation,
                                            CleanupFailedUnloadOperation);
            IEnumerator op = RunLoadOpPerformer(moduleOp, (p) => { unloadProgress = p; } );

            RaiseModuleWillUnloadContentEvent(this);

            if (op != null)
            {
                while (op.MoveNext())
                {
                    yield return false;
                }

                op = null;
            }

            if (moduleOp.Exception == null)
            {
                unloadOpCompleted   = true;
                unloadProgress      = 1.0f;

                RaiseModuleContentUnloadedEvent(this);
            } else {
                unloadOpCompleted   = false;
                unloadProgress      = 0.0f;

                RaiseModuleContentUnloadFailedEvent(this, moduleOp.Exception);
            }

        }

        #endregion
    }
}
