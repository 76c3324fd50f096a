/*
 * Draws an animated BGTex over the screen while camera access is not authorised. Authorisation is
 * polled on Start and then every StatusUpdateRate real-time seconds. Update advances the scroll
 * offsets only while access is denied. Drawing happens in the post-render callback of whichever
 * broadcaster SetBroadcaster attached.
 */
using UnityEngine;
using Zenvoro.Rendering;
using Brilarex.Utils;
using System.Diagnostics;

namespace belmevel.Internal
{
	public class BelmevelCameraAccessDisplay : MonoBehaviour
	{
		public float StatusUpdateRate;
		public Texture BGTex;
		public Material BGMat;
		public float UpdateRate;
		public float AnimationRateX;
		public float AnimationRateY;
		public float StripOffsetJump;
		public float Strips;
		public float DefaultDPI;
		
		/// <summary>
		/// Passing the current broadcaster does nothing; passing null only detaches the old
		/// handler.
		/// </summary>
		public void SetBroadcaster(CameraEventBroadcaster broadcaster)
		{
			if(camEvents == broadcaster) { return; }
			
			if(camEvents != null) { camEvents.OnPostRenderEvent -= HandleOnPostRenderEvent; }
			camEvents = broadcaster;
			if(camEvents != null) { camEvents.OnPostRenderEvent += HandleOnPostRenderEvent; }
		}
		
		#region Behaviour

		void Start()
		{
			CheckCameraAccessStatus();
		}

		void Update()
		{
			if(Time.realtimeSinceStartup - lastCamAccessCheck > StatusUpdateRate) { CheckCameraAccessStatus(); }
			if(!camAccessDenied) { return; }
			
			float moveStep = Time.deltaTime * UpdateRate;
			// The remainder keeps each offset below 1 in size; for example, 0.9 plus a 0.25 step
			// gives 0.15.
			animVals.x = (animVals.x + (moveStep * AnimationRateX)) % 1.0f;
			animVals.y = (animVals.y + (moveStep * AnimationRateY)) % 1.0f;
		}

		private void CheckCameraAccessStatus()
		{
			bool authed = CameraAccessBridgeManager.SharedInstance.IsCameraAccessAuthorised();
			camAccessDenied = !authed;
			lastCamAccessCheck = Time.realtimeSinceStartup;
		}

		private void HandleOnPostRenderEvent(Camera cam)
		{
			if(BGTex == null) { return; }
			if(!camAccessDenied) { return; }

			GL.PushMatrix();
			GL.LoadPixelMatrix(0, Screen.width, Screen.height, 0);
			
			float renderScaleX;
			// Screen.dpi is 0 when unknown. For example, DefaultDPI 160 on a 320 dpi screen gives
			// 0.5, which halves the strip count.
			if(Screen.dpi != 0.0f && DefaultDPI > 0.0f) { renderScaleX = DefaultDPI / Screen.dpi; }
			else { renderScaleX = 1.0f; }
			float catstrips = Strips * renderScaleX;
			if(catstrips <= 0)
			{
				
				float suspendedCatRatio = (float)BGTex.width / (float)BGTex.height;
				float smallestDim = (Screen.width <= Screen.height) ? Screen.height : Screen.width;
				Rect renderRect = new Rect(0, 0, smallestDim, smallestDim);
				// Setting centre y to the screen height minus half the side puts the square's
				// bottom on the screen's bottom edge.
				renderRect.center = new Vector2(Screen.width * 0.5f, (Screen.height + (Screen.height - smallestDim)) * 0.5f);
				
				Rect uvRect = new Rect(0, 0, 1.0f, suspendedCatRatio);
				
				Graphics.DrawTexture(renderRect, BGTex, uvRect, 0, 0, 0, 0, BGMat);
			}
			else
			{
				float suspendedCatRatio = (float)BGTex.width / (float)BGTex.height;
				float smallestDim = (Screen.width <= Screen.height) ? Screen.height : Screen.width;
				float renderHeight = (catstrips > 0) ? (Screen.height / catstrips) : Screen.height;
				Rect renderRect = new Rect(0, 0, smallestDim, renderHeight);
				// The UV width repeats the texture so it keeps its aspect: a strip 1920 wide and
				// 216 high with a 2:1 texture spans 4.44 texture widths.
				Rect uvRect = new Rect(0, 0, (smallestDim / renderHeight) / (suspendedCatRatio), 1.0f);
				
				// Starting at -1 draws one extra strip above the top so the vertical scroll leaves
				// no gap.
				for(float curStrip = -1.0f; curStrip < catstrips; curStrip += 1.0f)
				{
					// offset
					renderRect.y = renderHeight * (curStrip + animVals.y);
					uvRect.x = curStrip + animVals.x;
					
					Graphics.DrawTexture(renderRect, BGTex, uvRect, 0, 0, 0, 0, BGMat);
				}
			}
			
			GL.PopMatrix();
		}

		/// <summary>
		/// Calls to this method compile only when UNITY_EDITOR is defined; pressing C toggles the
		/// mock's authorisation if the shared bridge is the mock.
		/// </summary>
		[Conditional("UNITY_EDITOR")]
		private void PerformUnityEditorCheck()
		{
			if(Input.GetKeyDown(KeyCode.C))
			{
				MockCameraAccessBridge mock = CameraAccessBridgeManager.SharedInstance as MockCameraAccessBridge;
				if(mock != null) { mock.Mock_IsCameraAccessAuthorised = !mock.Mock_IsCameraAccessAuthorised; }
			}
		}

		#endregion
		#region Internal ivars
		CameraEventBroadcaster camEvents;
		Vector2 animVals;
		private float lastCamAccessCheck;
		private bool camAccessDenied;
		#endregion
	}
}
