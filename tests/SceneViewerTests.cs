// The viewer a scene asks for, switched by SceneViewerManager; Vuforia targets tracked from console
// lines, behind the licence check (a test's own call holds the key).
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using belmevel.Internal;
using NUnit.Framework;
using UnityEngine;
using Vuforia;
using Zenvoro.AR.QCAR;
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
		private ChannelSequenceBehaviour channels;

		/// <summary>
		/// Application.dataPath is the tests folder, so the marker scene files come from test data.
		/// </summary>
		private static string Marker { get { return Application.dataPath + "/Tests/Zenvoro/Data/I/ARP/marker"; } }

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
			// Cleared so a later test starts without the licence key.
			QCARUnity.KeyHeldForTests = false;
			// Clears the loggers the tracking test set up.
			ARPlatformAnalytics.SharedInstance.InitLoggers(null, null);
			Engine.Platform = platform;
			manager.ResetViewers();
			// Viewers are reset and the switch left to finish, up to the 5f limit, before Vuforia
			// is torn down.
			Engine.StepUntil(() => !manager.IsSwitchingViewer, 5f);
			QCARHelper.AttemptToDestroy();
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
			// FinishLoad is awaited before DocumentReady is typed, and the message bridge is added
			// only after that.
			yield return Until("FinishLoad");
			ConsoleInput.Type("DocumentReady");
			new GameObject("JSMessageBridge").AddComponent<JSMessageBridgeBehaviour>();
		}

		private IEnumerator Until(string printed)
		{
			// Searches the whole page text, which this fixture never clears: a match printed
			// earlier in the test still counts.
			while (!page.ToString().Contains(printed))
			{
				yield return null;
			}
		}

		/// A line from the page or the device, taken in the next frame.
		private IEnumerator Type(string line)
		{
			ConsoleInput.Type(line);
			yield return null;
		}

		private IEnumerator SwitchTo(IViewConfig config)
		{
			// The switch must be accepted before its end is waited for.
			Assert.True(manager.SwitchAndLoadViewer(config));
			while (manager.IsSwitchingViewer)
			{
				yield return null;
			}
		}

		/// The Main level (as the start program builds it) with the page, and a loaded channel of one scene "marker" whose
		/// files are in the folder dir (its manifest names the Vuforia viewer): the scene starts loading.
		private IEnumerator LoadMarkerScene(string dir)
		{
			yield return OpenPage();
			// Destroyed so the Main level builds its own shared resources.
			BelmevelResources.DestroySharedInstance();
			// Setup's manager is destroyed so FindObjectOfType below finds the Main level's, and
			// the handlers go on that one; otherwise switched and failed would never be set.
			Object.Destroy(manager.gameObject);
			Zenvoro.Player.Program.RegisterLevels();
			Application.LoadLevelAdditive("Main");
			// The level's objects can be found only after a frame.
			yield return null;
			channels = Object.FindObjectOfType<ChannelSequenceBehaviour>();
			manager = Object.FindObjectOfType<SceneViewerManager>();
			manager.ViewerSwitchedEvent += (viewer) => switched = viewer;
			manager.ViewerSwitchFailedEvent += (viewer, error, msg) => failed = error;
			ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
			// The IDs chain the entries: channel c1 lists scene "marker", whose manifest m1 names
			// file f1, the zip at dir.
			sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f1", ItemType = ARPFileDBEntryType.Zip, Path = dir });
			sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m1", IsOverride = true, FileIDs = new[] { "f1" } });
			sync.SceneBridge.Save(new SceneDBEntry { ID = "marker", Name = "Marker", ManifestID = "m1" });
			ChannelDBEntry channel = new ChannelDBEntry { ID = "c1", Name = "Channel", SceneIDs = new[] { "marker" } };
			sync.ChannelBridge.Save(channel);
			// The channel is loaded first; the scene is then asked for by its ID.
			channels.StartLoadingChannelRequest(channel);
			channels.StartLoadingARPContentsRequest("marker");
		}

		/// Vuforia refuses to start without the app's licence key (the repository has none): the scene's switch to its
		/// Vuforia viewer fails with that error instead of waiting forever, and a target is never tracked.
		[QnDTest]
		public IEnumerator VuforiaSceneFailsItsSwitchWithoutALicenceKey()
		{
			yield return LoadMarkerScene(Marker);
			// No limit of its own; the frame cap ends the test if the switch never fails.
			while (failed == null)
			{
				yield return null;
			}
			Assert.AreEqual(ViewerErrorCode.Init_LicenceKeyMissing, failed);
			// Even a typed track line must find no target.
			ConsoleInput.Type("track stones");
			yield return null;
			Assert.Null(ARPQCARBridge.SharedInstance.CurrentTrackingTarget);
		}

		/// Behind the licence check (the test holds the key): the dataset of the scene's Vuforia viewer is loaded and
		/// active with its marker's target; tracking the marker shows the scene and logs its display name to analytics,
		/// the page's modes set when losing it hides it.
		[QnDTest]
		public IEnumerator VuforiaSceneShowsWhileItsMarkerIsTracked()
		{
			QCARUnity.KeyHeldForTests = true;
			// A Mixpanel logger is set up so the "Trigger Recognised" event can be read back from
			// its cache.
			ARPlatformAnalytics.SharedInstance.InitLoggers(AnalyticsTests.Configs(AnalyticsTests.Mixpanel), null);
			ARPlatformAnalytics.SharedInstance.StartSession();
			// The broadcaster exists before the level loads, and its listeners are refreshed once
			// the Main level's objects exist.
			new GameObject("SceneEventBroadcaster", typeof(SceneEventBroadcaster));
			yield return LoadMarkerScene(Marker);
			Object.FindObjectOfType<SceneEventBroadcaster>().RefreshListeners();
			yield return Until("OnSceneLoadCompleted marker");
			Assert.IsInstanceOf<ISceneViewer_Vuforia>(switched);
			Assert.AreEqual(Marker + "/targets/Markers.xml", DataSetHelper.SharedInstance.GetActiveDataSets().Single().Path);
			ITarget stones = ARPQCARBridge.SharedInstance.Targets.Single();
			Assert.AreEqual("stones", stones.Name);
			Assert.False(channels.LoadedARPPlayer.IsShown);
			// The page is never cleared, so earlier "OnSceneShown marker" lines are counted;
			// tracking must add exactly one.
			int shown = Regex.Matches(page.ToString(), "OnSceneShown marker").Count;

			yield return Type("track stones");
			Assert.AreEqual(shown + 1, Regex.Matches(page.ToString(), "OnSceneShown marker").Count);
			Assert.AreSame(stones, ARPQCARBridge.SharedInstance.CurrentTrackingTarget);
			Assert.True(GameObject.Find("model").activeInHierarchy);
			Assert.AreEqual("Stones", AnalyticsTests.Cached("client0-mixpanel").Single(l => l.EventName == "Trigger Recognised")["Trigger Name"]);
			yield return Type("lose stones");
			Assert.False(channels.LoadedARPPlayer.IsShown);
			// trigger mode keeps the found scene shown once its marker is lost, tracking mode (the marker's default) not
			yield return Type("AR_SetTriggerMode");
			Assert.True(ARPQCARBridge.SharedInstance.TargetIsInTriggerMode(stones));
			Assert.True(channels.LoadedARPPlayer.IsShown);
			yield return Type("AR_SetTrackingMode");
			Assert.False(channels.LoadedARPPlayer.IsShown);
			// A reset from trigger mode goes back to tracking mode, where the lost marker keeps
			// the scene hidden.
			yield return Type("AR_SetTriggerMode");
			yield return Type("AR_ResetTrackingMode");
			Assert.True(ARPQCARBridge.SharedInstance.TargetIsInTrackingMode(stones));
			Assert.False(channels.LoadedARPPlayer.IsShown);

			// Typed without waiting a frame; Until below waits for the unload.
			ConsoleInput.Type("ShutdownScene");
			yield return Until("OnSceneUnloadCompleted marker");
			// Unloading deactivates the dataset, removes it from the ObjectTracker and clears the
			// targets.
			Assert.IsEmpty(DataSetHelper.SharedInstance.GetActiveDataSets());
			Assert.IsEmpty(TrackerManager.Instance.GetTracker<ObjectTracker>().GetDataSets());
			Assert.IsEmpty(ARPQCARBridge.SharedInstance.Targets);
		}

		/// A Vuforia scene whose dataset XML is missing fails its viewer switch as invalid content.
		[QnDTest]
		public IEnumerator VuforiaSceneWithoutItsDataSetFails()
		{
			QCARUnity.KeyHeldForTests = true;
			// Only the manifest is copied into the per-test cache, so the dataset XML it refers to
			// is absent.
			string dir = Application.temporaryCachePath + "/marker";
			Directory.CreateDirectory(dir);
			File.Copy(Marker + "/manifest.xml", dir + "/manifest.xml");
			yield return LoadMarkerScene(dir);
			yield return Until("OnSceneLoadFailed marker");
			Assert.AreEqual(ViewerErrorCode.Load_ContentInvalid, failed);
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
			// Moves the camera to x 3, z 4; the height 1.5 from the TransformConfig is kept.
			ConsoleInput.Type("InteractionReqP2 Cam Viewer SetCameraPosition 3 4");
			// The bearing set by the compass line reaches the page in a game state update as
			// "Viewer_Bearing":45.
			yield return Until("\"Viewer_Bearing\":45");
			// The generated camera's object is named "SceneViewer_StandardCamera-" followed by the
			// config name.
			Assert.AreEqual(new Vector3(3f, 1.5f, 4f), GameObject.Find("SceneViewer_StandardCamera-Cam").transform.position);
		}
	}
}
