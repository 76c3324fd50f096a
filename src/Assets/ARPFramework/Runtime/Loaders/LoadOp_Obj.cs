/*
 * Steps through ObjLoader while reporting its progress, then parents each loaded object under one
 * root named after the config and applies the config's position and rotation to that root. The
 * root is wrapped as the content, and a same-named .anim file beside the obj adds an animation
 * interaction.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using belmevel.Internal;
using eldalio.Misc.Obj;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads an obj model (with its mtl and textures) under one game object; an anim manifest next to it adds its animations.
	/// </summary>
	public class LoadOp_Obj : ContentLoadOp
	{
		public LoadOp_Obj(IContentConfig_Obj config) : base(config)
		{
		}

		protected override IEnumerator Load()
		{
			IContentConfig_Obj config = (IContentConfig_Obj)this.Config;
			string path = config.FullFilePath;

			ObjLoader loader = ObjLoader.LoaderForFilepath(path, new Material(Shader.Find("Diffuse")));
			if (config.LinesPerFrame != null)
			{
				loader.LinesPerFrame = config.LinesPerFrame.Value;
			}
			// MaxFrames can only raise LinesPerFrame, to the ceiling of lines / MaxFrames.
			// Example: 10000 lines with MaxFrames 40 gives (10000 + 39) / 40 = 250 lines per
			// frame, unless the value is already higher.
			if (config.MaxFrames != null && config.MaxFrames.Value > 0 && File.Exists(path))
			{
				int lines = File.ReadAllLines(path).Length;
				loader.LinesPerFrame = Math.Max(loader.LinesPerFrame, (lines + config.MaxFrames.Value - 1) / config.MaxFrames.Value);
			}
			if (config.LHS != null)
			{
				loader.LHS = config.LHS.Value;
			}
			IMaterialHelper helper = new MaterialHelper();
			IlluminationModel? forced = (IlluminationModel?)config.ForceIllum;
			IlluminationModel? fallback = (IlluminationModel?)config.FallbackIllum;
			// Each mtl material is built by MaterialHelper with the forced and fallback
			// illumination models, either of which may be null.
			loader.GenerateMtlFactoryCB = mtl => helper.GenerateMaterial(mtl, forced, fallback);

			while (loader.MoveNext())
			{
				this.curProgress = loader.Progress;
				yield return null;
			}
			if (loader.Exception != null)
			{
				// Loader errors surface only after it has stopped stepping, and before any root is
				// built.
				throw loader.Exception;
			}

			GameObject root = new GameObject(config.Name);
			foreach (iLoadedObjContainer obj in loader.LoadedObjs)
			{
				obj.GameObject.transform.parent = root.transform;
			}
			ITransformConfig transformConfig = config.TransformConfig;
			if (transformConfig != null && transformConfig.Position != null)
			{
				root.transform.localPosition = transformConfig.Position.Value;
			}
			if (transformConfig != null && transformConfig.Rotation != null)
			{
				root.transform.localRotation = transformConfig.Rotation.Value;
			}

			SceneContent_GameObject content = new SceneContent_GameObject(root, true);
			string animPath = Path.ChangeExtension(path, ".anim");
			if (File.Exists(animPath))
			{
				content.AddSceneContentInteraction(SceneAnimInteraction.ForModel(root, File.ReadAllText(animPath)));
			}
			this.LoadedContent = content;
			this.curProgress = 1f;
		}
	}
}
