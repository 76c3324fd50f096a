using UnityEngine;

namespace eldalio.Misc.Obj
{
	/// <summary>
	/// Raw MTL fields. Textures are kept as names, and the nullable fields are null when the
	/// keyword was not given.
	/// </summary>
	public struct ObjMtlContainer
	{
		#region Members
		
		public string mtlName;
		
		#region Textures
		// https://en.wikipedia.org/wiki/Texture_mapping
		public string map_Ka;		// Ambient
		public string map_Kd;		// Diffuse
		public string map_Ks;		// Specular
		public string map_Ns;		// Shininess
		public string map_d;		// Transparency
		public string disp;			// Displacement
		public string decal;		// Decal
		public string bump;			// Bump
		#endregion
		
		#region Colors
		/// <summary>
		/// Nullable, so a colour that was not given can be told apart from black.
		/// </summary>
		public ObjMtlColor? Ka;		// ambient color; e.g. 1.0f	1.0f	1.0f
		public ObjMtlColor? Kd;		// diffuse color; e.g. 1.0f	1.0f	1.0f
		public ObjMtlColor? Ks;		// specular color; e.g. 1.0f	1.0f	1.0f
		public ObjMtlColor? Tf;		// transmission filter (transparency filter, Tr and d); color shift; e.g. 1.0f	1.0f	1.0f
		
		public float? Ns;			// Specular highlights; e.g. 0.0	(Between 0 and 1000)
		public float? Ni;			// optical density (like iridescence, also known as index of refraction); e.g. 1.0	(Between 0.001 and 10., the value 1.0 means that light does not bend as it passes through the object.)
		public float? d;			// Transparency (dissolve); e.g. 1.0	(Between 0 and 1; 0 indicating 100% transparency, 1 indicating 100% opacity.)
		
		public int? illum;			// e.g. 1 (Look at IlluminationModel)
		#endregion
		
		#endregion
		
		#region Static Members
		
		/// <summary>
		/// Default material: white colours, no highlights, refraction index 1, fully opaque, illum
		/// 1.
		/// </summary>
		public static ObjMtlContainer Standard
		{
			get
			{
				return new ObjMtlContainer()
				{
					mtlName 	= string.Empty,
					map_Ka 		= string.Empty,
					map_Kd 		= string.Empty,
					map_Ks 		= string.Empty,
					map_Ns 		= string.Empty,
					map_d 		= string.Empty,
					disp 		= string.Empty,
					decal 		= string.Empty,
					bump 		= string.Empty,
					Ka 			= new ObjMtlColor (1.0f,1.0f,1.0f),
					Kd 			= new ObjMtlColor (1.0f,1.0f,1.0f),
					Ks 			= new ObjMtlColor (1.0f,1.0f,1.0f),
					Tf 			= new ObjMtlColor (1.0f,1.0f,1.0f),
					Ns 			= 0.0f,
					Ni 			= 1.0f,
					d 			= 1.0f,
					illum 		= 1
				};
			}
		}
		
		/// <summary>
		/// Same empty names as Standard, but every colour and scalar is null, meaning not set.
		/// </summary>
		public static ObjMtlContainer Empty
		{
			get
			{
				return new ObjMtlContainer()
				{
					mtlName 	= string.Empty,
					map_Ka 		= string.Empty,
					map_Kd 		= string.Empty,
					map_Ks 		= string.Empty,
					map_Ns 		= string.Empty,
					map_d 		= string.Empty,
					disp 		= string.Empty,
					decal 		= string.Empty,
					bump 		= string.Empty,
					Ka 			= null,
					Kd 			= null,
					Ks 			= null,
					Tf 			= null,
					Ns 			= null,
					Ni 			= null,
					d 			= null,
					illum 		= null
				};
			}
		}
		
		#endregion
	}
}
