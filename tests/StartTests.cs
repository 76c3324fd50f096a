// The start of the app as a user does it. The start program's Setup level runs to the landing page with the
// app server stand-in serving the page list and the landing page zip; then the page's requests are answered. The
// Coherent UI stand-in plays the page on the console: each test types page events and reads the events sent back.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using belmevel.Internal;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;
using Zenvoro.Server;

namespace eldalio.Tests
{
	/// <summary>
	/// Tests the player's start by driving its levels and reading back the events it writes. Setup
	/// routes console output into an in-memory writer, clears the start singletons, copies the
	/// landing page into a temporary server data folder and starts an AppServer on it. TearDown
	/// disposes the server and restores the output and the platform. Most tests type page events
	/// with ConsoleInput.Type and poll the captured lines through Until, one frame at a time, and
	/// Boot walks the handshake up to the landing page. One test instead runs the program as a
	/// separate dotnet process and feeds it events through standard input.
	/// </summary>
	[QnDTestFixture]
	public class StartTests
	{
		/// <summary>
		/// The server listens on this port and ServerUrl points at it, so the two must change
		/// together.
		/// </summary>
		private const int Port = 8772;
		private StringWriter page;
		private RuntimePlatform platform;
		private AppServer server;
		private string serverData;

		/// <summary>
		/// Rebuilt from the whole buffer on every read, with a trailing carriage return dropped
		/// from each line so matching works for both "\n" and "\r\n" endings; clearing the buffer
		/// also clears what Lines returns.
		/// </summary>
		private string[] Lines { get { return this.page.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); } }
		private string ServerUrl { get { return "http://127.0.0.1:" + Port + "/apps"; } }
		/// <summary>
		/// Setup copies the page here, the tests compare downloaded copies against it, and the
		/// keep-or-fetch test moves its write time forward.
		/// </summary>
		private string ServerLandingPage { get { return this.serverData + "/pages/landing/default.html"; } }

		[QnDSetup]
		public void Setup()
		{
			this.page = new StringWriter();
			// Events sent to the page are written here and read back through Lines.
			ConsoleInput.Output = this.page;
			// Kept so TearDown can put it back after a test switches the platform.
			this.platform = Engine.Platform;
			PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
			// Runs before the server starts and before any level loads, so the start finds no
			// instances left over from an earlier test.
			FreshProcess();
			this.serverData = Application.temporaryCachePath + "/serverdata";
			// File.Copy needs the whole folder chain down to pages/landing to exist already.
			Directory.CreateDirectory(Path.GetDirectoryName(this.ServerLandingPage));
			File.Copy(QnDEngine.TestsDir + "/../stubs/Server/data/pages/landing/default.html", this.ServerLandingPage);
			this.server = new AppServer(Port, this.serverData);
			this.server.Start();
			// Points the start's page list request at the local server.
			ServerAuthManager.GetAuthPrefsController().ServerURL = this.ServerUrl;
		}

		[QnDTearDown]
		public void TearDown()
		{
			// Frees the port so the next test's Setup can start a server on it again.
			this.server.Dispose();
			ConsoleInput.Output = null;
			Engine.Platform = this.platform;
		}

