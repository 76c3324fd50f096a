/*
 * Runs application startup as one coroutine that yields each frame while it waits. It shows a
 * splash made of its own camera and GUITexture. It creates the helper objects if they are missing,
 * waits for the Coherent installer, and creates the UI view. Once that document is ready it loads
 * the preloader page, then refreshes and downloads landing pages with retries. Next it unloads
 * unused assets and additively loads the next level. It waits for the preload lock to clear, then
 * shows the landing page and removes the splash. Handlers registered on
 * ARPCoherentControllerManager share state with the coroutine through preloadPageLocked and
 * splashGO.
 */
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using Zenvoro.Content.Cache;

namespace Zenvoro.Content.ARP
{
	public class SetupController : MonoBehaviour
	{

		public CoherentInstaller CUIInstaller;
		public CoherentUIView CoherentPrefab;
		/// <summary>
		/// When empty, the level at build index loadedLevel + 1 is loaded instead.
		/// </summary>
		public string CustomNextLevelName;

		/// <summary>
		/// Set and cleared by lock and unlock requests from the preloader page. The landing page is
		/// not set until this is false.
		/// </summary>
		private bool preloadPageLocked = false;

		private event Action<belmevel.Internal.ILandingPageDLOp> pageDownloadOpStarted;
		/// <summary>
		/// Raised with the LandingPageDLOp just before its download loop starts. Subscribe and
		/// unsubscribe run under lock(this).
		/// </summary>
		public event Action<belmevel.Internal.ILandingPageDLOp> PageDownloadOpStartedEvent {
			add {
				lock(this) { pageDownloadOpStarted += value; }
			}
			remove {
				lock(this) { pageDownloadOpStarted -= value; }
			}
		}
		private event Action<belmevel.Internal.ILandingPageDLOp> pageDownloadOpFinished;
		/// <summary>
		/// Raised with the same op once its loop has ended, before its Error is checked.
		/// </summary>
		public event Action<belmevel.Internal.ILandingPageDLOp> PageDownloadOpFinishedEvent {
			add {
				lock(this) { pageDownloadOpFinished += value; }
			}
			remove {
				lock(this) { pageDownloadOpFinished -= value; }
			}
		}

		/// <summary>
		/// Seconds between retry passes in RequestAndDownloadLandingPages. A value of zero or less
		/// makes WaitForDelay finish at once.
		/// </summary>
		public float RetryRefreshDuration = 1f;
		

		/// <summary>
		/// Root of the splash camera and texture. It can be destroyed by a hide request from the
		/// UI, after the 2-second delay, or once the landing page loads, whichever comes first.
		/// </summary>
		private GameObject splashGO;

		void Start()
		{
			StartCoroutine(SetupLogic());
		}

		IEnumerator SetupLogic() {

			belmevel.Internal.BelmevelResources eRes = (belmevel.Internal.BelmevelResources)belmevel.Internal.BelmevelResources.SharedInstance;

			string splashTexPath = null;
			this.splashGO = new GameObject("Splash");
			UnityEngine.Texture2D splashTex = eRes.GenerateSplashTex();

			// The PNG copy is only used to pass the splash to the UI as a file URL. On failure
			// splashTexPath stays null and no URL is sent.
			try {
				if(File.Exists(eRes.CustomSplashTexPath))
					File.Delete(eRes.CustomSplashTexPath);
				Directory.CreateDirectory(Path.GetDirectoryName(eRes.CustomSplashTexPath));
				File.WriteAllBytes(eRes.CustomSplashTexPath, splashTex.EncodeToPNG());
				splashTexPath = eRes.CustomSplashTexPath;
			} catch(Exception e) {
				Debug.LogWarning("Failed to save splash tex: " + e.Message);
				splashTexPath = null;
			}

			Camera camObj = new GameObject("Cam").AddComponent<Camera>();
			// A high depth makes this camera render after, and so on top of, cameras with lower
			// depth.
			camObj.depth = 999;
			camObj.backgroundColor = Color.black;
			camObj.transform.parent = this.splashGO.transform;
			camObj.gameObject.AddComponent<GUILayer>();

			GUITexture splashRenderer = new GameObject("Tex").AddComponent<GUITexture>();
			splashRenderer.transform.parent = this.splashGO.transform;
			splashRenderer.color = Color.gray;
			splashRenderer.texture = splashTex;
			// GUITexture positions are in viewport space, so 0.5, 0.5 centres the texture.
			splashRenderer.transform.localPosition = new Vector3(0.5f, 0.5f, 0);

			// Configure resolver to select the bridge for remote urls when downloading and caching data
			DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<UniWebBridge>());

