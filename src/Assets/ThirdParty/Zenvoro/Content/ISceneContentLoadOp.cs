namespace Zenvoro.Content
{
	/// <summary>
	/// Scene content load op.
	/// </summary>
	public interface ISceneContentLoadOp : IContentLoadOp
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// The new modifier hides IContentLoadOp.LoadedContent. Code that holds the base interface
		/// still gets the ISceneContent-typed property.
		/// </summary>
		new SceneContent LoadedContent
		{
			get;
		}
		#endregion
	}
}
