/*
 * Builds an audio content in a single step: a new game object whose SceneAudioBehaviour gets the
 * config's settings, wrapped as the content and added as its interaction. The clip is fetched
 * later by the behaviour's own Start, so the op completes before any audio has loaded.
 */
using System.Collections;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	public class LoadOp_Audio : SimpleOperation<ILoadOp_Audio>, ILoadOp_Audio
	{
		private IContentConfig_Audio config;
		private SceneContent_GameObject content;

		public LoadOp_Audio(IContentConfig_Audio config)
		{
			this.config = config;
			this.curOp = this.Load();
		}

		public ContentType LoaderType
		{
			get { return ContentType.Audio; }
		}

		public IContentConfig Config
		{
			get { return this.config; }
		}

		public SceneContent LoadedContent
		{
			get { return this.content; }
		}

		ISceneContent IContentLoadOp.LoadedContent
		{
			get { return this.content; }
		}

		public SceneAudioBehaviour AudioBhvr { get; private set; }

		private IEnumerator Load()
		{
			GameObject go = new GameObject(this.config.Name);
			// RequireComponent makes this also add the AudioSource the behaviour uses. The fields
			// are set here, before its Start reads them.
			SceneAudioBehaviour bhvr = go.AddComponent<SceneAudioBehaviour>();
			bhvr.url = this.config.Url;
			bhvr.threeD = this.config.ThreeDSound;
			bhvr.minDistance = this.config.MinDistance;
			bhvr.maxDistance = this.config.MaxDistance;
			bhvr.autoPlay = this.config.AutoPlay;
			bhvr.loop = this.config.Loop;
			bhvr.volume = this.config.Volume;

			this.content = new SceneContent_GameObject(go, true);
			this.content.AddSceneContentInteraction(bhvr);
			this.AudioBhvr = bhvr;
			this.curProgress = 1f;
			yield break;
		}
	}
}