		// The singletons of the start as a newly started program has them
		private static void FreshProcess()
		{
			foreach (Type t in new[] { typeof(FileCacheManager), typeof(DownloadCacheManager), typeof(ARPCoherentControllerManager), typeof(ARPAlertBridgeManager) })
			{
				// Sets each private static cachedInstance to null, so the next access builds a new
				// instance; if a type had no such field, GetField would return null and SetValue
				// would throw.
				t.GetField("cachedInstance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			}
			BelmevelResources.DestroySharedInstance();
		}

		private IEnumerator Until(string line)
		{
			while (!this.Lines.Any(l => l.StartsWith(line)))
			{
				yield return null;
			}
		}

		// The start program's levels, up to the landing page shown
		private IEnumerator Boot()
		{
			Zenvoro.Player.Program.RegisterLevels();
			Application.LoadLevel(0);
			yield return this.Until("FinishLoad");
			// Each event is typed only after the line it answers has appeared, keeping the page's
			// order.
			ConsoleInput.Type("DocumentReady");
			yield return this.Until("OnSetPreloaderURL");
			ConsoleInput.Type("NotifyPreloaderLoaded");
			yield return this.Until("OnSetLandingPageURL");
			// Boot returns right after typing this, so callers that need the landing page's reply
			// wait for it themselves.
			ConsoleInput.Type("NotifyLandingPageLoaded");
		}

		[QnDTest]
		public void StartProgramShowsTheDownloadedLandingPage()
		{
			string cache = Application.temporaryCachePath + "/player";
			// Runs the program's assembly in its own process, so it shares no singletons or engine
			// state with this test host.
			var start = new ProcessStartInfo("dotnet", "\"" + typeof(Zenvoro.Player.Program).Assembly.Location + "\"")
			{
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false
			};
			// The child gets its data, cache and persistent paths, platform and server only
			// through these variables.
			start.Environment["ZENVORO_DATA_PATH"] = Path.GetFullPath(QnDEngine.TestsDir + "/..");
			start.Environment["ZENVORO_CACHE_PATH"] = cache + "/cache";
			start.Environment["ZENVORO_PERSISTENT_PATH"] = cache + "/persistent";
			start.Environment["ZENVORO_PLATFORM"] = "OSXEditor";
			start.Environment["ZENVORO_SERVER_URL"] = this.ServerUrl;
			string[] lines;
			using (Process player = Process.Start(start))
			{
				// Standard error is read asynchronously and discarded, so a full error pipe cannot
				// stall the child while standard output is read to the end.
				player.ErrorDataReceived += (sender, e) => { };
				player.BeginErrorReadLine();
				player.StandardInput.Write("wait FinishLoad\nDocumentReady\nwait OnSetLandingPageURL\nNotifyLandingPageLoaded\nNoSuchEvent 1\n");
				// Closing input means the child reaches end of input after the last scripted line.
				player.StandardInput.Close();
				// Returns only once the child closes its output, which happens before the 60
				// second exit wait.
				string output = player.StandardOutput.ReadToEnd();
				Assert.True(player.WaitForExit(60000));
				lines = output.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
			}

			string[] boot = { "FinishLoad", "DocumentReadyReceived", "OnSetPreloaderURL", "OnPageDataRequestStarted", "OnPageDataRequestCompleted true",
				"OnLandingPageDownloadStarted", "OnLandingPageDownloadSuccess", "OnSetLandingPageURL file://" };
			// Finds the first line starting with each expected event, or -1 if none does. For
			// example, indices {2, 3, 5, ...} pass, while {2, -1, ...} fails both the ordering
			// check and the non-negative check.
			int[] at = boot.Select(e => Array.FindIndex(lines, l => l.StartsWith(e))).ToArray();
			Assert.That(at, Is.Ordered.And.All.GreaterThanOrEqualTo(0), string.Join("\n", lines));
			string landing = new Uri(lines[at.Last()].Split(' ')[1]).LocalPath;
			Assert.That(landing, Does.StartWith(cache + "/cache/"));
			Assert.That(File.ReadAllText(landing), Is.EqualTo(File.ReadAllText(this.ServerLandingPage)));
			Assert.That(lines, Has.Member("Unknown event: NoSuchEvent 1").And.Member("OnGameStateUpdated {\"Viewer_Bearing\":0}"));
		}

		[QnDTest]
		public IEnumerator LandingPageIsKeptAndFetchedAgainOnlyWhenNewer()
		{
			yield return this.Boot();
			yield return this.Until("OnSetLandingPageURL");
			Assert.That(this.Lines, Has.Member("OnLandingPageDownloadSuccess"));

			// Run 0 restarts with the server page unchanged. Run 1 first moves the page's write
			// time a minute ahead, so the server copy is newer.
			for (int run = 0; run < 2; run++)
			{
				// Together with FreshProcess and the cleared output, this makes each run start
				// like a new process while files on disk stay.
				Engine.Reset();
				FreshProcess();
				this.page.GetStringBuilder().Clear();
				if (run == 1)
				{
					File.SetLastWriteTimeUtc(this.ServerLandingPage, DateTime.UtcNow.AddMinutes(1));
				}
				yield return this.Boot();
				// Run 0 expects false and no download, and run 1 expects true and a download;
				// either way the landing URL points into the kept data folder.
				Assert.That(this.Lines, Has.Member("OnPageDataRequestCompleted " + (run == 1 ? "true" : "false")));
				Assert.That(this.Lines.Contains("OnLandingPageDownloadSuccess"), Is.EqualTo(run == 1));
				Assert.That(this.Lines.Single(l => l.StartsWith("OnSetLandingPageURL")), Does.Contain(Application.temporaryCachePath + "/data/pages/"));
			}
		}

		[QnDTest]
		public IEnumerator UnlockCodeIsSetAndReadBack()
		{
			yield return this.Boot();
			ConsoleInput.Type("SetUnlockCode \"\"");
			ConsoleInput.Type("SetUnlockCode abc");
			yield return this.Until("OnUnlockCodeChanged abc");
			ConsoleInput.Type("GetCurrentUnlockCode");
			yield return this.Until("GetCurrentUnlockCode returned abc");
			// The code is stored in player prefs under this key.
			Assert.That(PlayerPrefs.GetString("belmevel.prefs.uc"), Is.EqualTo("abc"));

			// Clearing the output makes the next Until wait for a new event instead of matching an
			// earlier one.
			this.page.GetStringBuilder().Clear();
			ConsoleInput.Type("SetUnlockCode");
			yield return this.Until("OnUnlockCodeChanged \"\"");
			ConsoleInput.Type("GetCurrentUnlockCode");
			yield return this.Until("GetCurrentUnlockCode returned \"\"");
		}

		[QnDTest]
		public IEnumerator OpenURLGoesToTheBrowser()
		{
			yield return this.Boot();
			ConsoleInput.Type("OpenURL http://example.com/a?b=1 true");
			// The URL is printed with an [OpenURL] prefix; the trailing argument is not part of
			// that line.
			yield return this.Until("[OpenURL] http://example.com/a?b=1");
		}

		[QnDTest]
		public IEnumerator AndroidInstallsTheUIAndAnswersDialogs()
		{
			Engine.Platform = RuntimePlatform.Android;
			Engine.StreamingAssetsPath = Application.temporaryCachePath + "/StreamingAssets";
			// Packs the UI resources into the streaming assets path set just above, which Boot
			// then installs from.
			Zenvoro.Player.Program.PackUIResources();
			yield return this.Boot();
			string installDir = Application.temporaryCachePath + "/uiinstall/uiresources/1";
			Assert.That(this.Lines, Has.Member("FinishLoad file://" + installDir + "/platform.html"));
			// The install info holds escaped paths, so the expected entry is escaped the same way.
			Assert.True(File.ReadAllLines(installDir + "/_installInfo.cfg").Contains(Uri.EscapeDataString("<REL_DIR>/builtin/landing/default.html")));

			// The dialog ID 7 ties the printed dialog to the typed response.
			ConsoleInput.Type("System_Alert Title \"Hello there\" OK 7");
			yield return this.Until("Dialog 7: Title / Hello there [OK]");
			ConsoleInput.Type("dialog 7 OK");
			yield return this.Until("OnSystemDialogResponse 7 OK");
			ConsoleInput.Type("System_Choice Sure? Really Yes No 8");
			// The buttons are typed as Yes No but printed as [No] [Yes].
			yield return this.Until("Dialog 8: Sure? / Really [No] [Yes]");
			ConsoleInput.Type("dialog 8 Yes");
			yield return this.Until("OnSystemDialogResponse 8 Yes");
		}

		[QnDTest]
		public IEnumerator DiagnosticsAreLoggedToThePage()
		{
			yield return this.Boot();
			ConsoleInput.Type("DiagnosticsRequest");
			yield return this.Until("ConsoleLog");
			// Single also fails if more than one ConsoleLog line arrived.
			string log = this.Lines.Single(l => l.StartsWith("ConsoleLog"));
			Assert.That(log, Does.Contain("CurrentState").And.Contain("PlatformView").And.Contain("FOUND"));
		}

		[QnDTest]
		public IEnumerator ReturnToLandingPageUnloadsTheChannelAndLetsTheDeviceSleep()
		{
			yield return this.Boot();
			ISyncUtil sync = BelmevelResources.SharedInstance.SyncUtil;
			// The entries chain by ID, channel c1 to scene s1 to manifest m1 to file f1.
			sync.ARPFileBridge.Save(new ARPFileDBEntry { ID = "f1", ItemType = ARPFileDBEntryType.Zip, Path = Application.dataPath + "/Tests/ARP/Data/I/Scene" });
			sync.ManifestBridge.Save(new ManifestDBEntry { ID = "m1", IsOverride = true, FileIDs = new[] { "f1" } });
			sync.SceneBridge.Save(new SceneDBEntry { ID = "s1", Name = "Scene", ManifestID = "m1" });
			sync.ChannelBridge.Save(new ChannelDBEntry { ID = "c1", Name = "Channel", SceneIDs = new[] { "s1" } });
			PlayerPrefs.SetString("AppSequenceBehaviour.LastLoadedID", "c1");
			ConsoleInput.Type("LoadLastLoadedChannel");
			yield return this.Until("OnChannelLoadCompleted c1");
			// The screen stays awake while a channel is shown, and the system setting comes back
			// once the page returns to landing.
			Assert.AreEqual(SleepTimeout.NeverSleep, Screen.sleepTimeout);

			ConsoleInput.Type("ReturnToLandingPage");
			yield return this.Until("OnChannelUnloadCompleted c1");
			Assert.That(this.Lines, Has.Member("OnReturnToLandingPage"));
			Assert.AreEqual(SleepTimeout.SystemSetting, Screen.sleepTimeout);
		}
	}
}
