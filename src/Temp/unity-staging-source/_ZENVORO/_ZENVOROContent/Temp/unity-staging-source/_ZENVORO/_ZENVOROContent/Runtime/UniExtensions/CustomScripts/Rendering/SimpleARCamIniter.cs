/*
 * Replaces Vuforia's own video background with a textured plane placed in front of a chosen
 * camera, sized to cover the screen without stretching the camera image. Start and every Update
 * call AttemptInit, which reruns Init until it has succeeded and the plane texture exists. A video
 * background config change destroys the texture and clears the inited flag, so the next attempt
 * rebuilds everything. Init registers this object for background events once, hands an empty
 * texture to QCARRenderer as the background target, then builds the mesh, its UV rectangle, its
 * orientation and its scale. OnDestroy unregisters and gives the renderer back the texture it used
 * before.
 */
using UnityEngine;
using Vuforia;

namespace Zenvoro.Content
{
    /// <summary>
    /// Used for generating the plane for the background camera rendering.
    /// Ran into issues with screen aspect ratios when using the default origami prefab,
    /// and wrote this based on a mix of https://developer.vuforia.com/resources/dev-guide/coordinates
    /// http://www.firstpartnersoft.com/unity-ar-vuforia-camera-and-screen-space.aspx
    /// </summary>
    public class SimpleARCamIniter : MonoBehaviour, IVideoBackgroundEventHandler
    {
        /// <summary>
        /// Camera the plane is parented to and whose visible area sets its size; Init falls back to
        /// Camera.main when this is unset, and keeps retrying each frame while both are null.
        /// </summary>
        public Camera RenderCam;
        /// <summary>
        /// Template copied once into planeMat; Init returns false and retries while neither this
        /// nor planeMat exists.
        /// </summary>
        public Material PlaneMaterial;
        /// <summary>
        /// Read only in the editor and only when UseOrientationForRotation is set; it picks
        /// LandscapeLeft or Portrait as the camera orientation.
        /// </summary>
        public bool EditorWebCamIsLandscape = true;
        /// <summary>
        /// On a device with UseOrientationForRotation set, this value replaces Screen.orientation
        /// while ApplyDefaultScreenOrientation is true.
        /// </summary>
        public ScreenOrientation DefaultScreenOrientation = ScreenOrientation.LandscapeLeft;
        public bool ApplyDefaultScreenOrientation = true;
        /// <summary>
        /// Depth in front of RenderCam where the plane sits; the visible area is measured at this
        /// same depth, so the plane still covers the screen whatever the distance.
        /// </summary>
        public float DistanceFromCamera = 10f;

        /// <summary>
        /// When false, the plane gets no extra rotation and the measured width and height are never
        /// swapped.
        /// </summary>
        public bool UseOrientationForRotation = false;
	
        private GameObject planeGO = null;
        private Mesh planeMesh = null;
        private Material planeMat = null;
        /// <summary>
        /// Texture handed to the renderer as the video background; while it is null Init runs
        /// again, even if inited is true.
        /// </summary>
        private Texture2D planeTex = null;
        /// <summary>
        /// registered stops the event handler being registered twice; inited holds the last Init
        /// result.
        /// </summary>
        private bool inited = false, registered = false;
        /// <summary>
        /// Background texture the renderer held before planeTex replaced it; OnDestroy restores it.
        /// </summary>
        private Texture2D prevTex;
	
