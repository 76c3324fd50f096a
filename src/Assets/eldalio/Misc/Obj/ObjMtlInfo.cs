/*
 * Wraps an ObjMtlContainer record of parsed material values and presents it as typed colors,
 * floats, textures and an illumination model, giving defaults for values the record leaves null.
 * Texture setters keep the Texture in this struct's own fields and write its name back into the
 * record, so the name getters follow the last texture assigned. The Has flags report which values
 * the record really holds. GenerateMaterial passes the whole struct to OBJResources to build a
 * Unity material.
 */
using UnityEngine;

namespace eldalio.Misc.Obj
{
    public struct ObjMtlInfo : IObjMtlData, IObjMtl
    {
        public ObjMtlContainer Data;

        public ObjMtlInfo(ObjMtlContainer data)
        {
            this.Data = data;
        }

        public string Name { get { return Data.mtlName; } set { Data.mtlName = value; } }

        #region Textures

        /// <summary>
        /// Only the texture properties below link these fields to the record's names, so assigning
        /// a field directly leaves its name unchanged.
        /// </summary>
        public Texture Map_Ambient, Map_Diffuse, Map_Spec, Map_Shininess, Map_Transparency, Map_Displacement, Map_Decal, Map_Bump;

        /// <summary>
        /// Example: assigning a texture named "rock" sets map_Ka to "rock", and assigning null sets
        /// map_Ka to an empty string rather than null.
        /// </summary>
        public Texture AmbientTex { get { return Map_Ambient; } set { Map_Ambient = value; Data.map_Ka = Map_Ambient != null ? Map_Ambient.name : string.Empty; } }
        public Texture DiffuseTex { get { return Map_Diffuse; } set { Map_Diffuse = value; Data.map_Kd = Map_Diffuse != null ? Map_Diffuse.name : string.Empty; } }
        public Texture SpecTex { get { return Map_Spec; } set { Map_Spec = value; Data.map_Ks = Map_Spec != null ? Map_Spec.name : string.Empty; } }
        public Texture ShininessTex { get { return Map_Shininess; } set { Map_Shininess = value; Data.map_Ns = Map_Shininess != null ? Map_Shininess.name : string.Empty; } }
        public Texture TransparencyTex { get { return Map_Transparency; } set { Map_Transparency = value; Data.map_d = Map_Transparency != null ? Map_Transparency.name : string.Empty; } }
        public Texture DisplacementTex { get { return Map_Displacement; } set { Map_Displacement = value; Data.disp = Map_Displacement != null ? Map_Displacement.name : string.Empty; } }
        public Texture DecalTex { get { return Map_Decal; } set { Map_Decal = value; Data.decal = Map_Decal != null ? Map_Decal.name : string.Empty; } }
        public Texture BumpTex { get { return Map_Bump; } set { Map_Bump = value; Data.bump = Map_Bump != null ? Map_Bump.name : string.Empty; } }
        #endregion

        #region Texture names

        /// <summary>
        /// These return the record's names as stored, whether they came from the parsed mtl data or
        /// from the texture setters.
        /// </summary>
        public string AmbientTexName { get { return Data.map_Ka; } }
        public string DiffuseTexName { get { return Data.map_Kd; } }
        public string SpecTexName { get { return Data.map_Ks; } }
        public string ShininessTexName { get { return Data.map_Ns; } }
        public string TransparencyTexName { get { return Data.map_d; } }
        public string DisplacementTexName { get { return Data.disp; } }
        public string DecalTexName { get { return Data.decal; } }
        public string BumpTexName { get { return Data.bump; } }
        #endregion

        #region Colors
        /// <summary>
        /// A color missing from the record reads as white, so use HasAmbientColor and the other Has
        /// flags to tell a real white from a missing value.
        /// </summary>
        public Color AmbientColor { get { return GetNullableColor(Data.Ka, ObjMtlColor.White); } set { Data.Ka = (ObjMtlColor)value; } }
        public Color DiffuseColor { get { return GetNullableColor(Data.Kd, ObjMtlColor.White); } set { Data.Kd = (ObjMtlColor)value; } }
        public Color SpecColor { get { return GetNullableColor(Data.Ks, ObjMtlColor.White); } set { Data.Ks = (ObjMtlColor)value; } }
        public Color TransmissionFilter { get { return GetNullableColor(Data.Tf, ObjMtlColor.White); } set { Data.Tf = (ObjMtlColor)value; } }

        /// <summary>
        /// A missing d reads as 1, which is fully opaque in mtl terms. Dissolve reads and writes
        /// this same stored value.
        /// </summary>
        public float Transparency { get { return Data.d ?? 1f; } set { Data.d = value; } }
        public float Dissolve { get { return Transparency; } set { Transparency = value; } }
        public float Shininess { get { return Data.Ns ?? 0f; } set { Data.Ns = value; } }
        public float OpticalDensity { get { return Data.Ni ?? 1f; } set { Data.Ni = value; } }

        /// <summary>
        /// Any stored int casts to IlluminationModel, even one with no named member, and a missing
        /// illum reads as 0.
        /// </summary>
        public IlluminationModel Illum { get { return (IlluminationModel)IllumRaw; } set { Data.illum = (int)value; } }
        public int IllumRaw { get { return Data.illum ?? 0; } set { Data.illum = value; } }
        #endregion

        public Material GenerateMaterial()
        {
            return OBJResources.GenerateMaterial(this);
        }

        #region Bools
        /// <summary>
        /// These flags test for null only, so they stay true even when the stored value equals the
        /// getter's default.
        /// </summary>
        public bool HasAmbientColor { get { return Data.Ka != null; } }
        public bool HasDiffuseColor { get { return Data.Kd != null; } }
        public bool HasSpecColor { get { return Data.Ks != null; } }
        public bool HasTransmissionFilter { get { return Data.Tf != null; } }
        public bool HasTransparency { get { return Data.d != null; } }
        public bool HasDissolve { get { return HasTransparency; } }
        public bool HasShininess { get { return Data.Ns != null; } }
        public bool HasOpticalDensity { get { return Data.Ni != null; } }
        public bool HasIllum { get { return Data.illum != null; } }
        #endregion

        /// <summary>
        /// Falls back to defaultCol when fromCol is null, then converts the result with ToColor.
        /// </summary>
        private Color GetNullableColor(ObjMtlColor? fromCol, ObjMtlColor defaultCol)
        {
            return GetNullableVal(fromCol, defaultCol).ToColor();
        }

        private T GetNullableVal<T>(T? val, T defaultVal) where T : struct
        {
            return val ?? defaultVal;
        }
    }
}
