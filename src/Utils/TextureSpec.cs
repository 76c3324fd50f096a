using UnityEngine;

namespace Brilarex.Utils {
	/// <summary>
	/// For simplicity, might have preferrerd material or texture used as the visible element, along with a draw rect
	/// </summary>
	public class TextureSpec {
		public Texture Tex;
		public Material Mat;
		public Rect DrawRect;
		public Rect SrcRect;
		public RectOffset Border;

		public TextureSpec (Texture tex) {
			this.Tex = tex;
			this.Mat = null;
			// DrawRect is in pixels of the texture, and a null texture gives a 1x1 rect. SrcRect
			// is normalised, so (0, 0, 1, 1) covers the whole texture.
			this.DrawRect = Tex == null ? new Rect(0,0,1,1) : new Rect(0, 0, Tex.width, Tex.height);
			this.SrcRect = new Rect(0,0,1,1);
			this.Border = new RectOffset(0,0,0,0);
		}
	}
}