			// Each helper object is created only when the scene has none, so none is ever
			// duplicated.
			if(FindObjectOfType<SceneEventBroadcaster>() == null) {
				GameObject dgo = new GameObject("SceneEventBroadcaster", typeof(SceneEventBroadcaster));
				Debug.Log("SetupController: Created SceneEventBroadcaster", dgo);
			}

			ARPAlertBridgeManager.InitSharedInstance();

			if(FindObjectOfType<belmevel.Internal.JSMessageBridgeBehaviour>() == null) {
				GameObject dgo = new GameObject("JSMessageBridgeBehaviour", typeof(belmevel.Internal.JSMessageBridgeBehaviour));
				Debug.Log("SetupController: Created JSMessageBridgeBehaviour", dgo);
			}

			if(FindObjectOfType<belmevel.Internal.CoherentFSVideoPatch>() == null) {
				GameObject dgo = new GameObject("CoherentFSVideoPatch", typeof(belmevel.Internal.CoherentFSVideoPatch));
				Debug.Log("SetupController: Created CoherentFSVideoPatch", dgo);
			}

			// Deletes old cache folders under temporaryCachePath. A failure is only logged and
			// startup continues.
			try {
				string oldChannelDir = Path.Combine(Application.temporaryCachePath, "belmevel/channel");
				string oldSceneDir = Path.Combine(Application.temporaryCachePath, "belmevel/arp");
				if(Directory.Exists(oldChannelDir)) {
					Directory.Delete(oldChannelDir, true);
				}
				if(Directory.Exists(oldSceneDir)) {
					Directory.Delete(oldSceneDir, true);
				}
			} catch(Exception e) {
				Debug.LogWarning("Failed to remove previous directories: " + e.Message);
			}

			// ***** Wait for the install process to finish if required

			bool installFinished = false;
			// Ignores its arguments, so a skipped or failed install also ends the wait.
			CoherentInstallCompleteDelegate installCompleteHandler = delegate(string cb_installDir, bool cb_skipped, string cb_error) {
				installFinished = true;
			};

			// Set before StartInstall so the installer uses this folder.
			CUIInstaller.CustomInstallDir = string.Format("{0}/uiinstall/uiresources", Application.temporaryCachePath);
			CUIInstaller.CoherentInstallCompleteEvent += installCompleteHandler;
			CUIInstaller.StartInstall(false);

			// Has no timeout. Startup stops here until the installer raises its completion event.
			while(!installFinished)
				yield return false;

			CUIInstaller.CoherentInstallCompleteEvent -= installCompleteHandler;
			eRes.CoherentRootDirectory = CUIInstaller.InstallDir;

			// Patch the page URL replacing the "coui://uiresources" prefix with a file:// URL to the actual install dir
			string origURL = CoherentPrefab.Page;
			string parsedUrl = null;
			if(!string.IsNullOrEmpty(origURL) && origURL.StartsWith("coui://uiresources")) {
				string installDir = Path.GetFullPath(CUIInstaller.InstallDir);
				parsedUrl = "file://" + installDir + origURL.Substring(18);
			}

			 // ***** Create the Coherent view and initialize it

