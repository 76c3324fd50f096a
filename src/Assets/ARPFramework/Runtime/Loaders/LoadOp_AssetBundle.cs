/*
 * Downloads the bundle at the config's url with WWW, loads its main asset through the asset bundle
 * bridge, and instantiates that asset as the content's model. An anim manifest found beside the
 * local file adds its animations. Failures are thrown as exceptions from inside the load steps.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads an asset bundle and instantiates its main game object; an anim manifest next to the bundle file adds its animations.
	/// </summary>
	public class LoadOp_AssetBundle : ContentLoadOp
	{
		public LoadOp_AssetBundle(IContentConfig config) : base(config)
		{
		}

		protected override IEnumerator Load()
		{
			WWW www = new WWW(this.Config.Url);
			while (!www.isDone)
			{
				// The download covers progress 0 to 0.5; the main-asset load leaves it there until
				// the end sets it to 1.
				this.curProgress = www.progress * 0.5f;
				yield return null;
			}
			if (!string.IsNullOrEmpty(www.error))
			{
				throw new Exception("Failed to load asset bundle '" + this.Config.Url + "': " + www.error);
			}
			AssetBundle bundle = www.assetBundle;
			if (bundle == null)
			{
				throw new Exception("Not an asset bundle: " + this.Config.Url);
			}

			IAssetBundleBridge bridge = AssetBundleBridgeManager.SharedInstance.BridgeForBundle(bundle);
			GameObject prefab = null;
			string loadError = null;
			IEnumerator loadOp = bridge.LoadMainAssetAsyncOperation((loaded, error) =>
			{
				prefab = loaded as GameObject;
				loadError = error;
			});
			while (loadOp.MoveNext())
			{
				yield return null;
			}
			if (prefab == null)
			{
				// The bridge is unloaded with true on this failure path, and with false after a
				// successful instantiate.
				bridge.Unload(true);
				throw new Exception("The asset bundle '" + this.Config.Url + "' holds no game object as its main asset" + (loadError == null ? string.Empty : ": " + loadError));
			}

			GameObject model = (GameObject)UnityEngine.Object.Instantiate(prefab);
			bridge.Unload(false);

			SceneContent_GameObject content = new SceneContent_GameObject(model, true);
			// Example: FullFilePath "content/crate.unity3d" gives "content/crate.anim"; with no
			// local path, no animations are looked for.
			string animPath = string.IsNullOrEmpty(this.Config.FullFilePath) ? null : Path.ChangeExtension(this.Config.FullFilePath, ".anim");
			if (animPath != null && File.Exists(animPath))
			{
				content.AddSceneContentInteraction(SceneAnimInteraction.ForModel(model, File.ReadAllText(animPath)));
			}
			this.LoadedContent = content;
			this.curProgress = 1f;
		}
	}
}
