/*
 * Declares modules that can be switched on and off, and loader modules that add init, uninit,
 * content load and content unload phases. Each phase has will, done and failed events, an
 * in-progress flag, a finished flag and a float progress. Load work is a coroutine delegate that
 * receives a float progress callback, and cleanup is a coroutine with no arguments.
 */
using System;
using System.Collections;

namespace eldalio.Modules {
	/// <summary>
	/// Returns an IEnumerator, so the load runs step by step and reports through the progress
	/// callback it receives.
	/// </summary>
	public delegate IEnumerator LoaderModuleLoadOpDelegate(LoaderModuleProgressCB progressCB);
	public delegate IEnumerator LoaderModuleCleanupDelegate();
	public delegate void LoaderModuleProgressCB(float progress);

	public interface IBasicModule {
		bool ModuleIsActive { get; }

		void ActivateModule ();
		void DeactivateModule ();
	}

	public delegate void ILoaderModuleDelegate(ILoaderModule module);
	/// <summary>
	/// Failure events carry the exception along with the module.
	/// </summary>
	public delegate void ILoaderModuleErrorDelegate(ILoaderModule module, Exception ex);

	public interface ILoaderModule : IBasicModule {
		event ILoaderModuleDelegate ModuleWillInitEvent;
		event ILoaderModuleDelegate ModuleInitedEvent;
		event ILoaderModuleErrorDelegate ModuleInitFailedEvent;
		
		event ILoaderModuleDelegate ModuleWillUninitEvent;
		event ILoaderModuleDelegate ModuleUninitedEvent;
		event ILoaderModuleErrorDelegate ModuleUninitFailedEvent;

		event ILoaderModuleDelegate ModuleWillLoadContentEvent;
		event ILoaderModuleDelegate ModuleContentLoadedEvent;
		event ILoaderModuleErrorDelegate ModuleContentLoadFailedEvent;

		event ILoaderModuleDelegate ModuleWillUnloadContentEvent;
		event ILoaderModuleDelegate ModuleContentUnloadedEvent;
		event ILoaderModuleErrorDelegate ModuleContentUnloadFailedEvent;

		bool IsInitialising { get; }
		bool IsUninitialising { get; }
		bool IsInitialised { get; }
		bool IsUninitialised { get; }

		float InitialisationProgress { get; }
		float UninitialisationProgress { get; }

		bool IsLoadingContent { get; }
		bool IsUnloadingContent { get; }
		bool ContentLoaded { get; }
		bool ContentUnloaded { get; }

		float ContentLoadProgress { get; }
		float ContentUnloadProgress { get; }

		void LoadContent ();
		/// <summary>
		/// This overload takes the content to load as an untyped object.
		/// </summary>
		void LoadContent (object contentToLoad);

		void UnloadContent ();
	}
}