        /// <summary>
        /// The renderer's video settings changed, so the texture is dropped and Init rebuilds the
        /// texture, mesh and scale; the handler registration stays in place.
        /// </summary>
        void IVideoBackgroundEventHandler.OnVideoBackgroundConfigChanged()
        {
            if (planeTex != null)
            {
                Destroy(planeTex);
                planeTex = null;
            }

            inited = false;
            AttemptInit();
        }
        void Start()
        {
            AttemptInit();
        }
        void Update()
        {
            AttemptInit();
        }
        private void AttemptInit()
        {
            if (inited == false || planeTex == null)
            {
                inited = Init();
            }
        }
        /// <summary>
        /// Undoes Init: unregisters from any remaining QCARBehaviour, then restores prevTex. When
        /// no prevTex was captured, it restores the texture on the ARCamera's BackgroundPlane
        /// instead; a null texture is passed with native ID -1.
        /// </summary>
        void OnDestroy()
        {
            QCARBehaviour behaviour = (QCARBehaviour)FindObjectOfType(typeof(QCARBehaviour));
            if (behaviour)
            {
                behaviour.UnregisterVideoBgEventHandler(this);
            }

            SetDrawVideoBackground(true);
	
            Texture2D restoreTex = (prevTex != null) ? prevTex : FindOriginalBGTex();

            QCARRenderer.Instance.SetVideoBackgroundTexture(restoreTex, GetNativeTextureID(restoreTex));
        }
        private bool Init()
        {
            // Each early return of false keeps the current state and lets the next Update try
            // again.
            if (planeMat == null && PlaneMaterial == null)
                return false;

            QCARBehaviour qB = FindObjectOfType<QCARBehaviour>();

            if (qB == null)
                return false;

            // Registration happens once and before background info is available, so config change
            // callbacks arrive even while later steps keep failing.
            if (!registered)
            {
                qB.RegisterVideoBgEventHandler(this);
                SetDrawVideoBackground(false);
                registered = true;
            }

            if (!QCARRenderer.Instance.IsVideoBackgroundInfoAvailable())
                return false;

            if (planeTex == null)
            {
                // Created at 0 by 0 in RGB565 without mip maps; only its native ID is passed on to
                // the renderer.
                planeTex = new Texture2D(0, 0, TextureFormat.RGB565, false);
                planeTex.filterMode = FilterMode.Bilinear;
                planeTex.wrapMode = TextureWrapMode.Clamp;
            }
		
            // Captures the renderer's texture before the swap, skipping planeTex itself so a rerun
            // of Init never records its own texture as the one to restore.
            Texture2D currentTex = FindCurrentVideoBackgroundTexture();
            if (currentTex != planeTex)
                prevTex = currentTex;
            if (!QCARRenderer.Instance.SetVideoBackgroundTexture(planeTex, GetNativeTextureID(planeTex)))
                return false;

            if (RenderCam == null)
                RenderCam = Camera.main;

            if (RenderCam == null)
                return false;

            QCARRenderer.VideoTextureInfo textureInfo =
                QCARRenderer.Instance.GetVideoTextureInfo();

            // The mesh is rebuilt on every Init because its UVs depend on the current texture
            // info; the old mesh is destroyed first.
            if (planeMesh != null)
            {
                Destroy(planeMesh);
                planeMesh = null;
            }
            // The camera image fills only part of the video texture, starting at the origin, so
            // the UVs stop at imageSize / textureSize; for a 640x480 image in a 1024x512 texture
            // the rect runs from 0,0 to 0.625,0.9375.
            Rect uvRect = new Rect(0, 0,
                                    (float)textureInfo.imageSize.x / (float)textureInfo.textureSize.x,
                                    (float)textureInfo.imageSize.y / (float)textureInfo.textureSize.y);

            bool flipX = false, flipY = false;

            // In the editor an unmirrored background is flipped horizontally, and on a device
            // vertically; a mirrored background is left as it is.
            if (Application.isEditor)
            {
                flipX = !qB.VideoBackGroundMirrored;
            }
            else
            {
                flipY = !qB.VideoBackGroundMirrored;
            }
            if (flipX || flipY)
            {
                float x, y, w, h;
                // A flip starts the rect at its far edge with a negative size: the 0.625 wide rect
                // becomes x 0.625 with width -0.625, so U runs from 0.625 down to 0.
                if (flipX)
                {
                    x = uvRect.xMax;
                    w = -uvRect.width;
                }
                else
                {
                    x = uvRect.x;
                    w = uvRect.width;
                }
                if (flipY)
                {
                    y = uvRect.yMax;
                    h = -uvRect.height;
                }
                else
                {
                    y = uvRect.y;
                    h = uvRect.height;
                }
                uvRect.x = x;
                uvRect.y = y;
                uvRect.width = w;
                uvRect.height = h;
            }

            planeMesh = eldalio.Misc.PlaneCreator.CreatePlane(2, 2, new Vector2(0.5f, 0.5f), uvRect);
        
		    Debug.Log("UVRect: " + uvRect + " flipx: " + flipX + " flipy: " + flipY +
					    "\n(" + textureInfo.imageSize.x + "," + textureInfo.imageSize.y + ") ("
					    + textureInfo.textureSize.x + "," + textureInfo.textureSize.y + ")");
		

            if (planeMesh == null)
                return false;
            // Image aspect, e.g. 640/480 = 1.333; a value at or above 1 counts as a landscape
            // image.
            float aspect = (float)textureInfo.imageSize.x / (float)textureInfo.imageSize.y;
            Quaternion planeOrient = Quaternion.identity;
            bool r90 = false;
            if (UseOrientationForRotation)
            {
                bool szLand = (aspect >= 1.0f);

                ScreenOrientation camOrient;
                // The orientation comes from the editor flag in the editor, from the configured
                // default on a device when ApplyDefaultScreenOrientation is set, and from the live
                // screen orientation otherwise.
                if (Application.isEditor)
                    camOrient = (EditorWebCamIsLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait);
                else if (ApplyDefaultScreenOrientation)
                    camOrient = DefaultScreenOrientation;
                else
                    camOrient = Screen.orientation;

                int rotation;

                // Rotation about the plane's up axis that turns the image to match the
                // orientation; e.g. a landscape image in Portrait gets 90 degrees, and a portrait
                // image in LandscapeLeft also gets 90.
                switch (camOrient)
                {
                    case ScreenOrientation.Portrait:
                        rotation = (szLand ? 90 : 0);
                        break;
                    case ScreenOrientation.PortraitUpsideDown:
                        rotation = (szLand ? 270 : 180);
                        break;
                    case ScreenOrientation.LandscapeRight:
                        rotation = (szLand ? 180 : 270);
                        break;
                    case ScreenOrientation.LandscapeLeft:
                        rotation = (szLand ? 0 : 90);
                        break;
                    default:
                        rotation = 45;
                        break;
                }

                Quaternion totalOrient = ((rotation == 0) ? Quaternion.identity : Quaternion.AngleAxis(rotation, Vector3.up));
                // At 90 or 270 degrees the image's width lies along the screen's height, so the
                // measured width and height are swapped below.
                r90 = (rotation == 90 || rotation == 270);

                planeOrient = totalOrient;
            }

            #region VIEW FRUSTRUM / COLLISION CHECK METHOD 2 (newer)

            // Projects the four screen corners to world space at DistanceFromCamera; the longer of
            // each pair of opposite edges gives the visible width and height at that depth.
            Vector3 rBottomLeft = RenderCam.ScreenToWorldPoint(new Vector3(0, Screen.height, DistanceFromCamera));
            Vector3 rBottomRight = RenderCam.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, DistanceFromCamera));
            Vector3 rTopLeft = RenderCam.ScreenToWorldPoint(new Vector3(0, 0, DistanceFromCamera));
            Vector3 rTopRight = RenderCam.ScreenToWorldPoint(new Vector3(Screen.width, 0, DistanceFromCamera));

