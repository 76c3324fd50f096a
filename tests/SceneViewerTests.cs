// Issue 8: the viewer a scene asks for, switched by SceneViewerManager; Vuforia targets tracked from console lines.
using System.Collections;
using System.IO;
using belmevel.Internal;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class SceneViewerTests
	{
		private SceneViewerManager manager;
		private ISceneViewer switched;
		private ViewerErrorCode? failed;
		private RuntimePlatform platform;
		private StringWriter page;

		[QnDSetup]
		public void Setup()
		{
			platform = Engine.Platform;
			manager = new GameObject("Viewers").AddComponent<SceneViewerManager>();
			manager.ViewerSwitchedEvent += (viewer) => switched = viewer;
			manager.ViewerSwitchFailedEvent += (viewer, error, msg) => failed = error;
		}

		[QnDTearDown]
		public void TearDown()
		{
			ConsoleInput.Output = null;
			Engine.Platform = platform;
			manager.ResetViewers();
			Engine.StepUntil(() => !manager.IsSwitchingViewer, 5f);
		}

		/// <summary>The page (played on the console) and the message bridge, as the app has them.</summary>
		private IEnumerator OpenPage()
		{
			page = new StringWriter();
			ConsoleInput.Output = page;
			PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
			CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
			view.Page = "coui://uiresources/platform.html";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
			yield return Until("FinishLoad");
			ConsoleInput.Type("DocumentReady");
			new GameObject("JSMessageBridge").AddComponent<JSMessageBridgeBehaviour>();
		}

		private IEnumerator Until(string printed)
		{
			while (!page.ToString().Contains(printed))
			{
				yield return null;
			}
		}

		private IEnumerator SwitchTo(IViewConfig config)
		{
			Assert.True(manager.SwitchAndLoadViewer(config));
			while (manager.IsSwitchingViewer)
			{
				yield return null;
			}
		}

		/// Vuforia refuses to start without the app's licence key (the repository has none): the scene's switch to its
		/// Vuforia viewer fails with that error instead of waiting forever, and a target is never tracked.
		[QnDTest]
		public IEnumerator VuforiaSceneFailsItsSwitchWithoutALicenceKey()
		{
			yield return OpenPage();
			BelmevelResources.DestroySharedInstance();
			Object.Destroy(manager.gameObject);
			Zenvoro.Player.Program.RegisterLevels();
			Application.LoadLevelAdditive("Main");
			yield return null;
			ChannelSequenceBehaviour channels = Object.FindObjectOfType<ChannelSequenceBehaviour>();
			manager = Object.FindObjectOfType<SceneViewerManager>();
			manager.ViewerSwitchFailedEvent += (viewer, error, msg) => failed = error;
			ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
			sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f1", ItemType = ARPFileDBEntryType.Zip, Path = Application.dataPath + "/Tests/Zenvoro/Data/I/ARP/marker" });
			sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m1", IsOverride = true, FileIDs = new[] { "f1" } });
			sync.SceneBridge.Save(new SceneDBEntry { ID = "marker", Name = "Marker", ManifestID = "m1" });
			ChannelDBEntry channel = new ChannelDBEntry { ID = "c1", Name = "Channel", SceneIDs = new[] { "marker" } };
			sync.ChannelBridge.Save(channel);
			channels.StartLoadingChannelRequest(channel);
			channels.StartLoadingARPContentsRequest("marker");
			while (failed == null)
			{
				yield return null;
			}
			Assert.AreEqual(ViewerErrorCode.Init_LicenceKeyMissing, failed);
			ConsoleInput.Type("track stones");
			yield return null;
			Assert.Null(ARPQCARBridge.SharedInstance.CurrentTrackingTarget);
		}

		[QnDTest]
		public IEnumerator StandardCameraMovesOnRequestAndReportsItsBearing()
		{
			yield return OpenPage();

			TransformConfig transform = new TransformConfig();
			transform.Position = new Vector3(0f, 1.5f, 0f);
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Cam";
			config.ShouldGenerateCamera = true;
			config.ComponentConfigs = new IComponentConfig[] { transform, new CompassConfig() };
			yield return SwitchTo(config);
			Assert.IsInstanceOf<ISceneViewer_StandardCamera>(switched);

			ConsoleInput.Type("compass 45");
			ConsoleInput.Type("InteractionReqP2 Cam Viewer SetCameraPosition 3 4");
			yield return Until("\"Viewer_Bearing\":45");
			Assert.AreEqual(new Vector3(3f, 1.5f, 4f), GameObject.Find("SceneViewer_StandardCamera-Cam").transform.position);
		}
	}
}
