namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Load op of an audio content: the content's game object plays the sound through its SceneAudioBehaviour.
	/// </summary>
	public interface ILoadOp_Audio : ISceneContentLoadOp
	{
		SceneAudioBehaviour AudioBhvr
		{
			get;
		}
	}
}
