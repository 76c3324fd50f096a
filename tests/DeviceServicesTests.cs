/*
 * Checks device services with the engine platform forced to Android: push registration through
 * NotificationUtilManager, camera authorisation messages reaching CameraAccessBehaviour listeners,
 * and mail and browser requests printed as OpenURL lines. Setup saves the real platform and clears
 * the recorded AndroidJava calls. TearDown restores the platform and destroys the notification
 * singleton, so the next test gets a freshly built bridge.
 */
using System;
using System.IO;
using NUnit.Framework;
using UnityEngine;
using Brilarex.Utils;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class DeviceServicesTests
	{
		private RuntimePlatform platform;

		[QnDSetup]
		public void Setup()
		{
			this.platform = Engine.Platform;
			Engine.Platform = RuntimePlatform.Android;
			AndroidJava.Calls.Clear();
		}

		[QnDTearDown]
		public void TearDown()
		{
			Engine.Platform = this.platform;
			NotificationUtilManager.DestroySharedInstance();
		}

		[QnDTest]
		public void PushRegistrationGivesTheDeviceToken()
		{
			INotificationBridge bridge = NotificationUtilManager.SharedInstance;
			Assert.IsInstanceOf<NotificationBridge_Android>(bridge);
			bridge.RegisterForNotifications();
			Assert.True(bridge.RemoteNoticationsEnabled);
			StringAssert.StartsWith("APA91b", bridge.GetDeviceToken());
			Assert.Contains("zenvoro.com.unitypush.UnityGCMRegistrar.init('YOUR_GCM_SENDER_ID', True)", AndroidJava.Calls);
		}

		[QnDTest]
		public void CameraAccessChangeReachesListeners()
		{
			CameraAccessBehaviour access = new GameObject("CameraAccess").AddComponent<CameraAccessBehaviour>();
			bool? authorised = null;
			access.CameraAuthorisationStatusChangedEvent += delegate(bool value) { authorised = value; };
			// A value that is neither True nor False must not reach listeners, so authorised stays
			// null.
			access.SendMessage("CameraAccessAuthorisationChanged", "maybe");
			Assert.Null(authorised);
			access.SendMessage("CameraAccessAuthorisationChanged", "False");
			Assert.AreEqual(false, authorised);
			// The event only informs listeners: the bridge manager still answers authorised.
			Assert.True(CameraAccessBridgeManager.SharedInstance.IsCameraAccessAuthorised());
		}

		[QnDTest]
		public void MailAndBrowserOpenTheirUrls()
		{
			TextWriter console = Console.Out;
			StringWriter opened = new StringWriter();
			// Console output is captured so the OpenURL lines can be read. The finally block
			// restores the real writer even if a call throws.
			Console.SetOut(opened);
			try
			{
				Zenvoro.ZenvoroMailer.Email("me@example.com", "Device info", Zenvoro.DeviceAndSystemInfo.GetInfo());
				belmevel.Internal.BelmevelBrowser browser = new belmevel.Internal.BelmevelBrowser();
				// The validation callback lets only http URLs through, so the ftp launch prints
				// nothing and exactly two lines are expected.
				browser.ValidateLaunchURLExternallyRequestCB = delegate(belmevel.Internal.IBelmevelBrowser b, ref string url) { return url.StartsWith("http"); };
				browser.LaunchURLExternally("ftp://no.example.com");
				browser.LaunchURLExternally("http://example.com");
			}
			finally
			{
				Console.SetOut(console);
			}
			string[] lines = opened.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			Assert.AreEqual(2, lines.Length);
			StringAssert.StartsWith("[OpenURL] mailto:me@example.com?subject=Device%20info&body=Device%20Platform%3A%20Android", lines[0]);
			// Screen size appears percent-encoded: a space as %20, a colon as %3A and the slash
			// between width and height as %2F.
			StringAssert.Contains("Width%20Height%3A%20" + Screen.width + "%2F" + Screen.height, lines[0]);
			Assert.AreEqual("[OpenURL] http://example.com", lines[1]);
		}
	}
}
