/*
 * Wraps a material-texture mapping and remembers the texture scale and offset it had when wrapped.
 * Reads and writes of the material, texture, scale and offset pass straight through to the wrapped
 * map. The player later recomputes scale and offset from the remembered values, so flipping never
 * compounds.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
    public class VideoTextureMaterialMap : IMaterialTextureMap
    {
        private IMaterialTextureMap map;

        /// <summary>
        /// These are the values FlipMaterialMap starts from every frame. They are public fields, so
        /// changing them changes the baseline that flips are applied to.
        /// </summary>
        public Vector2 InitialScale;
        public Vector2 InitialOffset;

        /// <summary>
        /// The cast selects the IMaterialTextureMap overload, since a bare null would be ambiguous
        /// with the Material constructors.
        /// </summary>
        public VideoTextureMaterialMap() : this((IMaterialTextureMap)null) { }

        public VideoTextureMaterialMap(Material mat) : this(new MaterialTextureMap(mat)) { }
        public VideoTextureMaterialMap(Material mat, Texture tex) : this(new MaterialTextureMap(mat, tex)) { }
        public VideoTextureMaterialMap(Material mat, string texPropertyName) : this(new MaterialTextureMap(mat, texPropertyName)) { }
        public VideoTextureMaterialMap(Material mat, Texture tex, string texPropertyName) : this(new MaterialTextureMap(mat, tex, texPropertyName)) { }

        /// <summary>
        /// With a null map, the initial scale and offset fall back to zero vectors instead of
        /// reading from the map.
        /// </summary>
        public VideoTextureMaterialMap(IMaterialTextureMap map)
            : this(map, initialScale: map != null ? map.TexScale : default(Vector2), initialOffset: map != null ? map.TexOffset : default(Vector2))
        { }

        public VideoTextureMaterialMap(IMaterialTextureMap map, Vector2 initialScale, Vector2 initialOffset)
        {
            this.map = map;

            InitialScale = initialScale;
            InitialOffset = initialOffset;
        }

        public IMaterialTextureMap Map
        {
            get { return this.map; }
        }

        public Material Mat
        {
            get { return map.Mat; }
            set { map.Mat = value; }
        }

        public Texture Tex
        {
            get { return map.Tex; }
            set { map.Tex = value; }
        }

        public Vector2 TexOffset
        {
            get { return map.TexOffset; }
            set { map.TexOffset = value; }
        }

        public Vector2 TexScale
        {
            get { return map.TexScale; }
            set { map.TexScale = value; }
        }
    }
}
