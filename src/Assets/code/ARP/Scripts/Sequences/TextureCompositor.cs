using UnityEngine;

namespace Zenvoro.Content.ARP
{
	// Lays a frame (with transparency) over a photo into a new texture: the photo fills the result keeping its
	// proportions (centred, cropped), the frame is stretched over the whole result
	public static class TextureCompositor
	{
		// at the photo's size
		public static Texture2D ApplyFrame(Texture photo, Texture frame)
		{
			return ApplyFrame(photo, frame, photo.width, photo.height);
		}

		// at the given width, in the frame's proportions
		public static Texture2D ApplyFrame(Texture photo, Texture frame, int width)
		{
			return ApplyFrame(photo, frame, width, (int)(width * (float)frame.height / frame.width + 0.5f));
		}

		private static Texture2D ApplyFrame(Texture photo, Texture frame, int width, int height)
		{
			Texture2D photoTex = photo as Texture2D;
			Texture2D frameTex = frame as Texture2D;
			if (photoTex == null || frameTex == null || width <= 0 || height <= 0) return null;

			float photoScale = Mathf.Max((float)width / photoTex.width, (float)height / photoTex.height);
			float photoX = (photoTex.width - width / photoScale) * 0.5f;
			float photoY = (photoTex.height - height / photoScale) * 0.5f;

			Color[] pixels = new Color[width * height];
			for (int y = 0; y < height; ++y)
			{
				for (int x = 0; x < width; ++x)
				{
					Color under = photoTex.GetPixel((int)(photoX + (x + 0.5f) / photoScale), (int)(photoY + (y + 0.5f) / photoScale));
					Color over = frameTex.GetPixel((x * frameTex.width) / width, (y * frameTex.height) / height);
					float keep = 1f - over.a;
					pixels[y * width + x] = new Color(over.r * over.a + under.r * keep, over.g * over.a + under.g * keep, over.b * over.a + under.b * keep, over.a + under.a * keep);
				}
			}

			Texture2D composite = new Texture2D(width, height, TextureFormat.ARGB32, false);
			composite.SetPixels(pixels);
			composite.Apply();
			return composite;
		}
	}
}
