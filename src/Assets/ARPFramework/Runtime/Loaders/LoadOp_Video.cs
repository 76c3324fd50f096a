/*
 * Load runs as a coroutine: when a key-frame texture is wanted, it first polls a WWW download once
 * per frame, then builds the video object inactive, configures the player the patch provides, and
 * activates the object only after every field is set. FindMaterials decides where the video draws,
 * either on the parent model's matching materials or on a new quad under the video object. The
 * result is a SceneContent_GameObject carrying a VideoInteraction that passes play, pause and stop
 * requests to the player and re-raises its events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using eldalio.Operations;
using UnityEngine;
using Zenvoro.Content.Video;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads a video content: a VideoTexturePlayerBehaviour (its player type picked per platform by the patch)
	/// playing onto the parent model's materials named by the config, or onto a quad of its own.
	/// </summary>
	public class LoadOp_Video : ContentLoadOp
	{
		private ISceneContent_GameObject parent;

		public LoadOp_Video(IContentConfig_Video config, ISceneContent_GameObject parent) : base(config)
		{
			this.parent = parent;
		}

		protected override IEnumerator Load()
		{
			IContentConfig_Video config = (IContentConfig_Video)this.Config;

			Texture keyFrameTex = null;
			// Both the flag and a URL are needed; otherwise keyFrameTex stays null and the player
			// is told not to apply one.
			if (config.ApplyKeyFrameTex && !string.IsNullOrEmpty(config.KeyFrameTexUrl))
			{
				WWW www = new WWW(config.KeyFrameTexUrl);
				while (!www.isDone)
				{
					yield return null;
				}
				// A failed download throws out of the coroutine before any video object is
				// created.
				if (!string.IsNullOrEmpty(www.error))
				{
					throw new Exception("Failed to load key frame texture '" + config.KeyFrameTexUrl + "': " + www.error);
				}
				keyFrameTex = www.texture;
			}

			GameObject go = new GameObject(config.Name);
			// The object stays inactive while components are added, so nothing is enabled before
			// the path, loop setting and maps are set.
			go.SetActive(false);
			VideoTexturePlayerBehaviourPatch patch = go.AddComponent<VideoTexturePlayerBehaviourPatch>();
			// Devices use the Vuforia player for 3D video and UnityFullScreen otherwise, while
			// desktop platforms get the Debug player.
			string devicePlayer = config.ThreeDVideo ? "Vuforia" : "UnityFullScreen";
			patch.PlayerType_Android = devicePlayer;
			patch.PlayerType_iOS = devicePlayer;
			patch.PlayerType_OSX = "Debug";
			patch.PlayerType_Windows = "Debug";

			VideoTexturePlayerBehaviour player = go.GetComponent<VideoTexturePlayerBehaviour>();
			// An explicit URL wins; otherwise the config's full file path is played.
			player.InitialVideoPath = config.IsExplicitlyUrl ? config.Url : config.FullFilePath;
			player.Loop = config.Loop;
			player.ApplyKeyFrameTex = keyFrameTex != null;
			player.KeyFrameTex = keyFrameTex;
			player.PauseResumeOnEnable = true;
			player.InitialMaps = this.FindMaterials(config, go).Select(m => new MaterialTextureMap(m)).ToArray();
			go.SetActive(true);

			SceneContent_GameObject content = new SceneContent_GameObject(go, true);
			// Video that is not 3D counts as full screen for the interaction.
			content.AddSceneContentInteraction(new VideoInteraction(player, !config.ThreeDVideo));
			this.LoadedContent = content;
			this.curProgress = 1f;
		}

		/// <summary>
		/// Searches for the MaterialNames entries plus the names of the MaterialConfigs, so
		/// MaterialNames ["Screen"] and a config named "Frame" look for both.
		/// </summary>
		private Material[] FindMaterials(IContentConfig_Video config, GameObject videoObject)
		{
			IMaterialConfig[] matConfigs = config.MaterialConfigs ?? new IMaterialConfig[0];
			List<string> names = new List<string>(config.MaterialNames ?? new string[0]);
			names.AddRange(matConfigs.Select(m => m.Name));

			Material[] mats = new Material[0];
			if (this.parent != null && this.parent.GameObject != null)
			{
				// Includes renderers on inactive children and uses their shared materials, and a
				// material used by several renderers is kept once.
				mats = this.parent.GameObject.GetComponentsInChildren<Renderer>(true)
					.SelectMany(r => r.sharedMaterials)
					.Where(m => m != null && names.Contains(m.name))
					.Distinct()
					.ToArray();
			}
			// With no parent or no match, the video gets its own quad with an unlit material named
			// after the first wanted name, or else the config name, so a MaterialConfig for that
			// first name still applies below.
			if (mats.Length == 0)
			{
				GameObject quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
				quad.transform.parent = videoObject.transform;
				Material mat = new Material(Shader.Find("Unlit/Texture"));
				mat.name = names.Count > 0 ? names[0] : config.Name;
				quad.GetComponent<Renderer>().material = mat;
				mats = new Material[] { mat };
			}
			// Each material gets every MaterialConfig of the same name, in config order.
			foreach (Material mat in mats)
			{
				foreach (IMaterialConfig matConfig in matConfigs.Where(m => m.Name == mat.name))
				{
					matConfig.Apply(mat);
				}
			}
			return mats;
		}

		private class VideoInteraction : ISceneContentInteraction, ISceneContentInteraction_Video
		{
			private VideoTexturePlayerBehaviour player;
			private bool fullScreen;

			public event Action VidStartedEvent;
			public event Action VidStoppedEvent;
			public event Action VidFinishedEvent;

			public VideoInteraction(VideoTexturePlayerBehaviour player, bool fullScreen)
			{
				this.player = player;
				this.fullScreen = fullScreen;
				// The lambdas read the events at the moment the player fires, so handlers added
				// after construction still receive them.
				player.VideoStartedEvent += () => Raise(this.VidStartedEvent);
				player.VideoStoppedEvent += () => Raise(this.VidStoppedEvent);
				player.VideoFinishedEvent += () => Raise(this.VidFinishedEvent);
			}

			public bool IsFullScreenVideo
			{
				get { return this.fullScreen; }
			}

			public void PlayVideo(bool canResume = true)
			{
				this.player.PlayRequest(canResume);
			}

			public void PauseVideo()
			{
				this.player.PauseRequest();
			}

			public void StopVideo()
			{
				this.player.StopRequest();
			}

			public ISimpleOp GetUnloadOp()
			{
				return null;
			}

			private static void Raise(Action evt)
			{
				if (evt != null)
				{
					evt();
				}
			}
		}
	}
}
