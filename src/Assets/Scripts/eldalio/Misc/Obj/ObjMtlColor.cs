/*
 * RGB color without alpha for OBJ material values, convertible to and from Unity's Color.
 */
using UnityEngine;

namespace eldalio.Misc.Obj
{
	public struct ObjMtlColor
	{
		/// <summary>
		/// The components are plain floats, and nothing here clamps them to 0..1.
		/// </summary>
		public float r,g,b;

		public ObjMtlColor(float ir,float ig,float ib)
		{ this.r = ir; this.g = ig; this.b = ib; }
		public ObjMtlColor(ObjMtlColor other)
		{ this.r = other.r; this.g = other.g; this.b = other.b; }  
		/// <summary>
		/// The source Color's alpha is dropped, here as well as in Set(Color) and the explicit
		/// conversion.
		/// </summary>
		public ObjMtlColor(Color other)
		{ this.r = other.r; this.g = other.g; this.b = other.b; }

		public void Set(float ir, float ig, float ib)
		{ this.r = ir; this.g = ig; this.b = ib; }
		public void Set(ObjMtlColor other)
		{ this.r = other.r; this.g = other.g; this.b = other.b; }
		public void Set(Color other)
		{ this.r = other.r; this.g = other.g; this.b = other.b; }

		/// <summary>
		/// Unity's three-argument Color constructor sets alpha to 1, so a round trip through
		/// ObjMtlColor makes any color fully opaque.
		/// </summary>
		public Color ToColor()
		{ return new Color(r, g, b); }

		/// <summary>
		/// Each named color is a new value on every read, so changing one copy never affects later
		/// reads.
		/// </summary>
		public static ObjMtlColor Black { get { return new ObjMtlColor(0.0f, 0.0f, 0.0f); } }
		public static ObjMtlColor White { get { return new ObjMtlColor(1.0f, 1.0f, 1.0f); } }
		public static ObjMtlColor Red 	{ get { return new ObjMtlColor(1.0f, 0.0f, 0.0f); } }
		public static ObjMtlColor Green { get { return new ObjMtlColor(0.0f, 1.0f, 0.0f); } }
		public static ObjMtlColor Blue 	{ get { return new ObjMtlColor(0.0f, 0.0f, 1.0f); } }
		public static ObjMtlColor Magenta { get { return new ObjMtlColor(1.0f, 0.0f, 1.0f); } }
		public static ObjMtlColor Cyan { get { return new ObjMtlColor(0.0f, 1.0f, 1.0f); } }
		public static ObjMtlColor Yellow { get { return new ObjMtlColor(1.0f, 1.0f, 0.0f); } }

		public static explicit operator ObjMtlColor(Color c) {
			return new ObjMtlColor(c.r, c.g, c.b);
		}
	}
}
