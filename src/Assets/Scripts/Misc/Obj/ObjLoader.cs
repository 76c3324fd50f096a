using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using eldalio.Operations;
using eldalio.Misc.Obj;

namespace eldalio.Misc.Obj {
	public delegate void ObjParserCB<T>(T obj);
	public delegate Material GenerateMaterialDelegate(IObjMtl forMtl);

	/// <summary>
	/// new re-declares the IObjData members with setters. Read through IObjData they are get-only.
	/// </summary>
	public interface IObj : IObjData {
		new Mesh Mesh { get; set; }

		new string ObjName { get; set; }
		new string[] GroupNames { get; set; }

		new string[] MtlNames { get; set; }
		new string[] MtlLibFilenames { get; set; }
	}

	public interface IObjData {
		Mesh Mesh { get; }
		
		string ObjName { get; }
		string[] GroupNames { get; }

		string[] MtlNames { get; }
		string[] MtlLibFilenames { get; }
	}

	/// <summary>
	/// Texture slots exist only here. IObjMtlData holds just their names.
	/// </summary>
	public interface IObjMtl : IObjMtlData {
		new Color AmbientColor { get; set; }
		new Color DiffuseColor { get; set; }
		new Color SpecColor { get; set; }
		new Color TransmissionFilter { get; set; }

		new float Transparency { get; set; }
		new float Shininess { get; set; }
		new float OpticalDensity { get; set; }
		new float Dissolve { get; set; }

		new IlluminationModel Illum { get; set; }
		new int IllumRaw { get; set; }

		Texture AmbientTex { get; set; }
		Texture DiffuseTex { get; set; }
		Texture SpecTex { get; set; }
		Texture ShininessTex { get; set; }
		Texture TransparencyTex { get; set; }
		Texture DisplacementTex { get; set; }
		Texture DecalTex { get; set; }
		Texture BumpTex { get; set; }

		Material GenerateMaterial();
	}

	public interface IObjMtlData {
		string Name { get; }

		string AmbientTexName { get; }
		string DiffuseTexName { get; }
		string SpecTexName { get; }
		string ShininessTexName { get; }
		string TransparencyTexName { get; }
		string DisplacementTexName { get; }
		string DecalTexName { get; }
		string BumpTexName { get; }

		/// <summary>
		/// Each value has a Has flag, because a Color or float cannot be null to mark it as absent.
		/// </summary>
		Color AmbientColor { get; }
		bool HasAmbientColor { get; }

		Color DiffuseColor { get; }
		bool HasDiffuseColor { get; }

		Color SpecColor { get; }
		bool HasSpecColor { get; }

		Color TransmissionFilter { get; }
		bool HasTransmissionFilter { get; }

		float Transparency { get; }
		bool HasTransparency { get; }

		float Shininess { get; }
		bool HasShininess { get; }

		float OpticalDensity { get; }
		bool HasOpticalDensity { get; }

		float Dissolve { get; }
		bool HasDissolve { get; }

		IlluminationModel Illum { get; }
		bool HasIllum { get; }

		/// <summary>
		/// Raw int beside Illum. An int cast to IlluminationModel can hold numbers that have no
		/// named member.
		/// </summary>
		int IllumRaw { get; }
	}

	public interface iLoadedObjContainer {
		GameObject GameObject { get; }
		IObj ObjInfo { get; }
		IObjMtl[] MtlInfos { get; }
	}

	/**
     * Illumination modes:
     * 0. Color on & Ambient off
     * 1. Color on & Ambient on
     * 2. Highlight on
     * 3. Reflection on and Ray trace on
     * 4. Transparency: Glass on, Reflection: Ray trace on
     * 5. Reflection: Fresnel on and Ray trace on
     * 6. Transparency: Refraction on, Reflection: Fresnel off and Ray trace on
     * 7. Transparency: Refraction on, Reflection: Fresnel on and Ray trace on
     * 8. Reflection on and Ray trace off
     * 9. Transparency: Glass on, Reflection: Ray trace off
     * 10. Casts shadows onto invisible surfaces
     * 200. Custom Mode, Depth Mask
     */
	public enum IlluminationModel {
		/// <summary>
		/// Order sets the values: these take 0 to 10 in turn, matching the list above. Inserting a
		/// member shifts every later number.
		/// </summary>
		ColorOn_AmbientOff,
		ColorOn_AmbientOn,
		HighlightOn,
		ReflectionOn_RayTraceOn,
		TransparencyGlassOn_ReflectionRayTraceOn,
		ReflectionFresnelOn_ReflectionRayTraceOn,
		TransparencyRefractionOn_ReflectionFresnelOff_ReflectionRayTraceOn,
		TransparencyRefractionOn_ReflectionFresnelOn_ReflectionRayTraceOn,
		ReflectionOn_RayTraceOff,
		TransparencyGlassOn_ReflectionRayTraceOff,
		CastsShadowsOntoInvisibleSurfaces,
		
		/// <summary>
		/// Fixed at 200, so 11 to 199 have no named member.
		/// </summary>
		Custom_DepthMask = 200
	}

	/// <summary>
	/// Both an IEnumerator and an ISimpleOp of itself, so finish handlers receive the loader.
	/// </summary>
	public interface IObjLoader : IEnumerator, ISimpleOp<IObjLoader> {
		iLoadedObjContainer[] LoadedObjs { get; }
	}
}
