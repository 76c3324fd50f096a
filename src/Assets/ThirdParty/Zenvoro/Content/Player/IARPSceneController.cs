/*
 * Controls the content of a scene player. Content and configs are added and removed, loading
 * starts by config or by name, and Unload runs with IsUnloading, IsUnloaded and UnloadProgress as
 * its status. Three delegate types pass the controller and an args object for content load,
 * content unload and whole-scene unload. Each of these has started, failed, progress and finished
 * events.
 */
namespace Zenvoro.Content
{
	#region === Delegates ===

	public delegate void ARPSceneControllerContentLoadDelegate(IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args);
	public delegate void ARPSceneControllerContentUnloadDelegate(IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args);
	public delegate void ARPSceneControllerUnloadDelegate(IARPSceneController controller, ARPSceneControllerUnloadEventArgs args);
	#endregion

	public interface IARPSceneController
	{
		#region === Events ===

		event ARPSceneControllerContentLoadDelegate SceneContentLoadStartedEvent;

		event ARPSceneControllerContentLoadDelegate SceneContentLoadFailedEvent;
		event ARPSceneControllerContentLoadDelegate SceneContentLoadProgressEvent;

		event ARPSceneControllerContentLoadDelegate SceneContentLoadFinishedEvent;

		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadStartedEvent;

		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFailedEvent;
		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadProgressEvent;

		event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFinishedEvent;

		event ARPSceneControllerUnloadDelegate UnloadStartedEvent;

		event ARPSceneControllerUnloadDelegate UnloadFailedEvent;
		event ARPSceneControllerUnloadDelegate UnloadProgressEvent;

		event ARPSceneControllerUnloadDelegate UnloadFinishedEvent;
		#endregion

		#region === Get/Set Fields === 

		IARPScenePlayer Player
		{
			get;
		}

		ISceneContent[] GetAllContent();

		bool AddContent(ISceneContent content);

		bool RemoveContent(ISceneContent content);

		bool AddConfig(IContentConfig config);

		/// <summary>
		/// The nullable startLoading lets a caller pass true, false or null. Null gives no explicit
		/// choice, as the shorter overload above does by taking no argument at all.
		/// </summary>
		bool AddConfig(IContentConfig config, bool? startLoading);

		bool RemoveConfig(IContentConfig config);

		bool StartLoadingContent(IContentConfig forConfig);
		/// <summary>
		/// This overload picks the content by a name string instead of by an IContentConfig.
		/// </summary>
		bool StartLoadingContent(string withName);

		void Unload();

		bool IsUnloading
		{
			get;
		}

		bool IsUnloaded
		{
			get;
		}

		float UnloadProgress
		{
			get;
		}

		#endregion
	}
}