			// Instantiate the Coherent prefab
			CoherentUIView uiView = Instantiate(CoherentPrefab) as CoherentUIView;
			uiView.name = CoherentPrefab.name; // This removes the automatic (Clone) suffix
			if(!string.IsNullOrEmpty(parsedUrl))
				uiView.Page = parsedUrl;

			// Replaces camera-derived dimensions with the resolution reported for the device.
			Resolution newRes = Brilarex.Utils.DeviceInfoBridgeManager.SharedInstance.GetScreenResolution();
			if(uiView.UseCameraDimensions) {
				uiView.UseCameraDimensions = false;
				uiView.Width = newRes.width;
				uiView.Height = newRes.height;
			}

			if(Application.isEditor) {
				// In the editor only, the very high depth draws the view over every other camera.
				uiView.GetComponent<Camera>().depth = 9999999f;
			}

			// Initialize ARPCoherentControllerManager with a bridge
			ARPCoherentControllerManager.SetCoherentBridge(Coherent.CoherentBridgeManager.BridgeFor(uiView));

			// The bridge must be set above before this wait can end. There is no timeout.
			while(!ARPCoherentControllerManager.SharedInstance.DocumentReady)
				yield return false;

			// Hook for player interaction
			ARPCoherentControllerManager.SharedInstance.OpenUrlRequestEvent += delegate(string url, bool external) {
				// The external flag is ignored: every requested URL is opened outside the app.
				belmevel.Internal.BelmevelResources.SharedInstance.Browser.LaunchURLExternally(url);
			};

			if(FindObjectOfType<ARPAppDiagnosticsBehaviour>() == null) {
				GameObject dgo = new GameObject("ARPAppDiagnosticsBehaviour", typeof(ARPAppDiagnosticsBehaviour));
				Debug.Log("SetupController: Created ARPAppDiagnosticsBehaviour", dgo);
			}

			// Lets the UI remove the splash early. This is unsubscribed at the end of startup.
			ARPCoherentControllerManager.SharedInstance.HideInitialSplashEvent += OnHideSplashRequest;

			string preLandPath;
			// A custom pre-landing page takes priority over the default.
			if(eRes.HasCustomPreLandingPageUI)
				preLandPath = eRes.CustomPreLandingPageUIPath;
			else
				preLandPath = eRes.DefaultPreLandingPageUIPath;

			bool preloadPageLoaded = false;
			PreloadPageLoadedDelegate preloadCB = delegate() {
				preloadPageLoaded = true;
			};

			ARPCoherentControllerManager.SharedInstance.PreloadPageLoadedEvent += preloadCB;
			ARPCoherentControllerManager.SharedInstance.PreloadPageLockRequestEvent += OnLockPreloadPageRequest;
			ARPCoherentControllerManager.SharedInstance.PreloadPageUnlockRequestEvent += OnUnlockPreloadPageRequest;
			ARPCoherentControllerManager.SharedInstance.SetPreloaderPageURL("file://" + preLandPath);

			// Waits at most 5 real-time seconds for the preloader page. After that, startup
			// continues even if the page has not loaded.
			float preloadCapTime = Time.realtimeSinceStartup + 5f;
			while(!preloadPageLoaded && Time.realtimeSinceStartup < preloadCapTime)
				yield return false;

			ARPCoherentControllerManager.SharedInstance.PreloadPageLoadedEvent -= preloadCB;

			if(!string.IsNullOrEmpty(splashTexPath)) {
				// Sent only if the splash PNG was saved. The path is URI-escaped.
				ARPCoherentControllerManager.SharedInstance.NotifySplashTexURL("file://" + Uri.EscapeUriString(splashTexPath));
			}

			// Starts a timed destroy. The zero-delay call after the landing page loads may remove
			// the splash sooner.
			DestroyGOAfterDelay(this.splashGO, 2f);
		
