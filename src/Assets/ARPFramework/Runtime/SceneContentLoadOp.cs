/*
 * Loads one content config and then, recursively, its child configs, which finish as children of
 * the loaded content. The constructor picks the loader for the config's type right away, so an
 * unsupported type throws before any step runs. The Load iterator, stepped through the base
 * operation's MoveNext, first runs the type loader, then builds, steps and attaches a child
 * operation for each child config in order. An exception thrown inside Load is caught by the base
 * class and becomes this operation's Exception, so LoadedContent stays null on failure.
 */
using System;
using System.Collections;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads a content config with the loader of its type, names the loaded content after the config
	/// and loads the child configs into its children. A type without a loader throws on creation.
	/// </summary>
	public class SceneContentLoadOp : SimpleOperation<IContentLoadOp>, IContentLoadOp
	{
		private IContentLoadOp typeLoadOp;

		public SceneContentLoadOp(IContentConfig config) : this(config, null)
		{
		}

		private SceneContentLoadOp(IContentConfig config, ISceneContent parent)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			this.Config = config;
			this.typeLoadOp = CreateTypeLoadOp(config, parent);
			// The iterator is lazy: none of Load runs until the first MoveNext.
			this.curOp = this.Load();
		}

		public ContentType LoaderType
		{
			get { return this.Config.Type; }
		}

		public IContentConfig Config { get; private set; }

		public ISceneContent LoadedContent { get; private set; }

		private static IContentLoadOp CreateTypeLoadOp(IContentConfig config, ISceneContent parent)
		{
			switch (config.Type)
			{
				case ContentType.Audio: return new LoadOp_Audio((IContentConfig_Audio)config);
				// Only video receives the parent; it is cast to a game-object content and may be
				// null.
				case ContentType.Video: return new LoadOp_Video((IContentConfig_Video)config, parent as ISceneContent_GameObject);
				case ContentType.Obj: return new LoadOp_Obj((IContentConfig_Obj)config);
				case ContentType.AssetBundle: return new LoadOp_AssetBundle(config);
				case ContentType.Panorama: return new LoadOp_Pano((IContentConfig_Pano)config);
				case ContentType.WebPage: return SceneContentLoadable<SceneContent_WebPage>.LoadOp(config);
				case ContentType.SceneUI: return SceneContentLoadable<SceneContent_SceneUI>.LoadOp(config);
				case ContentType.ChannelUI: return SceneContentLoadable<SceneContent_ChannelUI>.LoadOp(config);
			}
			throw new NotSupportedException("No loader for content type " + config.Type);
		}

		private IEnumerator Load()
		{
			// Progress mirrors the type loader only and does not move while children load; it
			// jumps to 1 at the end.
			while (this.typeLoadOp.MoveNext())
			{
				this.curProgress = this.typeLoadOp.Progress;
				yield return this.typeLoadOp.Current;
			}
			if (!string.IsNullOrEmpty(this.typeLoadOp.Error))
			{
				// The loader's own exception is rethrown when it has one, so its type and stack
				// are kept.
				throw this.typeLoadOp.Exception ?? new Exception(this.typeLoadOp.Error);
			}

			ISceneContent content = this.typeLoadOp.LoadedContent;
			// Only SceneContent instances get the config's name and level; other ISceneContent
			// implementations are left as they are.
			SceneContent sceneContent = content as SceneContent;
			if (sceneContent != null)
			{
				sceneContent.SetName(this.Config.Name);
				sceneContent.SetContentLevel(this.Config.ContentLevel);
			}

			IContentConfig[] childConfigs = this.Config.ChildConfigs ?? new IContentConfig[0];
			foreach (IContentConfig childConfig in childConfigs)
			{
				SceneContentLoadOp childOp = null;
				try
				{
					// Child construction throws for an unsupported type or a null config; the
					// child is skipped with a warning and the siblings still load.
					childOp = new SceneContentLoadOp(childConfig, content);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("SceneContentLoadOp: skipped child '" + childConfig + "' of '" + this.Config.Name + "': " + ex.Message);
					continue;
				}
				// The child's steps pass through this iterator, so children load one after
				// another, never in parallel.
				while (childOp.MoveNext())
				{
					yield return childOp.Current;
				}
				// A null LoadedContent means the child failed, since it is set only at the very
				// end of Load.
				if (childOp.LoadedContent == null)
				{
					Debug.LogWarning("SceneContentLoadOp: failed to load child '" + childConfig.Name + "' of '" + this.Config.Name + "': " + childOp.Error);
					continue;
				}
				content.AddChild(childOp.LoadedContent);
			}

			// This is set only after every child has been handled, so callers can treat null as
			// failure.
			this.LoadedContent = content;
			this.curProgress = 1f;
		}
	}
}
