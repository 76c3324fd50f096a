// The start program: Unity's part of the AR player. It registers the two levels as the scene files held them
// (objects, their components by class name and their inspector fields, so a component joins once its class is in
// the build), loads level 0 and runs the engine stand-in's frame loop until standard input closes or the app quits.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using UnityEngine;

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
			if (File.Exists(zip)) return;
			Directory.CreateDirectory(Application.streamingAssetsPath);
			ZipFile.CreateFromDirectory(Path.Combine(Application.dataPath, PlayerPrefs.GetString("CoherentUIResources")), zip);
		}

		public static void RegisterLevels() {
			Engine.RegisterLevel("Setup", BuildSetup);
			Engine.RegisterLevel("Main", BuildMain);
		}

		static void BuildSetup() {
			GameObject prefab = Inactive("PlatformView");
			prefab.AddComponent<Camera>();
			Set(Add(prefab, "CoherentUIView"), "Page", ShellPage);
			Engine.MakePrefab(prefab);
			Activate(prefab);

			GameObject setup = Inactive("Setup");
			Component installer = Add(setup, "Zenvoro.Content.CoherentInstaller");
			Component controller = Add(setup, "Zenvoro.Content.ARP.SetupController");
			Set(controller, "CUIInstaller", installer);
			Set(controller, "CoherentPrefab", prefab.GetComponent("CoherentUIView"));
			Activate(setup);
		}

		static void BuildMain() {
			GameObject channels = Inactive("ChannelSequence");
			Component channelSequence = Add(channels, "Zenvoro.Content.ARP.ChannelSequenceBehaviour");

			GameObject viewers = Inactive("SceneViewerManager");
			Component viewerManager = Add(viewers, "Zenvoro.Content.ARP.SceneViewerManager");
			Set(Add(viewers, "Zenvoro.Content.ARP.ARPSceneViewerEventHandlerBehaviour"), "ViewerManager", viewerManager);
			Set(channelSequence, "ViewerManager", viewerManager);

			GameObject app = Inactive("AppSequence");
			Component appSequence = Add(app, "Zenvoro.Content.ARP.AppSequenceBehaviour");
			Set(appSequence, "ContentController", channelSequence);
			Type listBridge = ZenvoroTypes().FirstOrDefault(t => !t.IsAbstract && typeof(MonoBehaviour).IsAssignableFrom(t) && t.GetInterfaces().Any(i => i.Name == "IChannelListBridge"));
			if (listBridge != null) app.AddComponent(listBridge); else Debug.LogWarning("Player: no IChannelListBridge component in the build yet");
			Set(Add(app, "Zenvoro.Content.ARP.SyncMessageHandlerBehaviour"), "AppSequenceMgr", appSequence);
			Add(app, "belmevel.Internal.AnalyticsMessageHandlerBehaviour");
			Add(app, "belmevel.Internal.MixpanelPushBehaviour");
			Set(Add(app, "belmevel.Internal.DeviceSleepBehaviour"), "ViewManager", viewerManager);
			Add(app, "Zenvoro.Coherent.ZenvoroCoherentAppListener");
			Add(app, "Brilarex.Utils.SystemDialogBehaviour");
			Add(app, "Brilarex.Utils.CameraAccessBehaviour");

			GameObject screenShot = Inactive("ScreenShot");
			Set(Add(screenShot, "Zenvoro.Content.ARP.ScreenShotBridge"), "ScreenShotCaptureBhvr", Add(screenShot, "ScreenShotBehaviour"));

			foreach (GameObject go in new[] { channels, viewers, app, screenShot }) Activate(go);
		}

		// Scene objects are built inactive and woken once their fields are set, as a loaded scene is
		static GameObject Inactive(string name) {
			var go = new GameObject(name);
			go.SetActive(false);
			return go;
		}

		static void Activate(GameObject go) { go.SetActive(true); }

		static Type[] ZenvoroTypes() { return typeof(Zenvoro.Coherent.ZenvoroCoherentUtils).Assembly.GetTypes(); }

		static Component Add(GameObject go, string className) {
			Type t = ZenvoroTypes().FirstOrDefault(x => x.FullName == className || x.Name == className) ?? Type.GetType(className + ", Stubs");
			if (t == null) {
				Debug.LogWarning("Player: " + className + " is not in the build yet");
				return null;
			}
			return go.AddComponent(t);
		}

		static void Set(Component c, string member, object value) {
			if (c == null || value == null) return;
			var f = c.GetType().GetField(member);
			if (f != null) f.SetValue(c, value);
			else c.GetType().GetProperty(member).SetValue(c, value);
		}
	}
}