			IEnumerator downloadPagesOp = this.RequestAndDownloadLandingPages(eRes);
			// Steps the nested enumerator by hand, one frame per step. The values it yields are
			// discarded.
			while(downloadPagesOp.MoveNext()) {
				yield return false;
			}

			AsyncOperation resUnloadOp = Resources.UnloadUnusedAssets();
			// Waits for the unload to finish before loading the next level.
			while(!resUnloadOp.isDone) {
				yield return false;
			}

			// Load the next level
			if(!string.IsNullOrEmpty(this.CustomNextLevelName)) {
				Application.LoadLevelAdditive(this.CustomNextLevelName);
			} else {
				Application.LoadLevelAdditive(Application.loadedLevel + 1);
			}

			// Wait one frame after LoadLevelAdditive
			yield return false;

			// Runs one frame after the additive load, so objects in the new level exist. This
			// relies on a broadcaster being present; if none is found the call throws.
			FindObjectOfType<SceneEventBroadcaster>().RefreshListeners();

			// Wait until the preload page is unlocked
			while(preloadPageLocked) {
				// The UI can hold the preloader page here for as long as it needs.
				yield return false;
			}

			// Lock handlers are removed only after the wait, so a lock that arrives during it
			// still counts.
			ARPCoherentControllerManager.SharedInstance.PreloadPageLockRequestEvent -= OnLockPreloadPageRequest;
			ARPCoherentControllerManager.SharedInstance.PreloadPageUnlockRequestEvent -= OnUnlockPreloadPageRequest;

			string landingPath;
			if(eRes.HasCustomLandingPageUI)
				landingPath = eRes.CustomLandingPageUIPath;
			else
				landingPath = eRes.DefaultLandingPageUIPath;

			bool landingPageLoaded = false;
			LandingPageLoadedDelegate landingLoadCB = delegate() {
				landingPageLoaded = true;
			};

			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent += landingLoadCB;
			// Must be set after the preload lock clears. This wait has no timeout.
			ARPCoherentControllerManager.SharedInstance.SetLandingPageURL("file://" + landingPath);

			while(!landingPageLoaded)
				yield return false;

			ARPCoherentControllerManager.SharedInstance.LandingPageLoadedEvent -= landingLoadCB;
			// Zero delay destroys the splash at once, if it still exists.
			DestroyGOAfterDelay(this.splashGO, 0f);
		
			ARPCoherentControllerManager.SharedInstance.HideInitialSplashEvent -= OnHideSplashRequest;
		}

