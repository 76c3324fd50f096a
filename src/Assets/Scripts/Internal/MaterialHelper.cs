/*
 * Builds Unity materials from OBJ/MTL material descriptions. Shader choice starts from an
 * illumination model: the material's own model, or a forced or fallback model. That model maps to
 * a shader name, with an "_alpha" suffix when the material is transparent, and the shader is
 * loaded from Resources under "Shaders/". A Material is then created and the description's
 * textures, colours and floats are copied into whichever properties the shader declares.
 * LoadShader and both GenerateMaterial overloads route through PerformLoadShader, while
 * ApplyInfoToMaterial is static and works on any material.
 */
using UnityEngine;
using eldalio.Misc.Obj;

namespace belmevel.Internal
{
	public class MaterialHelper : IMaterialHelper
	{
		public MaterialHelper()
		{
		}
		
		/// <summary>
		/// Shader names are appended to this base, giving Resources paths such as
		/// "Shaders/mtl_1_diffuse_alpha".
		/// </summary>
		private static readonly string ResourcesPathBase = "Shaders/";
		
		public Shader LoadShader( IObjMtl forMtl )
		{
			return PerformLoadShader( forMtl );
		}
		
		public Material GenerateMaterial( IObjMtl forMtl )
		{
			return PerformGenerateMaterial( forMtl );
		}
		
		public Material GenerateMaterial( IObjMtl forMtl, IlluminationModel? forcedModel, IlluminationModel? fallbackModel )
		{
			return PerformGenerateMaterial( forMtl, forcedModel, fallbackModel );
		}
		
		/// <summary>
		/// Each value is written only if the shader declares a property with the matching MTL
		/// keyword name, so a shader can expose any subset of them.
		/// </summary>
		public static void ApplyInfoToMaterial( IObjMtl info, Material mat )
		{
			if ( mat.HasProperty("map_Ka") )
			{
				mat.SetTexture( "map_Ka", info.AmbientTex );
			}
			if ( mat.HasProperty("map_Kd") )
			{
				mat.SetTexture( "map_Kd", info.DiffuseTex );
			}
			if ( mat.HasProperty("map_Ks") )
			{
				mat.SetTexture( "map_Ks", info.SpecTex );
			}
			if ( mat.HasProperty("map_Ns") )
			{
				mat.SetTexture( "map_Ns", info.ShininessTex );
			}
			if ( mat.HasProperty("map_d") )
			{
				mat.SetTexture( "map_d", info.TransparencyTex );
			}
			if ( mat.HasProperty("disp") )
			{
				mat.SetTexture( "disp", info.DisplacementTex );
			}
			if ( mat.HasProperty("decal") )
			{
				mat.SetTexture( "decal", info.DecalTex );
			}
			if ( mat.HasProperty("bump") )
			{
				mat.SetTexture( "bump", info.BumpTex );
			}
			
			if ( mat.HasProperty("Ka") )
			{
				mat.SetColor( "Ka", info.AmbientColor );
			}
			if ( mat.HasProperty("Kd") )
			{
				mat.SetColor( "Kd", info.DiffuseColor );
			}
			if ( mat.HasProperty("Ks") )
			{
				mat.SetColor( "Ks", info.SpecColor );
			}
			if ( mat.HasProperty("Tf") )
			{
				mat.SetColor( "Tf", info.TransmissionFilter );
			}
			if ( mat.HasProperty("Tr") )
			{
				mat.SetFloat( "Tr", info.Transparency );
			}
			if ( mat.HasProperty("d") )
			{
				mat.SetFloat( "d", info.Dissolve );
			}
			if ( mat.HasProperty("Ns") )
			{
				mat.SetFloat( "Ns", info.Shininess );
			}
			if ( mat.HasProperty("Ni") )
			{
				mat.SetFloat( "Ni", info.OpticalDensity );
			}
			
			// When the shader has no Tr or d property, transparency goes into the alpha of Kd, or
			// else Ka, overwriting the colour set above. For example, Transparency 0.5 with Kd
			// (1,0,0) sets Kd to (1,0,0,0.5). If the shader has neither Kd nor Ka, the
			// transparency is dropped.
			if ( info.HasTransparency &&
				!mat.HasProperty("Tr") && !mat.HasProperty("d") )
			{
				string propName;
				Color setCol;
				
				if ( mat.HasProperty("Kd") )
				{
					propName = "Kd";
					setCol = info.DiffuseColor;
				}
				else if ( mat.HasProperty("Ka") )
				{
					propName = "Ka";
					setCol = info.AmbientColor;
				}
				else
				{
					propName = null;
					setCol = new Color();
				}
				
				if ( propName != null )
				{
					setCol.a = info.Transparency;
					mat.SetColor( propName, setCol );
				}
			}
		}
		
