// A downloaded channel and its scene loaded through ChannelSequenceBehaviour into a scene player, and the
// scene's contents driven from the page (the Coherent UI stand-in plays the page on the console).
using System.Collections;
using System.IO;
using System.Linq;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content.ARP;

[QnDTestFixture]
public class ChannelSequenceTests
{
	private StringWriter page;
	/// <summary>
	/// Channel sequence created in Start; its state and loaded player are asserted by the tests.
	/// </summary>
	private ChannelSequenceBehaviour channels;

	/// <summary>
	/// Splits on newlines and trims trailing carriage returns, so prefix and exact-line matches
	/// hold on either line ending.
	/// </summary>
	private string[] Lines { get { return this.page.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); } }

	[QnDSetup]
	public void Setup()
	{
		this.page = new StringWriter();
		ConsoleInput.Output = this.page;
		PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
		// Dropped before each test, so Start saves its entries through a newly created
		// SharedInstance.
		BelmevelResources.DestroySharedInstance();
	}

	[QnDTearDown]
	public void TearDown()
	{
		ConsoleInput.Output = null;
	}

	/// <summary>
	/// Waits until some line starts with the prefix, with no time limit of its own.
	/// </summary>
	private IEnumerator Until(string line)
	{
		while (!this.Lines.Any(l => l.StartsWith(line)))
		{
			yield return null;
		}
	}

	/// The page, the message bridge and the Main level's channel, viewer and app sequences, and in the databases a
	/// downloaded channel c1 of one scene (the test scene folder) and a channel c2 whose scene is not downloaded.
	private IEnumerator Start()
	{
		CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
		view.Page = "coui://uiresources/platform.html";
		ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
		yield return this.Until("FinishLoad");
		ConsoleInput.Type("DocumentReady");
		// Waits for the page to acknowledge DocumentReady before the message bridge and the
		// sequences are created.
		yield return this.Until("DocumentReadyReceived");
		new GameObject("JSMessages", typeof(JSMessageBridgeBehaviour));
		this.channels = new GameObject("ChannelSequence").AddComponent<ChannelSequenceBehaviour>();
		GameObject viewers = new GameObject("SceneViewerManager");
		this.channels.ViewerManager = viewers.AddComponent<SceneViewerManager>();
		viewers.AddComponent<ARPSceneViewerEventHandlerBehaviour>();
		GameObject app = new GameObject("AppSequence");
		// Unity runs Awake and OnEnable only when an inactive object is activated, so the app
		// sequence and its handlers start with ContentController and AppSequenceMgr already set.
		app.SetActive(false);
		AppSequenceBehaviour appSequence = app.AddComponent<AppSequenceBehaviour>();
		appSequence.ContentController = this.channels;
		app.AddComponent<ChannelListBridgeBehaviour>();
		app.AddComponent<SyncMessageHandlerBehaviour>().AppSequenceMgr = appSequence;
		app.SetActive(true);

		ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
		sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f1", ItemType = ARPFileDBEntryType.Zip, Path = Application.dataPath + "/Tests/ARP/Data/I/Scene" });
		sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m1", IsOverride = true, FileIDs = new[] { "f1" } });
		sync.SceneBridge.Save(new SceneDBEntry { ID = "s1", Name = "Scene", ManifestID = "m1" });
		sync.ChannelBridge.Save(new ChannelDBEntry { ID = "c1", Name = "Channel", SceneIDs = new[] { "s1" } });
		// Scene s2 has no entry in the databases, so loading c2 fails.
		sync.ChannelBridge.Save(new ChannelDBEntry { ID = "c2", Name = "Partly downloaded", SceneIDs = new[] { "s1", "s2" } });
	}

	/// <summary>
	/// Returns once any line starts with OnChannelLoad; callers then wait for the outcome line they
	/// expect.
	/// </summary>
	private IEnumerator LoadChannel(string id)
	{
		PlayerPrefs.SetString("AppSequenceBehaviour.LastLoadedID", id);
		ConsoleInput.Type("LoadLastLoadedChannel");
		yield return this.Until("OnChannelLoad");
	}

	[QnDTest]
	public IEnumerator TestChannelLoadsAndUnloadsFromThePage()
	{
		yield return this.Start();
		yield return this.LoadChannel("c2");
		yield return this.Until("OnChannelLoadFailed c2");

		yield return this.LoadChannel("c1");
		yield return this.Until("OnChannelLoadCompleted c1");
		Assert.That(this.channels.CurrentState, Is.EqualTo(ChannelState.Loaded));
		// The six content configs of the test scene's manifest.
		Assert.That(this.channels.LoadedChannel.ManifestForARP("s1").GetAllContentConfigs().Length, Is.EqualTo(6));

		ConsoleInput.Type("ShutdownChannel");
		yield return this.Until("OnChannelUnloadCompleted c1");
		Assert.That(this.channels.CurrentState, Is.EqualTo(ChannelState.Unloaded));
		Assert.That(this.Lines, Has.Member("OnChannelUnloadStarted c1").And.Member("OnReturnToLandingPage"));
	}

	[QnDTest]
	public IEnumerator TestSceneLoadsItsContentsAndUnloadsFromThePage()
	{
		yield return this.Start();
		yield return this.LoadChannel("c1");
		ConsoleInput.Type("RequestLoadScene s9");
		// A scene ID unknown to the loaded channel gives a load failure.
		yield return this.Until("OnSceneLoadFailed s9");

		ConsoleInput.Type("RequestLoadScene s1");
		yield return this.Until("SceneReady s1");
		Assert.That(this.Lines, Has.Member("OnSceneLoadCompleted s1"));
		// Five of the six contents load with the scene; pano loads only when asked for, which
		// makes six to unload below.
		Assert.That(this.Lines.Count(l => l.StartsWith("OnSceneContentLoadCompleted s1 ")), Is.EqualTo(5));
		Assert.True(this.channels.LoadedARPPlayer.IsShown);

		// the scene shuts down while its pano still loads: the pano is unloaded with the rest
		ConsoleInput.Type("InteractionReqP1 s1 SceneController LoadContent pano");
		ConsoleInput.Type("ShutdownScene");
		yield return this.Until("OnSceneUnloadCompleted s1");
		// The pano's load completes once before the shutdown unloads all six contents.
		Assert.That(this.Lines.Count(l => l.StartsWith("OnSceneContentLoadCompleted s1 pano")), Is.EqualTo(1));
		Assert.That(this.Lines.Count(l => l.StartsWith("OnSceneContentUnloadCompleted s1 ")), Is.EqualTo(6));
		Assert.Null(this.channels.LoadedARPPlayer);
	}

	[QnDTest]
	public IEnumerator TestPageDrivesTheSceneContents()
	{
		yield return this.Start();
		yield return this.LoadChannel("c1");
		ConsoleInput.Type("RequestLoadScene s1");
		yield return this.Until("SceneReady s1");

		ConsoleInput.Type("InteractionReqP1 \"\" Anim Play spin");
		yield return this.Until("OnAnimComplete spin");
		Assert.That(this.Lines, Has.Member("OnAnimStart spin"));
		ConsoleInput.Type("PlayVideo clip");
		yield return this.Until("OnVideoStarted clip");
		ConsoleInput.Type("StopVideo clip");
		yield return this.Until("OnVideoStopped clip");
		ConsoleInput.Type("PlaySound sound");
		// One frame for the sound to start before isPlaying is checked.
		yield return null;
		Assert.True(GameObject.Find("sound").GetComponent<AudioSource>().isPlaying);
		// The scene UI line names the scene folder's ui/index.html followed by true.
		Assert.That(this.Lines.Single(l => l.StartsWith("LoadSceneUI ui ")), Does.EndWith("/Scene/ui/index.html true"));
		ConsoleInput.Type("OpenWebPage site");
		// The page name is opened as an overlay on the loopback host.
		yield return this.Until("ShowOverlay http://127.0.0.1/site");
		ConsoleInput.Type("ShutdownChannel");
		yield return this.Until("OnChannelUnloadCompleted c1");
		// Shutting the channel down hides the overlay and unloads the scene UI.
		Assert.That(this.Lines, Has.Member("HideOverlay").And.Member("UnloadSceneUI"));
	}

	/// An asset bundle naming the Main level's prefab "crate" is placed and plays its anim manifest; an empty one fails.
	[QnDTest]
	public IEnumerator TestAssetBundleContentPlaysItsAnimsAndAnEmptyOneFails()
	{
		yield return this.Start();
		// The prefab exists before the bundle loads, so the bundle naming "crate" can be placed.
		Engine.MakePrefab(new GameObject("crate"));
		ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
		sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f3", ItemType = ARPFileDBEntryType.Zip, Path = Application.dataPath + "/Tests/ARP/Data/I/Bundle" });
		sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m3", IsOverride = true, FileIDs = new[] { "f3" } });
		sync.SceneBridge.Save(new SceneDBEntry { ID = "s3", Name = "Bundles", ManifestID = "m3" });
		sync.ChannelBridge.Save(new ChannelDBEntry { ID = "c3", Name = "Bundles", SceneIDs = new[] { "s3" } });
		yield return this.LoadChannel("c3");
		ConsoleInput.Type("RequestLoadScene s3");
		yield return this.Until("SceneReady s3");
		Assert.That(this.Lines.Count(l => l.StartsWith("OnSceneContentLoadCompleted s3 crate ")), Is.EqualTo(1));
		// The empty bundle fails with an error naming its path, while crate loads.
		Assert.That(this.Lines.Single(l => l.StartsWith("OnSceneContentLoadFailed s3 empty")), Does.Contain("/Bundle/empty.bundle' holds no game object as its main asset"));
		Assert.True(GameObject.Find("crate").activeInHierarchy);

		ConsoleInput.Type("InteractionReqP1 \"\" Anim Play lift");
		yield return this.Until("OnAnimComplete lift");
		Assert.That(this.Lines, Has.Member("OnAnimStart lift"));
		ConsoleInput.Type("ShutdownScene");
		yield return this.Until("OnSceneUnloadCompleted s3");
		Assert.That(this.Lines.Count(l => l.StartsWith("OnSceneContentUnloadCompleted s3 crate ")), Is.EqualTo(1));
		// Unloading the scene removes the placed crate from the scene.
		Assert.Null(GameObject.Find("crate"));
	}
}