		/// <summary>
		/// Loops until a pass breaks out. A pass can end three ways. A failed refresh breaks only
		/// if a landing page already exists; otherwise it retries. A successful refresh breaks once
		/// a landing page exists. In any other case the pass waits RetryRefreshDuration and
		/// retries. Analytics are initialised exactly once.
		/// </summary>
		IEnumerator RequestAndDownloadLandingPages(belmevel.Internal.BelmevelResources eRes) {

			// Cycle at least once through the contents
			bool refreshSuccess;
			// Declared outside the loop so values from the last pass reach the InitAnalytics call
			// after it.
			bool analyticsInited;
			AnalyticsConfig[] cACfgs;
			AnalyticsConfig[] eACfgs;

			while(true) {
				refreshSuccess = false;
				analyticsInited = false;
				cACfgs = null;
				eACfgs = null;

				// Initialize request for landing page updates
				bool landingPageDlRequired = !eRes.HasDefaultLandingPageUI && !eRes.HasCustomLandingPageUI;
				
				// A fresh delay is made each pass. Its body, and so its deadline, starts only on
				// the first MoveNext, so the wait is measured from the retry point.
				IEnumerator refreshDelayOp = this.WaitForDelay(this.RetryRefreshDuration);
				belmevel.Internal.LandingPageRefreshOp refreshOp = new belmevel.Internal.LandingPageRefreshOp(belmevel.Internal.ARPAuthHelper.AuthPrefs);

				ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessStarted();
				while(refreshOp.MoveNext()) {
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessProgress(refreshOp.Progress);
					yield return false;
				}

				// A refresh fails only when the op ends with an exception.
				refreshSuccess = refreshOp.Exception == null;
				if(!refreshSuccess) {

					if(!landingPageDlRequired) {
						// A landing page is already on disk, so startup goes on without new data.
						// Analytics are set up after the loop using the previous configs.
						ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessSuccess(false);
						break;
					}

					// With no landing page available, failure always leads to another pass.
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessFailed("Failed to connect to server.");

					while(refreshDelayOp.MoveNext()) {
						yield return false;
					}

					continue;
				}

				cACfgs = refreshOp.ClientAnalyticConfigs;
				eACfgs = refreshOp.BelmevelAnalyticConfigs;
				// Analytics are initialised with the server configs as soon as a refresh succeeds.
				InitAnalytics(cACfgs, eACfgs, refreshSuccess);
				analyticsInited = true;

				// A download is required but the server supplied no landing info, so the pass is
				// retried.
				if(landingPageDlRequired && refreshOp.LandingPageCacheInfo == null) {
					ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessFailed("Failed to get latest ui from server");
						
					while(refreshDelayOp.MoveNext()) {
						yield return false;
					}

					continue;
				}

				if(refreshOp.ShouldClearCustomPrelandingPage)
					eRes.PageDB.ClearPreLandingPageFiles();

				if(refreshOp.ShouldClearCustomLandingPage)
					eRes.PageDB.ClearLandingPageFiles();

				belmevel.Internal.BelmevelPageCacheInfo landingInfo = refreshOp.LandingPageCacheInfo;
				belmevel.Internal.BelmevelPageCacheInfo prelandingInfo = refreshOp.PrelandingPageCacheInfo;
				// A download is skipped when both infos are null, or when every info given is up
				// to date. For example, an up-to-date landingInfo with a null prelandingInfo
				// leaves allUpToDate true, so nothing is downloaded.
				bool downloadRequired = true;

				if(downloadRequired && landingInfo == null && prelandingInfo == null)
					downloadRequired = false;

				if(downloadRequired) {

					bool allUpToDate = true;
					if(landingInfo != null && !eRes.LandingPageIsUpToDate(landingInfo)) {
						allUpToDate = false;
					}
					// Skipped once allUpToDate is already false.
					if(allUpToDate && prelandingInfo != null && !eRes.PreLandingPageIsUpToDate(prelandingInfo)) {
						allUpToDate = false;
					}
					
					if(allUpToDate)
						downloadRequired = false;
				}

				ARPCoherentControllerManager.SharedInstance.NotifyPageRequestProcessSuccess(downloadRequired);

				if(downloadRequired) {
						
					belmevel.Internal.LandingPageDLOp dlOp = new belmevel.Internal.LandingPageDLOp(eRes.PageDB, prelandingInfo, landingInfo);
					if(pageDownloadOpStarted != null)
						pageDownloadOpStarted(dlOp);
						
					ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessStarted();
					while(dlOp.MoveNext()) {
						ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessProgress(dlOp.Progress);
						yield return false;
					}
						
					if(pageDownloadOpFinished != null)
						pageDownloadOpFinished(dlOp);
					
					// A download error is reported, but it does not trigger a retry by itself.
					// Only a missing landing page does.
					if(!string.IsNullOrEmpty(dlOp.Error)) {
						ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessFailed(dlOp.Error);
					} else {
						ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessSuccess();
					}
				}
					
				// All went well. If no landing page UI is available then download is required
				if(!landingPageDlRequired || eRes.HasCustomLandingPageUI)
					break;
			
				// Landing page UI was not downloaded. Continue the retry cycle
				ARPCoherentControllerManager.SharedInstance.NotifyPageDownloadProcessFailed("Failed to download latest ui from server");
					
				// Reached only when no landing page existed before and the pass still left no
				// custom landing page. The pass waits, then retries.
				while(refreshDelayOp.MoveNext()) {
					yield return false;
				}
			}

			// False only after the early break on a failed refresh. In that case refreshSuccess is
			// false, so previously stored configs are preferred.
			if(!analyticsInited) {
				InitAnalytics(cACfgs, eACfgs, refreshSuccess);
			}
		}

