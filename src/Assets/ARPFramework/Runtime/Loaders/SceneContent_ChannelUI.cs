namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A channel's page loaded into the UI, unloaded with the content.
	/// </summary>
	public class SceneContent_ChannelUI : SceneContent, ISceneContentLoadable
	{
		public void Load(IContentConfig config)
		{
			ARPCoherentControllerManager.SharedInstance.LoadChannelUI(config.Url);
		}

		public void Unload()
		{
			ARPCoherentControllerManager.SharedInstance.UnloadChannelUI();
		}

		public override IContentUnloadOp GetUnloadOp()
		{
			return SceneContentLoadable<SceneContent_ChannelUI>.UnloadOp(this);
		}
	}
}
