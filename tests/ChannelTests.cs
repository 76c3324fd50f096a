// The channel list for an unlock code, the channel download into the local databases and the cache state,
// from the page (the Coherent UI stand-in plays it on the console) through the Main level's app sequence and sync
// message handler to the server stand-in serving its data folder (stubs/Server/data).
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;
using Zenvoro.Server;

[QnDTestFixture]
public class ChannelTests
{
	private StringWriter page;
	private AppServer server;
	/// <summary>
	/// App sequence created in Start; the cancel test subscribes to its sync status.
	/// </summary>
	private AppSequenceBehaviour appSequence;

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
		BelmevelResources.DestroySharedInstance();
		this.server = StartServer(Application.dataPath + "/../stubs/Server/data");
		ForgetDownloadCache();
		// Remote URLs in the download cache are fetched through UniWebBridge.
		DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<UniWebBridge>());
	}

	[QnDTearDown]
	public void TearDown()
	{
		ConsoleInput.Output = null;
		this.server.Dispose();
		ForgetDownloadCache();
		// Restores the default server URL and clears the unlock code that the tests set.
		ServerAuthManager.GetAuthPrefsController().ServerURL = ARPDownloadHelper.ARPDefaultServerURL;
		ServerAuthManager.GetAuthPrefsController().UnlockCode = string.Empty;
	}

	/// <summary>
	/// Binds port 0 for a free port and frees it at once for the server; the server URL then points
	/// at its /apps, and the caller disposes the returned server.
	/// </summary>
	private static AppServer StartServer(string dataDir)
	{
		var port = new TcpListener(IPAddress.Loopback, 0);
		port.Start();
		int portNumber = ((IPEndPoint)port.LocalEndpoint).Port;
		port.Stop();
		var server = new AppServer(portNumber, dataDir);
		server.Start();
		ServerAuthManager.GetAuthPrefsController().ServerURL = "http://127.0.0.1:" + portNumber + "/apps";
		return server;
	}

	/// The download cache keeps the file cacher it first got, which the engine reset between tests destroyed.
	private static void ForgetDownloadCache()
	{
		// If the private static field is renamed, GetField returns null and this line throws.
		typeof(DownloadCacheManager).GetField("cachedInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	/// <summary>
	/// Waits until at least count lines start with the prefix, so count 2 waits for a second
	/// completion.
	/// </summary>
	private IEnumerator Until(string line, int count = 1)
	{
		while (this.Lines.Count(l => l.StartsWith(line)) < count)
		{
			yield return null;
		}
	}

	/// The page and the Main level's channel and app sequences, with the unlock code "demo" set from the page.
	private IEnumerator Start()
	{
		CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
		view.Page = "coui://uiresources/platform.html";
		ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
		yield return this.Until("FinishLoad");
		ConsoleInput.Type("DocumentReady");
		yield return this.Until("DocumentReadyReceived");
		ChannelSequenceBehaviour channels = new GameObject("ChannelSequence").AddComponent<ChannelSequenceBehaviour>();
		channels.ViewerManager = new GameObject("SceneViewerManager").AddComponent<SceneViewerManager>();
		GameObject app = new GameObject("AppSequence");
		app.SetActive(false);
		this.appSequence = app.AddComponent<AppSequenceBehaviour>();
		this.appSequence.ContentController = channels;
		app.AddComponent<ChannelListBridgeBehaviour>();
		app.AddComponent<SyncMessageHandlerBehaviour>().AppSequenceMgr = this.appSequence;
		app.SetActive(true);
		// Typed once the app sequence is wired, so its handler receives the code.
		ConsoleInput.Type("SetUnlockCode demo");
	}

	/// <summary>
	/// The list request for unlock code "demo" succeeds with start and progress lines and starts
	/// the download of channel demo, which is stored with its unlock code; a code the server has no
	/// data for gives the NoData error.
	/// </summary>
	[QnDTest]
	public IEnumerator TestChannelListForTheUnlockCodeStartsTheFirstDownload()
	{
		yield return this.Start();
		ConsoleInput.Type("RequestChannelList");
		yield return this.Until("OnChannelListRequestSuccess");
		Assert.That(this.Lines, Has.Member("OnChannelListRequestStart").And.Some.StartsWith("OnChannelListRequestProgress "));
		yield return this.Until("OnChannelDownloadComplete demo");
		Assert.That(BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindEntry("demo").UnlockCode, Is.EqualTo("demo"));

		ConsoleInput.Type("SetUnlockCode nobody");
		ConsoleInput.Type("RequestChannelList");
		// The page prints the error type as its number, hence the cast.
		yield return this.Until("OnChannelListRequestError " + (int)ChannelListRequestErrorType.NoData);
	}

	[QnDTest]
	public IEnumerator TestChannelDownloadsItsScenesLoadsAndSyncsAgainWithoutDownloading()
	{
		yield return this.Start();
		ConsoleInput.Type("RequestChannelList");
		yield return this.Until("OnChannelDownloadComplete demo");
		// The skip line carries 0 for a first download.
		Assert.That(this.Lines, Has.Member("OnChannelDownloadStart demo").And.Member("OnCanSkipChannelDownload demo 0"));
		Assert.That(this.Lines.Count(l => l.StartsWith("OnChannelDownloadProgress demo ")), Is.GreaterThan(3));
		Assert.True(File.Exists(ARPAppHelper.DirectoryForARP("demo.board") + "/board.obj"));
		Assert.True(File.Exists(ARPAppHelper.DirectoryForARP("demo.sound") + "/sound.wav"));
		yield return this.Until("OnChannelLoadCompleted demo");

		IARPFileDB files = BelmevelResources.SharedInstance.SyncUtil.ARPFileBridge;
		// Snapshot of the file paths; a second download of the same channel must complete with the
		// same paths.
		string[] paths = files.All().Select(f => f.Path).ToArray();
		ConsoleInput.Type("ChannelDownloadStart demo");
		yield return this.Until("OnChannelDownloadComplete demo", 2);
		Assert.That(files.All().Select(f => f.Path), Is.EqualTo(paths), "the files were up to date");
	}

	[QnDTest]
	public IEnumerator TestCancelStopsTheDownload()
	{
		yield return this.Start();
		bool cancelled = false;
		// Subscribed before the request, so the cancel is caught whenever it happens.
		this.appSequence.ChannelSyncStatus.ChannelSyncCancelledEvent += c => cancelled = true;
		ConsoleInput.Type("RequestChannelList");
		yield return this.Until("OnChannelDownloadStart demo");
		ConsoleInput.Type("ChannelDownloadCancel demo");
		while (!cancelled)
		{
			yield return null;
		}
		Assert.That(this.Lines, Has.No.Member("OnChannelDownloadComplete demo"));
		// A cancelled download saves no channel entry.
		Assert.Null(BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindEntry("demo"));
	}

	[QnDTest]
	public IEnumerator TestCacheStateAndLastLoadedChannelReachThePage()
	{
		yield return this.Start();
		ConsoleInput.Type("RequestChannelList");
		yield return this.Until("OnChannelLoadCompleted demo");
		// The latest sync state names both file IDs and the last loaded channel.
		string state = this.Lines.Last(l => l.StartsWith("OnSyncStateUpdated "));
		Assert.That(state, Does.Contain("demo.board").And.Contain("demo.sound").And.Contain("LastLoadedChannelID"));

		ConsoleInput.Type("RequestLastLoadedChannelID");
		yield return this.Until("OnLastLoadedChannelID demo");
		ConsoleInput.Type("ShutdownChannel");
		yield return this.Until("OnChannelUnloadCompleted demo");
		// After unloading, the saved last channel loads again, giving a second completion.
		ConsoleInput.Type("LoadLastLoadedChannel");
		yield return this.Until("OnChannelLoadCompleted demo", 2);
	}

	[QnDTest]
	public IEnumerator TestChannelWithoutUrlIsSkipped()
	{
		// A second server on another data folder; StartServer points the server URL at it, and the
		// using block disposes it.
		using (StartServer(Application.dataPath + "/Tests/Zenvoro/Data/I/Server"))
		{
			// Unlock code whose channel in that data folder has no URL; the request ends with
			// NoData and an error message.
			ServerAuthManager.GetAuthPrefsController().UnlockCode = "nourl";
			var op = new ChannelListRequestOp(ServerAuthManager.AuthPrefs);
			while (op.MoveNext())
			{
				yield return null;
			}
			Assert.That(op.ErrorCode, Is.EqualTo(ChannelListRequestErrorType.NoData));
			Assert.NotNull(op.Error);
		}
	}

	[QnDTest]
	public IEnumerator TestFileIsUpToDateWithTheListsTimeNotTheServersHeader()
	{
		// The list's modified time is taken now, and the file is served by the fixture's server.
		var info = new ARPFileCacheInfo { ID = "board", ItemType = ARPFileDBEntryType.Zip, LastModifiedTime = System.DateTime.UtcNow,
			Url = "http://127.0.0.1:" + this.server.Port + "/content/demo.board.zip" };
		var files = new ARPFileDB(Application.temporaryCachePath + "/data");
		for (int i = 0; i < 2; i++)
		{
			var op = new ARPFileDLOp(info, files);
			while (op.MoveNext())
			{
				yield return null;
			}
			Assert.Null(op.Error);
			// The first pass downloads; the second is skipped because the stored file is as new as
			// the list's time (i == 0 gives false, i == 1 gives true).
			Assert.That(op.Skipped, Is.EqualTo(i == 1));
		}
		Assert.True(File.Exists(files.FindEntry("board").Path + "/board.obj"));
	}
}
