namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A scene's own page: loaded into the UI with the scene, unloaded with it.
	/// </summary>
	public class SceneContent_SceneUI : SceneContent, ISceneContentLoadable
	{
		public void Load(IContentConfig config)
		{
			ARPCoherentControllerManager.SharedInstance.LoadARPUI(config.Url, config.Name, true);
		}

		public void Unload()
		{
			ARPCoherentControllerManager.SharedInstance.UnloadARPUI();
		}

		public override IContentUnloadOp GetUnloadOp()
		{
			return SceneContentLoadable<SceneContent_SceneUI>.UnloadOp(this);
		}
	}
}
