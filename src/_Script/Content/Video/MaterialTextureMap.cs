/*
 * Gives a material's texture slot a small read/write surface. Tex, TexOffset and TexScale all
 * forward to Mat under the property named in TexPropertyName, which defaults to "_MainTex".
 * Without a material, reads return null, a zero offset and a unit scale, and writes do nothing.
 */
using System;
using UnityEngine;
namespace Zenvoro.Content.Video {

    [Serializable]
    public class MaterialTextureMap : IMaterialTextureMap
    {
        public Material Mat;
        public string TexPropertyName = "_MainTex";

        public MaterialTextureMap() : this((Material)null) { }

        public MaterialTextureMap(Material mat)
        {
            this.Mat = mat;
        }

        /// <summary>
        /// The field initializer has already set TexPropertyName, so tex is assigned to "_MainTex".
        /// </summary>
        public MaterialTextureMap(Material mat, Texture tex)
        {
            this.Mat = mat;
            Tex = tex;
        }

        public MaterialTextureMap(Material mat, string texPropertyName)
        {
            this.Mat = mat;
            this.TexPropertyName = texPropertyName;
        }

        /// <summary>
        /// Chaining sets the property name first, so tex goes into that named slot.
        /// </summary>
        public MaterialTextureMap(Material mat, Texture tex, string texPropertyName) : this(mat, texPropertyName)
        {
            Tex = tex;
        }

        /// <summary>
        /// Reads the texture through other's own Tex but writes it under this instance's default
        /// property name. A null other leaves Mat null.
        /// </summary>
        public MaterialTextureMap(IMaterialTextureMap other)
        {
            if (other != null)
            {
                Mat = other.Mat;
                Tex = other.Tex;
            }
        }

        Material IMaterialTextureMap.Mat
        {
            get { return Mat; }
            set
            {
                Mat = value;
            }
        }

        public Texture Tex
        {
            get
            {
                return (Mat != null) ? Mat.GetTexture(TexPropertyName) : null;
            }

            set
            {
                if (Mat != null)
                {
                    Mat.SetTexture(TexPropertyName, value);
                }
            }
        }

        public Vector2 TexOffset
        {
            get
            {
                return (Mat != null) ? Mat.GetTextureOffset(TexPropertyName) : Vector2.zero;
            }

            set
            {
                if (Mat != null)
                {
                    Mat.SetTextureOffset(TexPropertyName, value);
                }
            }
        }

        public Vector2 TexScale
        {
            get
            {
                return (Mat != null) ? Mat.GetTextureScale(TexPropertyName) : Vector2.one;
            }

            set
            {
                if (Mat != null)
                {
                    Mat.SetTextureScale(TexPropertyName, value);
                }
            }
        }
    }
}
