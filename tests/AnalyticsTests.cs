// Analytics sessions, app and page events, the upload cache and the older hub. The analytics hosts are
// reached through the test run's proxy (AnalyticsProxy): a test that wants them answered starts the server
// stand-in on that port, which records each hit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Globalization;
using System.Text.Json;
using belmevel.Internal;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Analytics;
using Zenvoro.Coherent;
using Zenvoro.Content.Cache;
using Zenvoro.Content.ARP;
using Zenvoro.Server;
using Logger = Zenvoro.Logging.Logger;

/// Every test's HTTP goes through a local proxy port (loopback addresses go direct), so no test reaches a real host.
[SetUpFixture]
public class AnalyticsProxy
{
	public static int Port;

	[OneTimeSetUp]
	public void RouteThroughLocalProxy()
	{
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Port, true);
	}
}

/// <summary>
/// Analytics tests share the singleton platform analytics, console output and several shared
/// instances, so each test's state is reset in TearDown; bridge cache folders are named by list and
/// index, as client0-mixpanel and client1-google for the first list and belmevel0-mixpanel for the
/// second.
/// </summary>
[QnDTestFixture]
public class AnalyticsTests
{
	/// <summary>
	/// Use_User_ID true lets the user ID go to this logger; internal so other fixtures can reuse
	/// the config.
	/// </summary>
	internal const string Mixpanel = "{\"Provider\":\"Mixpanel\",\"Token\":\"t1\",\"Use_User_ID\":true,\"Checklist\":\"All\"}";
	private const string Google = "{\"Provider\":\"Google\",\"API_Key\":\"UA-1\",\"Server_Url\":\"http://ga\",\"Checklist\":\"All\"}";
	/// <summary>
	/// Set by StartServer or by the boot test, and disposed and cleared in TearDown.
	/// </summary>
	private AppServer server;
	private StringWriter page;
	/// <summary>
	/// Engine.Platform saved in Setup and put back in TearDown, because the push test switches it
	/// to Android.
	/// </summary>
	private RuntimePlatform platform;

	private static ARPlatformAnalytics Platform { get { return ARPlatformAnalytics.SharedInstance; } }
	private static string HitsFile { get { return Application.temporaryCachePath + "/hits.log"; } }
	private static string Hits { get { return File.Exists(HitsFile) ? File.ReadAllText(HitsFile) : string.Empty; } }

	[QnDSetup]
	public void Setup()
	{
		this.platform = Engine.Platform;
	}

