/*
 * Turns an IObjMtl description into a Unity Material. LoadShader builds a shader name from the
 * material's illumination model and which textures it has, then loads that shader from Resources.
 * GenerateMaterial creates a material with it and copies the material's textures, colors and
 * factors into matching shader properties through ApplyInfoToMaterial. A model with no shader
 * name, or a shader missing from Resources, yields null instead of a material.
 */
using UnityEngine;

namespace eldalio.Misc.Obj
{
	public class OBJResources
	{
		public OBJResources()
		{
		}

		#region Default Shaders

		private static readonly string ResourcesPathBase = string.Empty;

		/// <summary>
		/// Texture presence is written as 1 or 0 flags in the name. For example, model
		/// ColorOn_AmbientOn with a diffuse texture and no ambient one gives
		/// "mtl_1_map_Kd1_map_Ka0", loaded from ResourcesPathBase followed by "Shaders/" and that
		/// name. Any unlisted value falls to the ColorOn_AmbientOff branch.
		/// </summary>
		public static Shader LoadShader(IObjMtl forMtl)
		{
			string shaderName = null;
			switch (forMtl.Illum)
			{
				case IlluminationModel.ColorOn_AmbientOn:
					shaderName = string.Format ("mtl_1_map_Kd{0}_map_Ka{1}"
					                            , (forMtl.DiffuseTex != null ? "1" : "0")
					                            , (forMtl.AmbientTex != null ? "1" : "0")
					                            );
					break;
				case IlluminationModel.HighlightOn:
					shaderName = string.Format ("mtl_2_map_Kd{0}_map_Ka{1}_map_Ks{2}"
					                            , (forMtl.DiffuseTex != null ? "1" : "0")
					                            , (forMtl.AmbientTex != null ? "1" : "0")
					                            , (forMtl.SpecTex != null ? "1" : "0")
					                            );
					break;
				// These models leave the name null, so LoadShader returns null for them.
				case IlluminationModel.ReflectionOn_RayTraceOn:
					break;
				case IlluminationModel.TransparencyGlassOn_ReflectionRayTraceOn:
					break;
				case IlluminationModel.ReflectionFresnelOn_ReflectionRayTraceOn:
					break;
				case IlluminationModel.TransparencyRefractionOn_ReflectionFresnelOff_ReflectionRayTraceOn:
					break;
				case IlluminationModel.TransparencyRefractionOn_ReflectionFresnelOn_ReflectionRayTraceOn:
					break;
				case IlluminationModel.ReflectionOn_RayTraceOff:
					break;
				case IlluminationModel.TransparencyGlassOn_ReflectionRayTraceOff:
					break;
				case IlluminationModel.CastsShadowsOntoInvisibleSurfaces:
					break;
        case IlluminationModel.Custom_DepthMask:
          shaderName = string.Format("mtl_c_depthmask");
          break;
				default:
				case IlluminationModel.ColorOn_AmbientOff:
					shaderName = string.Format ("mtl_0_map_Kd{0}"
					                            , (forMtl.DiffuseTex != null ? "1" : "0")
					                            );
					break;
			}

			// Resources.Load also returns null when no shader exists at the path, so callers must
			// handle null either way.
			if (string.IsNullOrEmpty(shaderName)) return null;

			string path = string.Format("{0}Shaders/{1}", ResourcesPathBase, shaderName);
			return Resources.Load<Shader>(path);
		}

		#endregion

    public static Material GenerateMaterial(IObjMtl forMtl)
    {
      Shader shader = LoadShader(forMtl);
			// No shader means no material; callers get null rather than a material with some other
			// shader.
			if (shader == null) return null;
      Material mat = new Material(shader);
      ApplyInfoToMaterial(forMtl, mat);
      return mat;
    }

    /// <summary>
    /// Each value is written only if the shader declares a property of that exact name, so one
    /// method serves every shader variant the name scheme can select.
    /// </summary>
    public static void ApplyInfoToMaterial(IObjMtl info, Material mat)
    {
			// map_Ka, map_Kd, map_Ks, map_Ns, map_d, disp, decal, bump
			if (mat.HasProperty ("map_Ka")) mat.SetTexture ("map_Ka", info.AmbientTex);
			if (mat.HasProperty ("map_Kd")) mat.SetTexture ("map_Kd", info.DiffuseTex);
			if (mat.HasProperty ("map_Ks")) mat.SetTexture ("map_Ks", info.SpecTex);
			if (mat.HasProperty ("map_Ns")) mat.SetTexture ("map_Ns", info.ShininessTex);
			if (mat.HasProperty ("map_d")) mat.SetTexture ("map_d", info.TransparencyTex);
			if (mat.HasProperty ("disp")) mat.SetTexture ("disp", info.DisplacementTex);
			if (mat.HasProperty ("decal")) mat.SetTexture ("decal", info.DecalTex);
			if (mat.HasProperty ("bump")) mat.SetTexture ("bump", info.BumpTex);
			
			// Ka, Kd, Ks, Tf, Tr, d, Ns, Ni
			if (mat.HasProperty ("Ka")) mat.SetColor ("Ka", info.AmbientColor);
			if (mat.HasProperty ("Kd")) mat.SetColor ("Kd", info.DiffuseColor);
			if (mat.HasProperty ("Ks")) mat.SetColor ("Ks", info.SpecColor);
			if (mat.HasProperty ("Tf")) mat.SetColor ("Tf", info.TransmissionFilter);
			if (mat.HasProperty ("Tr")) mat.SetFloat ("Tr", info.Transparency);
			if (mat.HasProperty ("d")) mat.SetFloat ("d", info.Dissolve);
			if (mat.HasProperty ("Ns")) mat.SetFloat ("Ns", info.Shininess);
			if (mat.HasProperty ("Ni")) mat.SetFloat ("Ni", info.OpticalDensity);
    }
	}
}
