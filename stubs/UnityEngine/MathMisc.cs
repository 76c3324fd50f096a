// Stand-in for the Unity engine's value types: Mathf, Rect, RectOffset, Bounds, Ray, Plane, RaycastHit,
// Resolution, LayerMask and Random.
using System;
using System.Globalization;

namespace UnityEngine {

	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float f) { return Math.Abs(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Cos(float f) { return (float)Math.Cos(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static int Min(int a, int b) { return a < b ? a : b; }
		public static float Max(float a, float b) { return a > b ? a : b; }
		public static int Max(int a, int b) { return a > b ? a : b; }
		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
		public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
		public static float MoveTowards(float current, float target, float maxDelta) {
			if (Math.Abs(target - current) <= maxDelta) return target;
			return current + Math.Sign(target - current) * maxDelta;
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMax { get { return this.x + this.width; } }
		public float yMax { get { return this.y + this.height; } }
		public Vector2 center {
			get { return new Vector2(this.x + this.width / 2f, this.y + this.height / 2f); }
			set { this.x = value.x - this.width / 2f; this.y = value.y - this.height / 2f; }
		}
		public Vector2 size {
			get { return new Vector2(this.width, this.height); }
			set { this.width = value.x; this.height = value.y; }
		}

		public override bool Equals(object other) { return other is Rect r && this.x.Equals(r.x) && this.y.Equals(r.y) && this.width.Equals(r.width) && this.height.Equals(r.height); }
		public override int GetHashCode() { return this.x.GetHashCode() ^ (this.width.GetHashCode() << 2) ^ (this.y.GetHashCode() >> 2) ^ (this.height.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", this.x, this.y, this.width, this.height); }
	}

	public class RectOffset {
		public int left, right, top, bottom;

		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }

		public override string ToString() { return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", this.left, this.right, this.top, this.bottom); }
	}

	public struct Bounds {
		public Vector3 center, extents;

		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.extents = size * 0.5f; }

		public override string ToString() { return string.Format("Center: {0}, Extents: {1}", this.center, this.extents); }
	}

	public struct Resolution {
		public int width, height, refreshRate;

		public override string ToString() { return string.Format("{0} x {1} @ {2}Hz", this.width, this.height, this.refreshRate); }
	}

	public struct LayerMask {

		// Unity's built-in layers; a project layer the code asks for takes the next free user layer (8..31),
		// as the project's own layer settings gave it one.
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
			null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null,
			null, null, null, null, null, null, null, null };

		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			lock (names) {
				int i = Array.IndexOf(names, layerName);
				if (i >= 0) return i;
				// Unity returns -1 for a name missing from the project's layer settings. Here an
				// unknown name takes the first null slot from 8 upward and keeps it, so asking
				// again gives the same layer. Only when slots 8 to 31 are all taken does this give
				// -1.
				for (i = 8; i < names.Length; i++) {
					if (names[i] == null) { names[i] = layerName; return i; }
				}
			}
			return -1;
		}
	}

	public static class Random {
		static System.Random rng = new System.Random();

		public static int Range(int min, int max) {
			if (min == max) return min;
			return min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
		}
	}
}
