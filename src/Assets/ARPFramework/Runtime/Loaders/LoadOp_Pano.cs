/*
 * Downloads the panorama image with WWW while reporting its progress, then builds a
 * ScenePanoBehaviour cylinder from it using the config's angles and ratio. The result is wrapped
 * as the content, with that behaviour as its interaction.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads a panorama: its image on a cylinder around the camera (ScenePanoBehaviour).
	/// </summary>
	public class LoadOp_Pano : ContentLoadOp
	{
		public LoadOp_Pano(IContentConfig_Pano config) : base(config)
		{
		}

		protected override IEnumerator Load()
		{
			IContentConfig_Pano config = (IContentConfig_Pano)this.Config;
			WWW www = new WWW(config.PrimaryTexUrl);
			while (!www.isDone)
			{
				this.curProgress = www.progress;
				yield return null;
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				throw new Exception("Failed to load panorama image '" + config.PrimaryTexUrl + "': " + www.error);
			}

			GameObject go = new GameObject(config.Name);
			ScenePanoBehaviour pano = go.AddComponent<ScenePanoBehaviour>();
			pano.Build(www.texture, config.HorizontalDegrees, config.VerticalRatio, config.ImageNorthBearing);
			// Set after Build and read by the behaviour's Start, which runs later, so the setting
			// still takes effect.
			pano.autoShow = config.AutoPlay;

			SceneContent_GameObject content = new SceneContent_GameObject(go, true);
			content.AddSceneContentInteraction(pano);
			this.LoadedContent = content;
			this.curProgress = 1f;
		}
	}
}
