// The start of the app as the page sees it: the PlatformView plays the page on the console (the Coherent UI
// stand-in), so each test types page events and reads the events the app sends back.
using System.Collections;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content.ARP;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class StartTests
	{
		private StringWriter page;
		private RuntimePlatform platform;

		private string[] Lines { get { return this.page.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); } }

		[QnDSetup]
		public void Setup()
		{
			this.page = new StringWriter();
			ConsoleInput.Output = this.page;
			this.platform = Engine.Platform;
			PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
		}

		[QnDTearDown]
		public void TearDown()
		{
			ConsoleInput.Output = null;
			Engine.Platform = this.platform;
		}

		private IEnumerator Until(string line)
		{
			while (!this.Lines.Any(l => l.StartsWith(line)))
			{
				yield return null;
			}
		}

		private IEnumerator OpenPlatformView()
		{
			CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
			view.Page = "coui://uiresources/platform.html";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
			yield return this.Until("FinishLoad");
			ConsoleInput.Type("DocumentReady");
			yield return this.Until("DocumentReadyReceived");
		}

		[QnDTest]
		public IEnumerator AlertAndChoiceDialogsAnswerThePage()
		{
			Engine.Platform = RuntimePlatform.Android;
			ARPAlertBridgeManager.InitSharedInstance();
			yield return this.OpenPlatformView();
			ConsoleInput.Type("System_Alert Title \"Hello there\" OK 7");
			yield return this.Until("Dialog 7: Title / Hello there [OK]");
			ConsoleInput.Type("dialog 7 OK");
			yield return this.Until("OnSystemDialogResponse 7 OK");
			ConsoleInput.Type("System_Choice Sure? Really Yes No 8");
			yield return this.Until("Dialog 8: Sure? / Really [No] [Yes]");
			ConsoleInput.Type("dialog 8 Yes");
			yield return this.Until("OnSystemDialogResponse 8 Yes");
		}
	}
}