		private Material PerformGenerateMaterial( IObjMtl forMtl, IlluminationModel? forcedModel = null, IlluminationModel? fallbackModel = null )
		{
			Shader sh = PerformLoadShader( forMtl, forcedModel, fallbackModel );
			// No material is created when no shader name resolves or Resources.Load finds nothing.
			if ( sh == null )
			{
				return null;
			}
			
			Material mat = new Material( sh );
			ApplyInfoToMaterial( forMtl, mat );
			
			return mat;
		}
		
		private Shader PerformLoadShader( IObjMtl forMtl, IlluminationModel? forcedModel = null, IlluminationModel? fallbackModel = null )
		{
			// With no material and no model supplied, there is nothing to pick a shader from.
			if ( forMtl == null && !forcedModel.HasValue && !fallbackModel.HasValue )
			{
				return null;
			}
			
			IlluminationModel? model = null;
			bool isTransparent;
			
			if ( forMtl != null )
			{
				// Only a transparency below 1 selects the alpha variant. For example, 0.5 gives
				// "_alpha", while 1 or no transparency gives the opaque shader.
				isTransparent = forMtl.HasTransparency ? forMtl.Transparency < 1f : false;
			}
			else
			{
				isTransparent = false;
			}
			
			if ( forMtl != null && !forcedModel.HasValue )
			{
				// A specular material with no shininess texture and zero or missing shininess is
				// treated as plain diffuse.
				if ( forMtl.Illum == IlluminationModel.HighlightOn )
				{
					bool hasShine = ( forMtl.ShininessTex != null ) ||
						( forMtl.HasShininess && forMtl.Shininess != 0.0f );
					
					if ( !hasShine )
					{
						model = IlluminationModel.ColorOn_AmbientOn;
					}
				}
				
				if ( !model.HasValue )
				{
					model = forMtl.Illum;
				}
			}
			else if ( forcedModel.HasValue )
			{
				model = forcedModel.Value;
			}
			else
			{
				// With no material and no forced model, the fallback becomes the primary choice
				// and is cleared so it is not tried a second time.
				model = fallbackModel;
				fallbackModel = null;
			}
			
			// The guard at the top guarantees that one of the three sources supplied a model, so
			// model has a value here.
			string shName = GetShaderNameForIllumModel( model.Value, isTransparent );
			// The fallback is used only when the primary model has no shader mapping.
			if ( string.IsNullOrEmpty(shName) && fallbackModel.HasValue )
			{
				shName = GetShaderNameForIllumModel( fallbackModel.Value, isTransparent );
			}
			if ( string.IsNullOrEmpty(shName) )
			{
				return null;
			}
			
			string resPath = string.Format( "{0}{1}", ResourcesPathBase, shName );
			return Resources.Load<Shader>( resPath );
		}
		
		private string GetShaderNameForIllumModel( IlluminationModel model, bool isTransparent )
		{
			string result = string.Empty;
			
			// Only these four models map to shaders. Any other model returns an empty string,
			// which callers treat as no shader. The depth-mask shader has no alpha variant.
			switch ( model )
			{
				case IlluminationModel.ColorOn_AmbientOff:
				{
					result = "mtl_0_unlit" + ( isTransparent ? "_alpha" : string.Empty );
				}
				break;
				
				case IlluminationModel.ColorOn_AmbientOn:
				{
					result = "mtl_1_diffuse" + ( isTransparent ? "_alpha" : string.Empty );
				}
				break;
				
				case IlluminationModel.HighlightOn:
				{
					result = "mtl_2_spec" + ( isTransparent ? "_alpha" : string.Empty );
				}
				break;
				
				case IlluminationModel.Custom_DepthMask:
				{
					result = "mtl_c_depthmask";
				}
				break;
			}
			
			return result;
		}
	}
}
