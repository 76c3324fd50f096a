/*
 * Declares what a scene viewer manager offers: the current viewer, whether a switch is in
 * progress, switch and unload calls that return bool, and events for a finished or failed switch.
 */
namespace Zenvoro.Content
{
	#region === Delegates ===

	public delegate void SceneViewerDelegate(ISceneViewer viewer);
	public delegate void SceneViewer_ErrorDelegate(ISceneViewer viewer, ViewerErrorCode error, string msg);
	#endregion

	public interface ISceneViewerManager
	{
		#region === Events ===

		event SceneViewerDelegate ViewerSwitchedEvent;
		event SceneViewer_ErrorDelegate ViewerSwitchFailedEvent;

		#endregion

		#region === Get/Set Fields ===

		ISceneViewer CurrentViewer
		{
			get;
		}

		/// <summary>
		/// ChannelSequenceBehaviour polls this every frame before and after a switch or unload.
		/// </summary>
		bool IsSwitchingViewer
		{
			get;
		}
		#endregion

		#region === Methods ===

		bool SwitchAndLoadViewer(IViewConfig forConfig);
		bool UnloadCurrentViewer();
		bool ResetViewers();
		bool ResetViewers(IViewConfig newConfig);

		#endregion
	}
}
