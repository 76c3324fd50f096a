namespace Zenvoro.Content
{
	/// <summary>
	/// Scene content that loads and unloads itself from its config (see SceneContentLoadable).
	/// </summary>
	public interface ISceneContentLoadable : ISceneContent
	{
		#region === Methods ===

		/// <summary>
		/// Unload takes no config, so it must rely on state kept by Load.
		/// </summary>
		void Load(IContentConfig config);
		void Unload();
		#endregion
	}
}
