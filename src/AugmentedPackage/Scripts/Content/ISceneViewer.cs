using UnityEngine;

using eldalio.Utils;
using eldalio.Modules;

namespace Zenvoro.Content
{
	#region === Delegates ===

	/// <summary>
	/// Passes the viewer so one handler can serve several viewers.
	/// </summary>
	public delegate void SceneViewer_TrackingSceneStateDelegate(ISceneViewer viewer, bool isTrackingScene);
	#endregion

	public interface ISceneViewer : IBasicModule, ILoaderModule
	{
		#region === Events ===

		/// <summary>
		/// Occurs when the viewer tracking scene state changed.
		/// </summary>
		event SceneViewer_TrackingSceneStateDelegate TrackingSceneStateChangedEvent;

		#endregion

		#region === Get/Set Fields ===

		IViewConfig Config
		{
			get;
		}

		/// <summary>
		/// Determines whether this instance can handle the specified config.
		/// </summary>
		/// <returns><c>true</c> if this instance can handle the specified config; otherwise, <c>false</c>.</returns>
		/// <param name="config">Config.</param>
		bool CanHandleConfig(IViewConfig config);

		/// <summary>
		/// VisibilityChangedEvent reports changes to this state.
		/// </summary>
		bool IsTrackingScene
		{
			get;
		}
		#endregion

		#region === Methods ===

		/// <summary>
		/// Takes a Unity LayerMask, so several layers can be set in one call.
		/// </summary>
		void SetRenderLayers(LayerMask layers);

		#endregion
	}
}
