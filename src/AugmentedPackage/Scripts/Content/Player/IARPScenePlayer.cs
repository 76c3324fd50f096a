/*
 * A named scene player, shown by Show and hidden by Hide, with IsShown as its state.
 * VisibilityChangedEvent passes the player and a bool. Content interactions come through
 * SceneContentInteractionEvent.
 */
namespace Zenvoro.Content
{
	/// <summary>
	/// Scene player visibility changed delegate.
	/// </summary>
	public delegate void ARPScenePlayerVisibilityChangedDelegate(IARPScenePlayer player, bool isVisible);

	public interface IARPScenePlayer
	{
		#region === Events ===

		event ARPScenePlayerVisibilityChangedDelegate VisibilityChangedEvent;

		event SceneContentInteractionDelegate SceneContentInteractionEvent;
		#endregion

		#region === Get/Set Fields ===

		string SceneName
		{
			get;
		}

		#endregion

		#region === Methods ===
		void Show();
		void Hide();

		bool IsShown
		{
			get;
		}
		#endregion
	}
}