            float ratioWidth = Mathf.Max(Vector3.Distance(rBottomLeft, rBottomRight), Vector3.Distance(rTopLeft, rTopRight));
            float ratioHeight = Mathf.Max(Vector3.Distance(rBottomLeft, rTopLeft), Vector3.Distance(rBottomRight, rTopRight));

            float relativeW = r90 ? ratioHeight : ratioWidth;
            float relativeH = r90 ? ratioWidth : ratioHeight;
		
            float scalX = relativeW;
            float scalY = relativeH;
            // If the image is wider than the screen, the height is kept and the width grows;
            // otherwise the width is kept and the height grows. E.g. with a 16 by 9 visible area
            // and a 640x480 image, 1.333 is not above 1.778, so scalY = 16 / 1.333 = 12, giving a
            // 16 by 12 plane that covers the screen and crops top and bottom.
            if (Mathf.Abs(aspect) > Mathf.Abs(ratioWidth / ratioHeight))
            {
                scalX = scalY * aspect;
            }
            else
            {
                scalY = scalX / aspect;
            }

            // Both clamps scale the plane up by one factor on both axes, so the aspect is kept and
            // neither side falls short of the visible area.
            if (scalX < relativeW)
            {
                scalY *= relativeW / scalX;
                scalX = relativeW;
            }
            if (scalY < relativeH)
            {
                scalX *= relativeH / scalY;
                scalY = relativeH;
            }
            #endregion

