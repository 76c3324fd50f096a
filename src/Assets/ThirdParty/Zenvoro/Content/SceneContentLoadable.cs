/*
 * Wraps a self-loading content type T in the content op interfaces. On its first step, the load op
 * creates a new T, calls its Load with the config, stores it and reports progress 1. The unload op
 * calls Unload on its first step, not when it is created.
 */
using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Load and unload ops for a content type that loads itself: the op creates the content and hands it the config.
	/// </summary>
	public static class SceneContentLoadable<T> where T : class, ISceneContentLoadable, new()
	{
		public static IContentLoadOp LoadOp(IContentConfig config)
		{
			return new LoadableLoadOp(config);
		}

		public static IContentUnloadOp UnloadOp(ISceneContent content)
		{
			// Content that is not an ISceneContentLoadable becomes null, so its unload op finishes
			// without doing anything.
			return new SceneContentUnloadOp(UnloadRoutine(content as ISceneContentLoadable));
		}

		private static IEnumerator UnloadRoutine(ISceneContentLoadable content)
		{
			if (content != null)
			{
				content.Unload();
			}
			yield break;
		}

		private class LoadableLoadOp : SimpleOperation<IContentLoadOp>, IContentLoadOp
		{
			private T loaded;

			public LoadableLoadOp(IContentConfig config)
			{
				this.Config = config;
				this.curOp = this.Load();
			}

			public ContentType LoaderType
			{
				// Unknown when no config was given.
				get { return this.Config == null ? ContentType.Unknown : this.Config.Type; }
			}

			public IContentConfig Config { get; private set; }

			public ISceneContent LoadedContent
			{
				get { return this.loaded; }
			}

			private IEnumerator Load()
			{
				T content = new T();
				content.Load(this.Config);
				this.loaded = content;
				this.curProgress = 1f;
				yield break;
			}
		}
	}
}
