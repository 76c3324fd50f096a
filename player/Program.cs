// The start program: Unity's part of the AR player. It registers the two levels as the scene files held them
// (objects, their components and inspector fields), loads level 0 and runs the engine stand-in's frame loop until
// standard input closes or the app quits.
using System.IO;
using System.IO.Compression;
using System.Threading;
using Brilarex.Utils;
using UnityEngine;
using belmevel.Internal;
using Zenvoro.AR;
using Zenvoro.AR.QCAR;
using Zenvoro.Coherent;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace Zenvoro.Player {

	public static class Program {
		public const string ShellPage = "coui://uiresources/platform.html";

		public static int Main(string[] args) {
			if (!PlayerPrefs.HasKey("CoherentUIResources")) PlayerPrefs.SetString("CoherentUIResources", "uiresources");
			if (Application.platform == RuntimePlatform.Android) PackUIResources();
			RegisterLevels();
			Application.LoadLevel(0);
			ConsoleInput.ReadStandardInput();
			while (!Engine.QuitRequested && !ConsoleInput.Idle) {
				Engine.Step();
				Thread.Sleep(15);
			}
			PlayerPrefs.Save();
			return 0;
		}

		/// <summary>The Android build's part: the UI resources go into the app as StreamingAssets/uiresources.zip.</summary>
		public static void PackUIResources() {
			string zip = Application.streamingAssetsPath + "/uiresources.zip";
			Directory.CreateDirectory(Application.streamingAssetsPath);
			File.Delete(zip);
			ZipFile.CreateFromDirectory(Path.Combine(Application.dataPath, PlayerPrefs.GetString("CoherentUIResources")), zip);
		}

		public static void RegisterLevels() {
			Engine.RegisterLevel("Setup", BuildSetup);
			Engine.RegisterLevel("Main", BuildMain);
		}

		static void BuildSetup() {
			GameObject prefab = Inactive("PlatformView");
			prefab.AddComponent<Camera>();
			prefab.AddComponent<CoherentUIView>().Page = ShellPage;
			Engine.MakePrefab(prefab);
			prefab.SetActive(true);

			GameObject setup = Inactive("Setup");
			SetupController controller = setup.AddComponent<SetupController>();
			controller.CUIInstaller = setup.AddComponent<CoherentInstaller>();
			controller.CoherentPrefab = prefab.GetComponent<CoherentUIView>();
			setup.SetActive(true);
		}

		static void BuildMain() {
			GameObject viewers = Inactive("SceneViewerManager");
			SceneViewerManager viewerManager = viewers.AddComponent<SceneViewerManager>();
			viewers.AddComponent<ARPSceneViewerEventHandlerBehaviour>().ViewerManager = viewerManager;

			GameObject channels = Inactive("ChannelSequence");
			ChannelSequenceBehaviour channelSequence = channels.AddComponent<ChannelSequenceBehaviour>();
			channelSequence.ViewerManager = viewerManager;

			GameObject app = Inactive("AppSequence");
			AppSequenceBehaviour appSequence = app.AddComponent<AppSequenceBehaviour>();
			appSequence.ContentController = channelSequence;
			app.AddComponent<ChannelListBridgeBehaviour>();
			app.AddComponent<SyncMessageHandlerBehaviour>().AppSequenceMgr = appSequence;
			app.AddComponent<AnalyticsMessageHandlerBehaviour>();
			app.AddComponent<MixpanelPushBehaviour>();
			app.AddComponent<DeviceSleepBehaviour>().ViewManager = viewerManager;
			app.AddComponent<ZenvoroCoherentAppListener>();
			app.AddComponent<SystemDialogBehaviour>();
			app.AddComponent<CameraAccessBehaviour>();

			GameObject screenShot = Inactive("ScreenShot");
			screenShot.AddComponent<ScreenShotBridge>().ScreenShotCaptureBhvr = screenShot.AddComponent<ScreenShotBehaviour>();

			GameObject modules = Inactive("ARModuleManager");
			modules.AddComponent<QCARModuleManagerBridge>().ModuleManager = modules.AddComponent<ARModuleManager>();

			// the model that a scene's asset bundle names (see the engine stand-in's AssetBundle)
			Engine.MakePrefab(new GameObject("crate"));

			foreach (GameObject go in new[] { viewers, channels, app, screenShot, modules }) go.SetActive(true);
		}

		// Scene objects are built inactive and woken once their fields are set, as a loaded scene is
		static GameObject Inactive(string name) {
			var go = new GameObject(name);
			go.SetActive(false);
			return go;
		}
	}
}