            // planeMat is copied from PlaneMaterial once and reused on later runs; each run points
            // its texture at planeTex again.
            if (planeMat == null)
                planeMat = new Material(PlaneMaterial);
            planeMat.mainTexture = planeTex;

            if (planeGO == null)
                planeGO = new GameObject("WebCamPlane");
            // Scale goes on X and Z with Y left at 1; the 270 degree turn about X then stands that
            // plane up across the camera's view.
            planeGO.transform.localScale = new Vector3(scalX, 1, scalY);
            planeGO.transform.parent = RenderCam.transform;
            planeGO.transform.localPosition = Vector3.forward * DistanceFromCamera;
            planeGO.transform.localRotation = Quaternion.Euler(270, 0, 0) * planeOrient;
            // The editor adds a 180 degree turn about Z on top of the orientation.
            if (Application.isEditor)
                planeGO.transform.localRotation = Quaternion.Euler(0, 0, 180) * planeGO.transform.localRotation;

            // Components are reused when present, so reruns of Init do not stack them.
            MeshFilter meshFilter = planeGO.GetComponent<MeshFilter>();
            if (meshFilter == null)
                meshFilter = planeGO.AddComponent<MeshFilter>();

            meshFilter.mesh = planeMesh;

            MeshRenderer renderer = planeGO.GetComponent<MeshRenderer>();
            if (renderer == null)
                renderer = planeGO.AddComponent<MeshRenderer>();
            renderer.material = planeMat;
		
		    // The plane takes this object's layer, so only cameras that render that layer draw it.
		    planeGO.layer = this.gameObject.layer;
		
            Debug.Log("SimpleARCamIniter.Init: successfully inited tex: " + planeTex.width + " " + planeTex.height +
					    "\n orient: " + planeOrient + " r90: " + r90 + " relW : " + relativeW + " relH: " + relativeH +
					    " scaW: " + scalX + " scaH: " + scalY);
			
            return true;
        }
        /// <summary>
        /// Walks from ARCameraTransform to its Camera child and then to BackgroundPlane, and
        /// returns that material's main texture; any missing link gives null.
        /// </summary>
        private Texture2D FindOriginalBGTex()
        {
            Transform arCamTrans = QCARManager.Instance.ARCameraTransform;

            if (arCamTrans == null)
                return null;

            Transform qCamTrans = arCamTrans.FindChild("Camera");
            if (qCamTrans == null)
                return null;

            Transform bgTrans = qCamTrans.FindChild("BackgroundPlane");
            if (bgTrans == null)
                return null;

            Renderer renderer = bgTrans.GetComponent<Renderer>();
            if (renderer == null)
                return null;

            Material mat = renderer.material;
            if (mat == null)
                return null;

            return (mat.mainTexture as Texture2D);
        }
        private void SetDrawVideoBackground(bool toState)
        {
		
        }
	
        private Texture2D FindCurrentVideoBackgroundTexture()
        {
            return QCARRenderer.Instance.VideoBackgroundTexture;
        }
        /// <summary>
        /// A null texture maps to -1.
        /// </summary>
        private int GetNativeTextureID(Texture fromTex)
        {
            if (fromTex != null)
                return fromTex.GetNativeTextureID();
            return -1;
        }
    }
}