		void DestroyGOAfterDelay(GameObject go, float delay) {
			// Unity's null check also treats an object that has already been destroyed as null.
			if(go == null)
				return;

			if(delay > 0f)
				StartCoroutine(PerformDestroyGOAfterDelay(go, delay));
			else
				PerformDestroyObject(go, true);
		}

		IEnumerator PerformDestroyGOAfterDelay(GameObject go, float delay) {
			yield return new WaitForSeconds(delay);
			// Checked again because the splash may have been destroyed during the wait.
			if(go != null)
				PerformDestroyObject(go, true);
		}

		void PerformDestroyObject(UnityEngine.Object obj, bool unloadUnusedResources) {
			if(obj != null) {
				// Each destroy is followed by an unused-asset unload that is not waited on.
				Destroy(obj);
				if(unloadUnusedResources)
					Resources.UnloadUnusedAssets();
			}
		}

		IEnumerator WaitForDelay(float delay) {
			if(delay <= 0f)
				yield break;

			// Uses real time, so a changed Time.timeScale does not stretch the wait.
			float tmpTime = Time.realtimeSinceStartup + delay;
			while(Time.realtimeSinceStartup < tmpTime) {
				yield return false;
			}
		}

		/// <summary>
		/// Does the same steps for client and Belmevel configs. An empty or null set becomes the
		/// previously stored configs, but only when the refresh failed. Otherwise, or if nothing
		/// was stored, it becomes the defaults. In a non-empty set, each config without a checklist
		/// gets the default checklist. Loggers are then initialised and a session is started.
		/// </summary>
		void InitAnalytics(AnalyticsConfig[] cACfgs, AnalyticsConfig[] eACfgs, bool refreshSuccess) {

			// Client analytics check
			if(cACfgs == null || cACfgs.Length == 0) {
				cACfgs = (!refreshSuccess) ? ARPlatformAnalytics.SharedInstance.GetPreviousClientAnalyticConfigs() : null;

				if(cACfgs == null) {
					cACfgs = ARPlatformAnalytics.SharedInstance.GetDefaultClientAnalyticConfigs(true);
				}
			} else {
				foreach(AnalyticsConfig cfg in cACfgs) {
					if(cfg.Checklist == null)
						cfg.Checklist = ARPlatformAnalytics.SharedInstance.GetDefaultClientAnalyticChecklist();
				}
			}

			// Belmevel analytics check
			if(eACfgs == null || eACfgs.Length == 0) {
				eACfgs = (!refreshSuccess) ? ARPlatformAnalytics.SharedInstance.GetPreviousBelmevelAnalyticConfigs() : null;
				if(eACfgs == null) {
					eACfgs = ARPlatformAnalytics.SharedInstance.GetDefaultBelmevelAnalyticConfigs(true);
				}
			} else {
				foreach(AnalyticsConfig cfg in eACfgs) {
					if(cfg.Checklist == null)
						cfg.Checklist = ARPlatformAnalytics.SharedInstance.GetDefaultBelmevelAnalyticChecklist();
				}
			}

			ARPlatformAnalytics.SharedInstance.InitLoggers(cACfgs, eACfgs);
			ARPlatformAnalytics.SharedInstance.StartSession();
		}
	
		void OnHideSplashRequest() {
			DestroyGOAfterDelay(this.splashGO, 0f);
		}

		void OnLockPreloadPageRequest() {
			this.preloadPageLocked = true;
		}
		void OnUnlockPreloadPageRequest() {
			this.preloadPageLocked = false;
		}

	}
}
