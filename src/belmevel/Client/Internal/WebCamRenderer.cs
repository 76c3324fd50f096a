/*
 * Draws a live camera feed full screen from its own camera's OnPostRender, using a GL pixel matrix
 * and Graphics.DrawTexture, and shows LoadingTexture until the feed reports a real size. OnEnable
 * creates and starts the WebCamTexture through ActivateWebTex, using either the override settings
 * or settings derived from the device. OnDisable pauses it, and OnDestroy stops and destroys it.
 * The draw rectangle is cached in renderRect and recomputed only when the texture or the screen
 * orientation changes, while the feed's rotation angle is applied again on every frame around the
 * rectangle's centre. The camera comes from Create, from an existing component, or is added in
 * Awake and set to draw nothing except a black clear.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public class WebCamRenderer : MonoBehaviour
	{	
		public Material Mat;
		public bool UseOverrideSettings = false;
		public WebCamSettings OverrideSettings = default(WebCamSettings);
		public Texture LoadingTexture;
		public bool AspectFit;
		public bool FlipX;  
		public bool FlipY;
		
		private ScreenOrientation currentOrientation;
		
		private WebCamTexture webTex;
		private Texture renderTex;
		private Rect? renderRect;
		
		private Camera renderCam;
		
		
		private void Awake() 
		{
			if (Mat != null)
			{
				// Works on a copy, so changes to the material here do not touch the assigned
				// asset.
				Mat = new Material(Mat);	
			}
			
			if (renderCam == null)
			{
				// Create adds the camera before this component, so Awake finds that camera here
				// and does not reconfigure it.
				renderCam = GetComponent<Camera>();
			}
			
			if (renderCam == null)
			{
				renderCam = this.gameObject.AddComponent<Camera>();
				AssignCameraStats(renderCam, null);
			}
		}
		
		private void OnEnable()
		{
			if (webTex == null) 
			{
				ActivateWebTex();
			} 
			else 
			{
				// A texture that already exists is resumed rather than rebuilt.
				webTex.Play();
			}
		}
		
		private void OnDisable()
		{
			if (webTex != null)
			{
				webTex.Pause();
			}
		}
		
		private void OnDestroy()
		{
			if (webTex != null)
			{
				webTex.Stop();
				Destroy(webTex);
				webTex = null;
			}
		}
		
		private void OnPostRender()
		{
			// Draws only for this component's own camera.
			if (Camera.current != renderCam) 
			{
				return;
			}
			
			Texture nextTexToSet;
			int video_degrees;
			if (WebTexIsLoaded())
			{
				nextTexToSet = webTex;
				video_degrees = webTex.videoRotationAngle;	
			}
			else
			{
				nextTexToSet = LoadingTexture;
				video_degrees = 0;
			}

			// Switching between the loading texture and the feed changes the aspect, so the cached
			// rectangle is dropped.
			if (nextTexToSet != renderTex)
			{
				renderTex = nextTexToSet;
				renderRect = null;
			}
			
			if (currentOrientation != Screen.orientation) 
			{
				currentOrientation = Screen.orientation;
				renderRect = null;
			}
			
			// Nothing is drawn while the feed is not ready and no LoadingTexture is set.
			if (renderTex == null)
			{
				return;
			}

			GL.PushMatrix();		
			
	
			float l,r,t,b;
			// Swapping the left and right, or top and bottom, edges of the pixel matrix mirrors
			// the whole drawing.
			if (FlipX)
			{
				l = Screen.width;
				r = 0;
			}
			else
			{
				l = 0;
				r = Screen.width;
			}
			
			if (FlipY)
			{
				t = Screen.height;
				b = 0;
			}
			else
			{
				t = 0;
				b = Screen.height;
			}

            // Without flips, bottom is Screen.height and top is 0, so y grows downward.
            GL.LoadPixelMatrix(l, r, b, t);

            if (!renderRect.HasValue)
			{
				renderRect = CalculateRenderRect(nextTexToSet);
			}
			
			Rect destRect = renderRect.Value;
			Rect srcRect = new Rect(0, 0, 1f, 1f);
			Material mat = Mat;
			
			// Rotates about the rectangle's centre: the rectangle is shifted so that it is centred
			// on the origin, then translated back with the rotation. Example: a 0,0,1080,1920
			// rectangle at 90 degrees gets a pivot of (540,960) and an origin of (-540,-960).
			if (video_degrees != 0)
			{
				float w2 = destRect.width * 0.5f;
				float h2 = destRect.height * 0.5f;
				Vector3 scale = Vector3.one;
				
				Vector3 pos = new Vector3(destRect.x + w2, destRect.y + h2, 0f);
				Quaternion rotation = Quaternion.Euler(0f, 0f, (float)video_degrees);
				
				destRect.x = -w2;
				destRect.y = -h2;
				
				GL.MultMatrix(Matrix4x4.TRS(pos, rotation, scale));
				
			}

			Graphics.DrawTexture(destRect, renderTex, srcRect, 0, 0, 0, 0, mat);
			
			GL.PopMatrix();
		}

		/// <summary>
		/// An existing texture is stopped, and destroyed only when destroyPrevTex is set and it was
		/// playing; otherwise it is reconfigured in place. Null settings, such as a null
		/// OverrideSettings with UseOverrideSettings on, fall back to a default WebCamTexture.
		/// </summary>
		private void ActivateWebTex(bool destroyPrevTex = false)
		{
			if (webTex != null && webTex.isPlaying) 
			{
				webTex.Stop();
				if (destroyPrevTex)
				{
					Destroy (webTex);
					webTex = null;
				}
			}
			
			WebCamSettings overrideSettings = (UseOverrideSettings) ? OverrideSettings : GenerateSettingsForCurrentDevice();
            if (overrideSettings != null) 
			{
				string camToUse = overrideSettings.WebCamToUse;
				int desiredWidth = overrideSettings.DesiredWebCamWidth;
				int desiredHeight = overrideSettings.DesiredWebCamHeight;
				int desiredFramerate = overrideSettings.DesiredWebCamFramerate;
				
				if (webTex == null) 
				{
					webTex = new WebCamTexture (camToUse, desiredWidth, desiredHeight, desiredFramerate);
				} 
				else 
				{
					webTex.deviceName = camToUse;
					webTex.requestedWidth = desiredWidth;
					webTex.requestedHeight = desiredHeight;
					webTex.requestedFPS = (float)desiredFramerate;
				}
			} 
			else if (webTex == null) 
			{
				webTex = new WebCamTexture ();
			}
			
			webTex.Play ();
		}
		
		/// <summary>
		/// OnPostRender uses this to choose between the feed and LoadingTexture.
		/// </summary>
		private bool WebTexIsLoaded()
		{
			if (webTex == null)
			{
				return false;
			}
			
			// 4.3 webtex inits w/ 16 even when not loaded. A bit hacky but it works
			if (webTex.width == 16)
			{
				return false;
			}
			
			return true;
		}
		
		private bool TexIsRunning()
		{
			if (!WebTexIsLoaded())
			{
				return false;
			}
			
			if (!webTex.isPlaying)
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// On iPhone or in the editor, picks a 30 fps resolution tier from the smaller screen side.
		/// Example: 1170x2532 has a smaller side of 1170, which is at least 1080, so it gets
		/// 1920x1080. A side below 288, or any other platform, leaves the sizes at 0.
		/// </summary>
		private WebCamSettings GenerateSettingsForCurrentDevice()
		{
			WebCamSettings settings = new WebCamSettings();
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.isEditor) 
			{
				settings.DesiredWebCamFramerate = 30;
				// Using the smaller side keeps the chosen tier the same in either orientation.
				int min = (Screen.width >= Screen.height) ? Screen.height : Screen.width;
				
				int desiredWidth, desiredHeight;
				if (min >= 1080)
				{
					desiredWidth = 1920;
					desiredHeight = 1080;
				}
				else if (min >= 720)
				{
					desiredWidth = 1280;
					desiredHeight = 720;
				}
				else if (min >= 480)
				{
					desiredWidth = 640;
					desiredHeight = 480;
				}
				else if (min >= 288)
				{
					desiredWidth = 352;
					desiredHeight = 288;
				}
				else
				{
					desiredWidth = 0;
					desiredHeight = 0;
				}
				
				settings.DesiredWebCamWidth = desiredWidth;
				settings.DesiredWebCamHeight = desiredHeight;
			} 
			else 
			{
				settings.DesiredWebCamWidth = 0;
				settings.DesiredWebCamHeight = 0;
				settings.DesiredWebCamFramerate = 0;
			}
			return settings;	
		}
		
		/// <summary>
		/// Returns an empty rectangle for a null texture. At 90 or 270 degrees the screen
		/// rectangle's sides are swapped around its centre, so the fit is computed against the
		/// rotated frame. Fill example: a 1920x1080 screen with a 640x480 texture gives a device
		/// aspect of 1.78 and a texture aspect of 1.33, which is not larger. The width is matched,
		/// giving 1920x1440, which overflows vertically and is centred.
		/// </summary>
		private Rect CalculateRenderRect(Texture texToUse)
		{
			if (texToUse == null)
			{
				return new Rect();
			}
			
			int video_degrees = 0;
			bool video_mirrored = false;
			if (texToUse is WebCamTexture)
			{
				var prov = (texToUse as WebCamTexture);
				video_mirrored = prov.videoVerticallyMirrored;
				video_degrees = prov.videoRotationAngle;
			}
			
			Rect rectToReturn = new Rect(0, 0, Screen.width, Screen.height);
			
			if (video_degrees == 0 || video_degrees == 180) 
			{
				// no need to transform
			} else {
				// 90 or 270
				Vector2 c = rectToReturn.center;
				rectToReturn.size = new Vector2(rectToReturn.height, rectToReturn.width);
				rectToReturn.center = c;
			}
			
			float device_aspect = rectToReturn.width / rectToReturn.height;
			float texture_aspect = (float)texToUse.width / (float)texToUse.height;
 			
			bool in_aspectFill 				= !AspectFit;
			bool in_aspectScale 			= Mathf.Abs(texture_aspect) > Mathf.Abs(device_aspect);
			// Fill matches the width when the texture is relatively narrower; fit matches the
			// width when it is relatively wider.
			bool aspectMatchesBestFit 		= (in_aspectFill) ? !in_aspectScale : in_aspectScale;
				
			
			Vector2 drawSize;
			if (aspectMatchesBestFit)
			{	
				drawSize = new Vector2(rectToReturn.width, rectToReturn.width / texture_aspect);
			}
			else
			{
				drawSize = new Vector2(rectToReturn.height * texture_aspect, rectToReturn.height);
			}

			if (video_mirrored)
			{
				// A negative height makes DrawTexture flip the image vertically.
				drawSize.y = drawSize.y * -1;	
			}

			Rect toReturn = rectToReturn;
			toReturn.size = drawSize;
			toReturn.center = rectToReturn.center;
			
			return toReturn;
		}
		
		/// <summary>
		/// A culling mask of 0 and a near-to-far range of 1 to 1.05 make the camera draw no scene
		/// objects, only a black clear. A null depth puts it one below the lowest camera; for
		/// example, a lowest depth of -0.5 truncates to 0, which gives -1.
		/// </summary>
		private static void AssignCameraStats(Camera toCam, int? depth)
		{
			if (toCam == null)
			{
				return;
			}
			
			toCam.cullingMask = 0x0;
			toCam.depthTextureMode = DepthTextureMode.None;
			toCam.nearClipPlane = 1f;
			toCam.farClipPlane = 1.05f;
			toCam.backgroundColor = Color.black;
			toCam.clearFlags = CameraClearFlags.SolidColor;
				
			if (depth == null)
			{
				depth = (int)FindLowestDepthInCurrentCameras(0f) - 1;
			}
			
			toCam.depth = depth.Value;
		}
		
		/// <summary>
		/// Returns defaultVal when no cameras are reported; otherwise returns the minimum depth.
		/// </summary>
		private static float FindLowestDepthInCurrentCameras(float defaultVal)
		{
			Camera[] cams = Camera.allCameras;
			if (cams == null || cams.Length == 0)
			{
				return defaultVal;
			}
			
			float lowest = cams[0].depth;
			for (int i = 1 ; i < cams.Length ; i++)
			{
				if (cams[i].depth < lowest)
				{
					lowest = cams[i].depth;
				}
			}
			
			return lowest;
		}
		
		/** static methods **/
		
		public static WebCamRenderer Create(string name, int? depth)
		{
			GameObject go = new GameObject(name);
			return WebCamRenderer.Create(go, depth);
		}
		
		/// <summary>
		/// The camera is added first so that the new component's Awake finds it and keeps the depth
		/// applied here.
		/// </summary>
		public static WebCamRenderer Create(GameObject onGO, int? depth)
		{
			GameObject go = onGO;

			Camera renderCam = go.AddComponent<Camera>();
			AssignCameraStats(renderCam, depth);
			
			WebCamRenderer wr = go.AddComponent<WebCamRenderer>();
			wr.renderCam = renderCam;
			
			return wr;
		}
	}
}
