/*
 * Prepares a VideoPlayerHelper for texture playback as a stepwise operation. The iterator set in
 * the constructor creates the player, yields once, initialises and loads the file, then yields
 * each step while the status stays not ready. It throws when a step fails, when the status becomes
 * error or when the video cannot play on a texture. On success it binds the texture's native ID to
 * the player and records the path, which VuforiaVideoBridge copies out once the operation ends.
 */
using UnityEngine;
using System.Collections;
using System;
using eldalio.Operations;

namespace Zenvoro.AR.QCAR.Video
{
	public class VuforiaVideoLoadOp : SimpleOperation<IVuforiaVideoLoader>, IVuforiaVideoLoader {
		VideoPlayerHelper vuforiaPlayer = null;
		Texture videoTex = null;
		string videoPath = null;
		public VideoPlayerHelper VuforiaPlayer { get { return vuforiaPlayer; } }
		public Texture VideoTex { get { return videoTex; } }
		public string VideoPath { get { return videoPath; } }

		/// <summary>
		/// Without a supplied texture, one is created after the player is known to be ready.
		/// </summary>
		public VuforiaVideoLoadOp(string atPath) : this(atPath, null) {}
		public VuforiaVideoLoadOp(string atPath, Texture videoTex) {
			this.videoTex = videoTex;
			this.curOp = PrepareVideoLogic(atPath);
		}
		
		IEnumerator PrepareVideoLogic(string atPath) {
			if (string.IsNullOrEmpty(atPath)) throw new System.ArgumentException("No path provided to load.");
			
			// The path passes through unchanged, so the recorded path equals the one given.
			atPath = ProcessFilePath(atPath);
			
			vuforiaPlayer = new VideoPlayerHelper();//The video to print into this texture
			vuforiaPlayer.SetFilename(atPath);
			yield return false;// wait a bit for player to be in position
			
			if (vuforiaPlayer.Init() == false) throw new System.Exception("Video failed to init: "+atPath);
			
			if (vuforiaPlayer.Load(atPath, VideoPlayerHelper.MediaType.ON_TEXTURE, false, 0)==false) throw new System.Exception("Video failed to load: "+atPath);
			
			var curState = VideoPlayerHelper.MediaState.NOT_READY;
			// allow a few frames for the video to finish loading
			while (curState == VideoPlayerHelper.MediaState.NOT_READY)
			{
				// wait 1 frame
				curState = vuforiaPlayer.GetStatus();
				
				if (curState == VideoPlayerHelper.MediaState.NOT_READY) {
					yield return false;
				}
			}
			
			if (curState == VideoPlayerHelper.MediaState.ERROR) throw new System.Exception("Video failed to get ready: "+atPath);
			
			if (vuforiaPlayer.IsPlayableOnTexture() == false) throw new System.Exception("Video doesn't appear to be playable on texture: "+atPath);
			
			// Texture creation waits until the video is known to be playable on a texture, so a
			// failed load creates none.
			if (videoTex == null) CreateVideoTex();
			
			// Set the video texture ID
			vuforiaPlayer.SetVideoTextureID(videoTex.GetNativeTextureID());
			
			videoPath = atPath;
		}
		
		string ProcessFilePath(string filePath) {
			return filePath;
		}
		
		void CreateVideoTex() {
			// Creates a zero-sized RGB565 texture without mipmaps, with bilinear filtering and
			// clamped wrapping; only its native ID is handed to the player.
			Texture2D tex = new Texture2D(0, 0, TextureFormat.RGB565, false);
			tex.filterMode = FilterMode.Bilinear;
			tex.wrapMode = TextureWrapMode.Clamp;
			
			videoTex = tex;
		}
	}
}
