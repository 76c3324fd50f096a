// Photos, gallery and sharing as the page asks for them: the page events typed on the Coherent UI stand-in's
// console reach ScreenShotBridge through ARPCoherentController, and the events it sends back are read.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.Json;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content.ARP;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class PhotoTests
	{
		/// <summary>
		/// Everything the app sends to the page, captured through ConsoleInput.Output.
		/// </summary>
		private StringWriter page;
		private RuntimePlatform platform;
		/// <summary>
		/// Set by Until to the text that follows the matched prefix.
		/// </summary>
		private string found;

		/// <summary>
		/// Splits on \n and drops a trailing \r, so prefixes match with either line ending.
		/// </summary>
		private string[] Lines { get { return this.page.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray(); } }

		[QnDSetup]
		public void Setup()
		{
			this.page = new StringWriter();
			ConsoleInput.Output = this.page;
			this.platform = Engine.Platform;
			PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
			// Under the per-test temporary folder, so each test starts with an empty camera roll.
			ZenvoroSaveToCameraRoll.CameraRollPath = Application.temporaryCachePath + "/roll";
		}

		[QnDTearDown]
		public void TearDown()
		{
			ConsoleInput.Output = null;
			Engine.Platform = this.platform;
			belmevel.Internal.BelmevelResources.DestroySharedInstance();
		}

		// waits for a line sent to the page; found holds what follows the start given
		private IEnumerator Until(string start)
		{
			string line;
			// Polls once per frame with no limit of its own; only the runner's frame cap stops a
			// line that never comes.
			while ((line = this.Lines.FirstOrDefault(l => l.StartsWith(start))) == null)
			{
				yield return null;
			}
			this.found = line.Substring(start.Length).Trim();
			this.page.GetStringBuilder().Clear();
		}

		private IEnumerator OpenPage()
		{
			// The view needs a Camera on the same GameObject.
			CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
			view.Page = "coui://uiresources/platform.html";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
			yield return this.Until("FinishLoad");
			GameObject screenShot = new GameObject("ScreenShot");
			// Unity holds back Awake and OnEnable until activation, so ScreenShotBridge starts
			// with its capture behaviour already assigned.
			screenShot.SetActive(false);
			screenShot.AddComponent<ScreenShotBridge>().ScreenShotCaptureBhvr = screenShot.AddComponent<ScreenShotBehaviour>();
			screenShot.SetActive(true);
			yield return null;
		}

		private static string WritePng(string name, int width, int height, Func<int, int, Color> color)
		{
			Texture2D tex = new Texture2D(width, height);
			for (int y = 0; y < height; ++y)
				for (int x = 0; x < width; ++x)
					tex.SetPixel(x, y, color(x, y));
			string path = Path.Combine(Application.temporaryCachePath, name);
			File.WriteAllBytes(path, tex.EncodeToPNG());
			return path;
		}

		private static Texture2D ReadPng(string url)
		{
			Texture2D tex = new Texture2D(2, 2);
			Assert.True(tex.LoadImage(File.ReadAllBytes(new Uri(url).LocalPath)));
			return tex;
		}

		[QnDTest]
		public IEnumerator CaptureScreenshotWritesAScreenSizedPng()
		{
			yield return this.OpenPage();
			ConsoleInput.Type("CaptureScreenshot");
			yield return this.Until("OnNotifyScreenshotCaptured");
			StringAssert.StartsWith("file://" + Application.persistentDataPath, this.found);
			Texture2D shot = ReadPng(this.found);
			Assert.AreEqual(Screen.width, shot.width);
			Assert.AreEqual(Screen.height, shot.height);
		}

		[QnDTest]
		public IEnumerator SaveToCameraRollAddsThePhoto()
		{
			yield return this.OpenPage();
			string photo = WritePng("photo.png", 2, 2, (x, y) => Color.blue);
			ConsoleInput.Type("SaveToCameraRoll file://" + photo);
			yield return this.Until("OnNotifyScreenshotSavedToCameraRoll");
			Assert.AreEqual("file://" + photo, this.found);
			// The roll must hold exactly one file, byte for byte the saved photo.
			Assert.AreEqual(File.ReadAllBytes(photo), File.ReadAllBytes(Directory.GetFiles(ZenvoroSaveToCameraRoll.CameraRollPath).Single()));
			// A path that does not exist must produce the failure event instead.
			ConsoleInput.Type("SaveToCameraRoll " + photo + ".missing");
			yield return this.Until("OnNotifyScreenshotSavedToCameraRollFailed");
		}

		[QnDTest]
		public IEnumerator CompositeFrameLaysTheFrameOverThePhoto()
		{
			yield return this.OpenPage();
			string photo = WritePng("photo.png", 8, 8, (x, y) => Color.blue);
			string frame = WritePng("frame.png", 4, 4, (x, y) => x == 0 || y == 0 || x == 3 || y == 3 ? Color.red : Color.clear);
			ConsoleInput.Type("CompositeFrame " + photo + " file://" + frame + " false");
			// The success line carries the photo's path followed by the composite's URL, so found
			// holds that URL.
			yield return this.Until("OnTextureCompositeSuccess " + photo);
			Texture2D composite = ReadPng(this.found);
			Assert.AreEqual(8, composite.width);
			Assert.AreEqual(Color.red, composite.GetPixel(0, 0));
			// The composite keeps the photo's 8x8 size, so the frame is stretched by 2. Pixel
			// (0,0) is border red, while (4,4) maps to the frame's clear (2,2), so the photo's
			// blue shows through.
			Assert.AreEqual(Color.blue, composite.GetPixel(4, 4));
			ConsoleInput.Type("CompositeFrame " + photo + ".missing " + frame + " false");
			yield return this.Until("OnTextureCompositeFailure " + photo + ".missing");
			StringAssert.Contains("original texture", this.found);
		}

		[QnDTest]
		public IEnumerator GallerySavesListsAndRemovesAPhoto()
		{
			yield return this.OpenPage();
			string photo = WritePng("photo.png", 2, 2, (x, y) => Color.green);
			ConsoleInput.Type("Gallery_SavePhoto file://" + photo + " mine");
			yield return this.Until("OnGallerySaveSuccess");
			// The payload is a JSON string literal holding JSON text: Deserialize<string> unwraps
			// it, then JSONObject parses the object.
			string id = new JSONObject(JsonSerializer.Deserialize<string>(this.found)).GetField("id").str;
			ConsoleInput.Type("Gallery_GetAllItems mine");
			yield return this.Until("Gallery_GetAllItems returned");
			JSONObject items = new JSONObject(JsonSerializer.Deserialize<string>(this.found));
			Assert.AreEqual(1, items.Count);
			Assert.AreEqual(id, items[0].GetField("id").str);
			ConsoleInput.Type("Gallery_RemoveItem " + id);
			// Both lines are typed before any frame, so the listing runs after the removal.
			ConsoleInput.Type("Gallery_GetAllItems mine");
			yield return this.Until("Gallery_GetAllItems returned");
			// An empty list arrives as bare [] rather than a quoted string, so it is compared as
			// text.
			Assert.AreEqual("[]", this.found);
			ConsoleInput.Type("Gallery_SavePhoto " + photo + ".missing mine");
			yield return this.Until("OnGallerySaveFailed " + photo + ".missing");
		}

		[QnDTest]
		public IEnumerator ShareContentRequestReachesTheSharer()
		{
			Engine.Platform = RuntimePlatform.Android;
			yield return this.OpenPage();
			string shared = null;
			UnityEngine.Object.FindObjectOfType<ScreenShotBridge>().ShareContentRequestedEvent += delegate(string msg, string url, string imgPath) { shared = msg; };
			// The quotes keep the message as one argument. The %20 in the image URL reaches Java
			// as a space in a plain path, and the argument order becomes message, image path, URL.
			ConsoleInput.Type("ShareContentRequest \"Look at this\" http://example.com file:///tmp/a%20b.png");
			yield return this.Until("Share:");
			Assert.AreEqual("Look at this", shared);
			Assert.Contains("SharerBridge.attemptToShare('Look at this', '/tmp/a b.png', 'http://example.com')", AndroidJava.Calls);
		}
	}
}