	[QnDTearDown]
	public void TearDown()
	{
		// Reinitialises the shared platform analytics with no configs for either list, so a test's
		// loggers are not passed to the next.
		Platform.InitLoggers(null, null);
		ConsoleInput.Output = null;
		Engine.Platform = this.platform;
		Brilarex.Utils.NotificationUtilManager.DestroySharedInstance();
		ServerAuthManager.GetAuthPrefsController().ServerURL = ARPDownloadHelper.ARPDefaultServerURL;
		// the boot's download cache keeps the file cacher that this test's engine objects took with them
		typeof(DownloadCacheManager).GetField("cachedInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		// Dropped so the next test gets new sync databases rather than this test's saved entries.
		BelmevelResources.DestroySharedInstance();
		if (this.server != null)
		{
			this.server.Dispose();
			this.server = null;
		}
	}

	/// <summary>
	/// The order of the arguments sets each config's index, and so the bridge folder name that
	/// Cached reads: Configs(Mixpanel, Google) gives client0-mixpanel and client1-google.
	/// </summary>
	internal static AnalyticsConfig[] Configs(params string[] json)
	{
		return json.Select(j => AnalyticsConfig.FromJson(new JSONObject(j))).ToArray();
	}

	/// <summary>
	/// Parses every uncommented line of each log*.log file in the bridge folder back into a Log; a
	/// missing folder yields an empty array, so a caller can poll until nothing is left to upload.
	/// </summary>
	internal static Log[] Cached(string bridge)
	{
		string dir = Application.temporaryCachePath + "/a/" + bridge;
		return !Directory.Exists(dir) ? new Log[0] : Directory.GetFiles(dir, "log*.log").SelectMany(f => new Logger(f).UncommentedLogs).Select(Log.CreateFromCacheString).ToArray();
	}

	private void StartServer()
	{
		this.server = new AppServer(AnalyticsProxy.Port, Application.temporaryCachePath) { HitsFile = HitsFile };
		this.server.Start();
	}

	/// <summary>
	/// Routes the console into page, opens the platform page, waits for "FinishLoad" and answers
	/// DocumentReady; the JS message bridge is created only after that.
	/// </summary>
	private IEnumerator OpenPage()
	{
		this.page = new StringWriter();
		ConsoleInput.Output = this.page;
		PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
		CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
		view.Page = "coui://uiresources/platform.html";
		ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
		while (!this.page.ToString().Contains("FinishLoad"))
		{
			yield return null;
		}
		ConsoleInput.Type("DocumentReady");
		new GameObject("JSMessages", typeof(JSMessageBridgeBehaviour));
	}

	/// <summary>
	/// Matches anywhere in the page text, not only at the start of a line.
	/// </summary>
	private IEnumerator Until(string pageLine)
	{
		while (!this.page.ToString().Contains(pageLine))
		{
			yield return null;
		}
	}

	[QnDTest]
	public IEnumerator Start_BootStartsTheSessionOfThePageListConfigs()
	{
		string data = Application.temporaryCachePath + "/server";
		Directory.CreateDirectory(data + "/apps");
		Directory.CreateDirectory(data + "/pages/landing");
		File.WriteAllText(data + "/pages/landing/default.html", "<html></html>");
		File.WriteAllText(data + "/apps/analytics.json", "{\"client_analytics_list\":[" + Mixpanel + "," + Google + "]}");
		this.server = new AppServer(AnalyticsProxy.Port, data) { HitsFile = HitsFile };
		this.server.Start();
		ServerAuthManager.GetAuthPrefsController().ServerURL = "http://127.0.0.1:" + AnalyticsProxy.Port + "/apps";
		this.page = new StringWriter();
		ConsoleInput.Output = this.page;
		PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
		Zenvoro.Player.Program.RegisterLevels();
		Application.LoadLevel(0);
		yield return this.Until("FinishLoad");
		ConsoleInput.Type("DocumentReady");
		// Waits for both providers' hits with no time limit of its own.
		while (!Hits.Contains("mixpanel track {\"event\":\"Session Started\"") || !Hits.Contains("utme=5(SessionStarted*Unspecified)"))
		{
			yield return null;
		}
		Assert.That(Platform.GetPreviousClientAnalyticConfigs().Length, Is.EqualTo(2));
	}

	[QnDTest]
	public void Platform_UserIDGoesOnlyWhereTheConfigAllowsIt()
	{
		// The second list's config has Use_User_ID false, so its logger must get a distinct ID
		// other than "u1", but not a null one.
		Platform.InitLoggers(Configs(Mixpanel), Configs("{\"Provider\":\"mixpanel\",\"Token\":\"t2\",\"Use_User_ID\":false}"));
		Platform.StartSession();
		Platform.SetUserID("u1");
		Platform.SendLog(new Log(null, "myevent"), null);

		Assert.That(Cached("client0-mixpanel").Last()["!ma_distinctid"], Is.EqualTo("u1"));
		Assert.That(Cached("belmevel0-mixpanel").Last()["!ma_distinctid"], Is.Not.EqualTo("u1").And.Not.Null);
		Platform.SetUserID(null);
		Platform.SendLog(new Log(null, "again"), null);
		// Once the user ID is cleared, the client logger falls back to the same distinct ID as the
		// second list's logger.
		Assert.That(Cached("client0-mixpanel").Last()["!ma_distinctid"], Is.EqualTo(Cached("belmevel0-mixpanel").Last()["!ma_distinctid"]));
	}

	/// <summary>
	/// A channel and scene load in the channel sequence must log Group Loaded and Scene Loaded to
	/// Mixpanel and SceneLoaded to Google, each carrying the group and scene.
	/// </summary>
	[QnDTest]
	public IEnumerator Listener_LogsChannelAndSceneLoadsWithTheNavigationState()
	{
		Platform.InitLoggers(Configs(Mixpanel, Google), null);
		Platform.StartSession();
		yield return this.OpenPage();
		ChannelSequenceBehaviour channels = new GameObject("ChannelSequence").AddComponent<ChannelSequenceBehaviour>();
		channels.ViewerManager = new GameObject("SceneViewerManager").AddComponent<SceneViewerManager>();
		channels.ViewerManager.gameObject.AddComponent<ARPSceneViewerEventHandlerBehaviour>();
		GameObject app = new GameObject("AppSequence");
		app.SetActive(false);
		AppSequenceBehaviour appSequence = app.AddComponent<AppSequenceBehaviour>();
		appSequence.ContentController = channels;
		app.AddComponent<ChannelListBridgeBehaviour>();
		app.AddComponent<SyncMessageHandlerBehaviour>().AppSequenceMgr = appSequence;
		app.SetActive(true);
		new GameObject("Events", typeof(SceneEventBroadcaster));
		ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
		// The file entry points at the test scene folder, manifest m1 lists it, scene s1 uses m1
		// and channel c1 lists s1.
		sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f1", ItemType = ARPFileDBEntryType.Zip, Path = Application.dataPath + "/Tests/ARP/Data/I/Scene" });
		sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m1", IsOverride = true, FileIDs = new[] { "f1" } });
		sync.SceneBridge.Save(new SceneDBEntry { ID = "s1", Name = "Scene", ManifestID = "m1" });
		sync.ChannelBridge.Save(new ChannelDBEntry { ID = "c1", Name = "Channel", SceneIDs = new[] { "s1" } });

		// LoadLastLoadedChannel loads the channel ID saved under this key.
		PlayerPrefs.SetString("AppSequenceBehaviour.LastLoadedID", "c1");
		ConsoleInput.Type("LoadLastLoadedChannel");
		yield return this.Until("OnChannelLoadCompleted c1");
		ConsoleInput.Type("RequestLoadScene s1");
		yield return this.Until("SceneReady s1");

		Log group = Cached("client0-mixpanel").Single(l => l.EventName == "Group Loaded");
		Assert.That(group["Group ID"], Is.EqualTo("c1"));
		Log scene = Cached("client0-mixpanel").Single(l => l.EventName == "Scene Loaded");
		// Keys marked "!raw:" hold JSON text, so the two names come back quoted: "\"Channel\""
		// plus "\"Scene\"".
		Assert.That(scene["!raw:Group Name"] + scene["!raw:Scene Name"], Is.EqualTo("\"Channel\"\"Scene\""));
		// Google's page URL holds the group and scene path with its slash URL-encoded as %2F.
		StringAssert.Contains("Group-c1%2FScene-s1", Cached("client1-google").Single(l => l.EventName == "SceneLoaded")["ga_url"]);
	}

	[QnDTest]
	public IEnumerator Page_LogsUserPropertiesAndPushTokenReachMixpanel()
	{
		this.StartServer();
		// Set before the push behaviour is created; TearDown restores the saved platform.
		Engine.Platform = RuntimePlatform.Android;
		new GameObject("Push", typeof(MixpanelPushBehaviour));
		yield return null;
		Platform.InitLoggers(Configs(Mixpanel), null);
		Platform.StartSession();
		yield return this.OpenPage();
		new GameObject("Events", typeof(SceneEventBroadcaster), typeof(AnalyticsMessageHandlerBehaviour));
		// Logs event myevent with message mymsg and parameter a:1, which reaches Mixpanel as the
		// string "a":"1"; the next line logs pageevent through Analytics_Log.
		ConsoleInput.Type("InteractionReqP3 \"\" Analytics Log myevent mymsg a:1");
		ConsoleInput.Type("Analytics_Log pageevent pagemsg");
		// Sets Name to Ann, which Mixpanel receives as $first_name under $set; the loop waits for
		// that engage hit, the last of the three.
		ConsoleInput.Type("InteractionReqP3 \"\" Analytics SetUserProperty Name Ann \"\"");
		while (!Hits.Contains("\"$set\": {\"$first_name\": \"Ann\"}"))
		{
			yield return null;
		}
		// Split into single hits so each event's properties are checked within its own line.
		string[] hits = Hits.Split('\n');
		StringAssert.Contains("\"$union\": {\"$android_devices\": [\"APA91b", Hits);
		StringAssert.Contains("\"message\":\"mymsg\",\"a\":\"1\"", hits.First(h => h.StartsWith("mixpanel track {\"event\":\"myevent\"")));
		StringAssert.Contains("\"message\":\"pagemsg\"", hits.First(h => h.Contains("\"event\":\"pageevent\"")));
	}

	[QnDTest]
	public void Mixpanel_NumbersStayJsonOnACommaDecimalDevice()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma, so a formatter that follows the current culture
		// would write 1,5 and break the JSON; the finally block puts the culture back.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			MixpanelAnalytics mixpanel = new MixpanelAnalytics();
			mixpanel.Init("key", "t1");
			string json = mixpanel.GenAnalyticDataJSON(Log.Create(EventName: "timed", Duration: TimeSpan.FromSeconds(1.5)));
			// The 1.5 second duration must parse as the number 1.5 through System.Text.Json.
			Assert.That(JsonDocument.Parse(json).RootElement.GetProperty("properties").GetProperty("$duration").GetDouble(), Is.EqualTo(1.5));
			Assert.That(mixpanel.ConvertObjectToJSONVal(0.5f), Is.EqualTo("0.5"));
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[QnDTest]
	public IEnumerator Uploads_StayCachedUntilTheServerAnswers()
	{
		Platform.InitLoggers(Configs(Mixpanel, Google), null);
		Platform.StartSession();
		bool failed = false;
		// The flag is set by the Mixpanel bridge's upload failure event.
		AnalyticBridgeManager.SharedInstance.FindBridge("client0-mixpanel").LogUploadFailedEvent += (b, l, e) => failed = true;
		while (!failed)
		{
			yield return null;
		}
		Assert.That(Cached("client0-mixpanel").Select(l => l.EventName), Has.Member("Session Started"));

		this.StartServer();
		while (Cached("client0-mixpanel").Length + Cached("client1-google").Length > 0)
		{
			yield return null;
		}
		StringAssert.Contains("mixpanel track {\"event\":\"Session Started\"", Hits);
		StringAssert.Contains("mixpanel engage {\"$token\": \"t1\"", Hits);
		StringAssert.Contains("google /__utm.gif?", Hits);
		StringAssert.Contains("utme=5(SessionStarted*Unspecified)", Hits);
	}

	[QnDTest]
	public void UploadBehaviour_RotatesPastTheTenthFile()
	{
		AnalyticUploadBehaviour bridge = new GameObject("rotate").AddComponent<AnalyticUploadBehaviour>();
		// Uploading off keeps every log on disk, and a limit of 1 puts each log in its own file:
		// 12 logs give log0.log up to log11.log.
		bridge.UploadingEnabled = false;
		bridge.MaxLoggerLogCount = 1;
		for (int i = 0; i < 12; i++)
		{
			bridge.Log(new Log("l" + i, "ev"));
		}
		Assert.True(File.Exists(bridge.RootDirectory + "/log11.log"));
		Assert.That(Directory.GetFiles(bridge.RootDirectory).Length, Is.EqualTo(12));
	}

	/// <summary>
	/// The older hub's debug subscriber prints the session start with its key masked and each event
	/// with its parameters; once the subscriber is destroyed it prints nothing more.
	/// </summary>
	[QnDTest]
	public void OlderHub_DebugSubscriberPrintsSessionAndEvents()
	{
		StringWriter output = new StringWriter();
		TextWriter old = Debug.Output;
		Debug.Output = output;
		try
		{
			GameObject go = new GameObject("analytics");
			go.AddComponent<ZenvoroAnalyticSubscriber_Debug>().APIKey = "key";
			ZenvoroAnalytics.StartSession();
			ZenvoroAnalytics.LogEvent("Tapped", "button", new Dictionary<string, string> { { "x", "1" } });
			UnityEngine.Object.Destroy(go);
			// Unity's Destroy takes effect at the end of the frame, so a step is needed before the
			// subscriber stops hearing events.
			Engine.Step();
			ZenvoroAnalytics.LogEvent("Unheard");
		}
		finally
		{
			Debug.Output = old;
		}
		StringAssert.Contains("StartSession: '***'", output.ToString());
		StringAssert.Contains("Logging Event: event: Tapped msg: button 1 parameters\nx\t1", output.ToString());
		StringAssert.DoesNotContain("Unheard", output.ToString());
	}
}
