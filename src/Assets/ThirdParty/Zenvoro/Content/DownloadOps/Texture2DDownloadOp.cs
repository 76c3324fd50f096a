/*
 * Downloads an image and decodes it into a Texture2D as a stepped operation. The constructor only
 * stores the download routine. Each step copies the request's progress until the request is done,
 * and then the bytes are decoded into DownloadedObject. Failures come out as exceptions when the
 * operation is stepped.
 */
using System;
using System.Collections;
using UnityEngine;

using eldalio.Operations;

namespace Zenvoro.Content
{
	public class Texture2DDownloadOp : SimpleOperation<IContentDownloadOp<Texture2D>>, IContentDownloadOp<Texture2D>
	{
		public Texture2DDownloadOp(string url)
		{
			this.Url = url;
			this.curOp = this.DownloadLogic();
		}

		public Texture2D DownloadedObject { get; private set; }

		public string Url { get; private set; }

		private IEnumerator DownloadLogic()
		{
			// This check runs on the first step, not in the constructor, because an iterator body
			// starts only when it is stepped.
			if (string.IsNullOrEmpty(this.Url)) throw new Exception("No URL provided");

			using (WWW www = new WWW(this.Url))
			{
				while (!www.isDone)
				{
					this.curProgress = www.progress;
					yield return false;
				}

				if (!string.IsNullOrEmpty(www.error)) throw new Exception("Failed to download texture at '" + this.Url + "'\nError: " + www.error);

				// The 2x2 size is a placeholder; LoadImage resizes the texture to match the
				// decoded image.
				Texture2D tex = new Texture2D(2, 2);
				if (!tex.LoadImage(www.bytes))
				{
					// The unused texture is destroyed before the throw, so a failed decode leaves
					// no texture object behind.
					UnityEngine.Object.DestroyImmediate(tex);
					throw new Exception("Failed to read a texture from '" + this.Url + "'");
				}
				// Progress reaches 1 only after a successful decode.
				this.curProgress = 1f;
				this.DownloadedObject = tex;
			}
		}
	}
}
