/*
 * Loads the platform's splash image into a Texture2D, rotating its pixels when the locator asks
 * for 90, 180 or 270 degrees. LocateSplash picks a path by platform. On Android the image is
 * copied once from streaming assets into the temporary cache, while the iOS and editor paths are
 * empty, so no texture is made there. Failures while reading or decoding are logged and give null.
 */
using UnityEngine;

using System;
using System.Linq;

using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace Brilarex.Utils{
	public class SplashHelper {

		#region CTOR

		public SplashHelper () {}

		#endregion CTOR

		/// <summary>
		/// Set on the first Android lookup, so the copy is tried at most once per run. Later calls
		/// only check whether the cached file exists.
		/// </summary>
		private static bool attemptedSplashCopy = false;

		#region Public Methods

		public static Texture2D GenerateSplashTex(){

			Texture2D splashTex = null;

			int requiredRotation;
			// Any platform other than Android, iOS or the Windows/macOS editor throws
			// NotImplementedException here, outside the try block.
			string path = LocateSplash (out requiredRotation);

			if(!string.IsNullOrEmpty(path) && System.IO.File.Exists(path)){
				try {
					byte[] fileData = System.IO.File.ReadAllBytes (path);
					// LoadImage resizes the texture to the decoded image, so the screen size given
					// here does not last.
					splashTex = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
					splashTex.LoadImage(fileData);

					// May need to rotate and create new texture.
					if(requiredRotation != 0){

						// 180 - just flip the reversed pixel array
						Color32[] newPixels = null;
						if(requiredRotation == 180){
							// Reversing the row-major pixel array turns the image through 180
							// degrees while keeping its width and height.
							newPixels = splashTex.GetPixels32().Reverse().ToArray();
						} else if(requiredRotation == 90 || requiredRotation == 270){

							Color32[] origPixels = splashTex.GetPixels32();
							newPixels = new Color32[origPixels.Length];
							int width = splashTex.width;
							int height = splashTex.height;
							for(int y = 0; y < height; y += 1){
								for(int x = 0; x < width; x += 1){

									// current pixel we are reading
									int rowMajOrigIdx = y * width + x;

									// 90 +clockwise +cw 
									// 270 -clockwise -ccw
									int rowMajNewIdx;
									if(requiredRotation == 90){
										// Example with width 2 and height 3: pixel x=1, y=0 maps
										// to 1*3 + 2 = 5, which is column 2, row 1 in the new
										// texture that is 3 wide.
										rowMajNewIdx = x * height + ((height - 1) - y);
									}else{
										// we can use a -idx but just being verbose for now
										rowMajNewIdx = ((width - 1) - x) * height + y;
									}

									newPixels[rowMajNewIdx] = origPixels[rowMajOrigIdx];
								}
							}

							// Width and height swap for a quarter turn, so a new texture of the
							// swapped size is made before the pixels are set.
							splashTex = new Texture2D(splashTex.height, splashTex.width);
							splashTex.wrapMode = TextureWrapMode.Clamp;
						}

						if(newPixels != null){
							// apply new ones
							splashTex.SetPixels32(newPixels);
							splashTex.Apply();
						}
					}

				} catch (Exception e) {
					splashTex = null;
					Debug.LogError("SplashHelper.GenerateSplashTex(): Failed to gen tex: " + e.Message);
				}
			}

			return splashTex;
		}

		public static string GetSplashPath(){
			int junk;
			return LocateSplash (out junk);
		}

		#endregion Public Methods

		#region Find Splash Sources

		private static string LocateSplash(out int requiredRotation){

			requiredRotation = 0;

			switch (Application.platform) {
			case RuntimePlatform.Android:
				return LocateSplash_Android();

			case RuntimePlatform.IPhonePlayer:
				return LocateSplash_iOS(out requiredRotation);

			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.WindowsEditor:
				return LocateSplash_Editor();

			default:
				throw new System.NotImplementedException("SplashHelper.LocateSplash: cannot currently handle splashes for: " + Application.platform);

			}

		}

		private static string LocateSplash_iOS(out int requiredRotation){

			requiredRotation = 0;
			return string.Empty;
		}

		private static string LocateSplash_Android(){

			String androidLocatedPath = Application.temporaryCachePath + "/splash/android_splash.png";

			if (!attemptedSplashCopy) {
				attemptedSplashCopy = true;

				// Blocks the calling thread in a busy loop for up to two seconds while the read
				// finishes. An unfinished or failed read returns an empty path.
				float stopCopyTime = Time.realtimeSinceStartup + 2f; // 2 seconds later..
				string fileOnTheJar = Application.streamingAssetsPath + "/bin/Data/splash.png";
				WWW copy = new WWW (fileOnTheJar);
				while (!copy.isDone && Time.realtimeSinceStartup < stopCopyTime) {
				}

				if (!copy.isDone || !string.IsNullOrEmpty (copy.error)) {
					Debug.LogWarning ("Failed to find splash at '" + fileOnTheJar + "'" + (!string.IsNullOrEmpty(copy.error) ? ": " + copy.error : string.Empty));
					return string.Empty;
				}

				try {

					System.IO.Directory.CreateDirectory (System.IO.Path.GetDirectoryName (androidLocatedPath));
					System.IO.File.WriteAllBytes (androidLocatedPath, copy.bytes);

				} catch (Exception e) {

					Debug.LogWarning ("Failed to copy splash at '" + fileOnTheJar + "' to '" + androidLocatedPath + "':\n" + e.Message);
					return string.Empty;
				}
			}


			// Also covers later calls made after the single copy attempt failed.
			if (!System.IO.File.Exists (androidLocatedPath)) {
				return string.Empty;
			}


			return androidLocatedPath;
		}

		private static string LocateSplash_Editor(){
			return string.Empty;
		}

		#endregion Find Splash Sources



		#region Utils

		private static int GCD (int a, int b)
		{
			while (a != 0 && b != 0)
			{
				if (a > b)
					a -= b;
				else
					b -= a;
			}
			
			if (a == 0)
				return b;
			else
				return a;
		}

		private static bool FileExists(string filename, string inDirectory){
			
			if (string.IsNullOrEmpty (filename)) {
				return false;
			}
			
			if (!System.IO.File.Exists (System.IO.Path.Combine (inDirectory, filename))) {
				return false;
			}
			
			
			return true;
		}
		#endregion Utils

	}

}
