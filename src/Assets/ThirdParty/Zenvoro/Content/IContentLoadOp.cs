using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Content load op.
	/// </summary>
	public interface IContentLoadOp : ISimpleOp
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the type of the loader.
		/// </summary>
		/// <value>The type of the loader.</value>
		ContentType LoaderType
		{
			get;
		}

		/// <summary>
		/// Gets the config.
		/// </summary>
		/// <value>The config.</value>
		IContentConfig Config
		{
			get;
		}

		/// <summary>
		/// Typed as ISceneContent. ISceneContentLoadOp hides it with a property typed as
		/// SceneContent.
		/// </summary>
		ISceneContent LoadedContent
		{
			get;
		}
		#endregion
	}
}
