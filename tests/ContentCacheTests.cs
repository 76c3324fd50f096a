// A zip from the server stand-in through UniWebBridge into the download cache, unzipped by
// PostCacheUnzipOp, then a 304 that keeps the cached file; ZipPackOp and ZipUnpackOp round trip.
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.Cache;
using Zenvoro.Server;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class ContentCacheTests
	{
		/// <summary>
		/// Expected contents for both tests. The server is rooted at this folder's parent, and
		/// ZipPackOp packs this folder directly, so both results are compared against it.
		/// </summary>
		private static string SceneDir
		{
			get { return Application.dataPath + "/Tests/Zenvoro/Data/I/Server/Scene"; }
		}

		[QnDTest]
		public IEnumerator ServerZipIsCachedUnzippedAndKeptOn304()
		{
			string exportDir = Application.temporaryCachePath + "/scene";
			// Binding to port 0 makes the OS choose a free loopback port. The listener is stopped
			// at once so AppServer can bind that same number.
			var port = new TcpListener(IPAddress.Loopback, 0);
			port.Start();
			int portNumber = ((IPEndPoint)port.LocalEndpoint).Port;
			port.Stop();
			using (var server = new AppServer(portNumber, Path.GetDirectoryName(SceneDir)))
			{
				server.Start();
				DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<UniWebBridge>());
				var map = new DownloadCacheInstructionMap("http://127.0.0.1:" + portNumber + "/Scene.zip");
				// The post-download callback unzips the cached zip into exportDir.
				map.PostDownloadCB = PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc(exportDir);

				IDownloadCacheEntry entry = DownloadCacheManager.SharedInstance.DownloadUrl(map);
				// Each yield lets the runner step one engine frame. A download that never finishes
				// ends at the runner's frame cap.
				while (!entry.IsDone)
				{
					yield return null;
				}
				Assert.IsNull(entry.Error);
				// Nothing was cached yet, so the first download must write the cache.
				Assert.IsTrue(entry.UpdatedCache);
				AssertSameFiles(SceneDir, exportDir);
				// The path and bytes are kept to prove that the second request leaves the cached
				// file untouched.
				string cachedPath = entry.FullFilePath;
				byte[] cachedBytes = File.ReadAllBytes(cachedPath);

				Directory.Delete(exportDir, true);
				entry = DownloadCacheManager.SharedInstance.DownloadUrl(map);
				while (!entry.IsDone)
				{
					yield return null;
				}
				Assert.IsNull(entry.Error);
				Assert.IsFalse(entry.UpdatedCache, "a 304 leaves the cache as it was");
				Assert.AreEqual(cachedPath, entry.FullFilePath);
				Assert.AreEqual(cachedBytes, File.ReadAllBytes(entry.FullFilePath));
				Assert.IsFalse(Directory.Exists(exportDir), "nothing new to unzip");
			}
			DownloadCacheEntry.ResetWebBridgeResolver();
		}

		[QnDTest]
		public IEnumerator ZipPackOpAndZipUnpackOpRoundTrip()
		{
			string unpackDir = Application.temporaryCachePath + "/unpacked";
			// The op does its work only when MoveNext is called, once per frame here, until it
			// returns false.
			ZipPackOp pack = ZipPackOp.ZipDirectory(SceneDir, Application.temporaryCachePath + "/Scene.zip");
			while (pack.MoveNext())
			{
				yield return null;
			}
			Assert.IsNull(pack.Error);

			var unpack = new ZipUnpackOp(pack.ZipFilePath, unpackDir);
			while (unpack.MoveNext())
			{
				yield return null;
			}
			Assert.IsNull(unpack.Error);
			// Two files are expected, so the scene folder holds two files across all its
			// subfolders.
			Assert.AreEqual(2, unpack.UnpackedFilePaths.Length);
			AssertSameFiles(SceneDir, unpackDir);
		}

		/// <summary>
		/// Compares the sorted relative paths first, so a missing or extra file fails there. Then
		/// it compares the bytes of each file, passing the relative path as the failure message.
		/// </summary>
		private static void AssertSameFiles(string expectedDir, string actualDir)
		{
			string[] expected = Directory.GetFiles(expectedDir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(expectedDir, f)).OrderBy(f => f).ToArray();
			string[] actual = Directory.GetFiles(actualDir, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(actualDir, f)).OrderBy(f => f).ToArray();
			Assert.AreEqual(expected, actual);
			foreach (string f in expected)
			{
				Assert.AreEqual(File.ReadAllBytes(Path.Combine(expectedDir, f)), File.ReadAllBytes(Path.Combine(actualDir, f)), f);
			}
		}
	}
}
