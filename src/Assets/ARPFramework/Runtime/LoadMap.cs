namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A config the scene player may load, its load instructions and its running load op.
	/// </summary>
	public class LoadMap
	{
		private IContentConfigLoadInstructions instructions;

		public LoadMap(IContentConfig config, IContentConfigLoadInstructions instructions)
		{
			this.Config = config;
			this.instructions = instructions;
		}

		public IContentConfig Config { get; private set; }

		public IContentConfigLoadInstructions FoundInstructions
		{
			get { return this.instructions ?? (this.Config == null ? null : this.Config.Instructions); }
		}

		public IContentLoadOp LoadOp { get; set; }
	}

	/// <summary>
	/// A content the scene player is unloading and its running unload op.
	/// </summary>
	public class UnloadMap
	{
		public ISceneContent Content { get; set; }

		public IContentUnloadOp UnloadOp { get; set; }
	}
}
