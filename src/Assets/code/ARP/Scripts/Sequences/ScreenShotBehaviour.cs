/*
 * Captures a screen rectangle into a texture at the end of a frame, writes it out as a PNG, and
 * raises one event carrying the texture, the file path or an error.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	public delegate void ScreenShotSavedDelegate(Texture2D texture, string filePath, string error);

	// Captures an area of the screen at the end of the frame and saves it as a PNG under the persistent data path
	public class ScreenShotBehaviour : MonoBehaviour
	{
		public event ScreenShotSavedDelegate OnDidSaveScreenShotEvent;

		/// <summary>
		/// Allows one capture at a time; a request made while one is running gets an error event at
		/// once.
		/// </summary>
		private bool capturing = false;

		public void TakeScreenShotRequest(Rect captureRect)
		{
			if (this.capturing)
			{
				this.RaiseDidSaveScreenShotEvent(null, null, "Already capturing a screenshot");
				return;
			}
			this.capturing = true;
			this.StartCoroutine(this.CaptureScreenShot(captureRect));
		}

		private IEnumerator CaptureScreenShot(Rect captureRect)
		{
			// The pixels are read only after the frame has finished rendering.
			yield return new WaitForEndOfFrame();

			Texture2D texture = null;
			string filePath = null;
			string error = null;
			try
			{
				texture = new Texture2D((int)captureRect.width, (int)captureRect.height, TextureFormat.RGB24, false);
				texture.ReadPixels(captureRect, 0, 0);
				texture.Apply();

				string folder = Application.persistentDataPath + "/screenshots";
				Directory.CreateDirectory(folder);
				filePath = string.Format("{0}/screenshot_{1:yyyyMMdd_HHmmss_fff}.png", folder, DateTime.UtcNow);
				File.WriteAllBytes(filePath, texture.EncodeToPNG());
			}
			catch (Exception e)
			{
				filePath = null;
				error = "Failed to save screenshot: " + e.Message;
			}

			this.capturing = false;
			this.RaiseDidSaveScreenShotEvent(texture, filePath, error);
			// The texture is destroyed right after the event, so handlers must use or copy it
			// before they return.
			if (texture != null) Destroy(texture);
		}

		private void RaiseDidSaveScreenShotEvent(Texture2D texture, string filePath, string error)
		{
			if (this.OnDidSaveScreenShotEvent != null)
				this.OnDidSaveScreenShotEvent(texture, filePath, error);
		}
	}
}
