/*
 * On Android, unpacks the UI resources zip shipped in streaming assets into a folder under the
 * temporary cache path, then loads the next scene. Awake decides whether an install is needed and,
 * if so, builds the install enumerator, which Update advances one step per frame. Once that
 * enumerator ends, successfully or not, the next scene is loaded. A successful install stores a
 * hash of the build's version fields in PlayerPrefs, so later launches of the same build skip the
 * work.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Sets up all required UI resources for Android, eg decompress from APK to a place where they can be used with Coherent UI
	/// </summary>
	public class ARPAndroidCoherentInstaller : MonoBehaviour
	{
		public bool ForceInstall = false;
		public int NextSceneIndex = 1;

		bool ShouldInstall
		{
			get
			{
				// Checks run in order: other platforms never install, ForceInstall always does,
				// then a missing folder or a stored hash that differs from the current build
				// triggers a reinstall; the "NotFound" default never matches a hex hash.
				if( Application.platform != RuntimePlatform.Android )
					return false;
				
				if( ForceInstall )
					return true;
				
				if( !Directory.Exists(InstallDir) )
					return true;

				if( PlayerPrefs.GetString(UniqueInstallKey, "NotFound") != VersionHash )
					return true;

				return false;
			}	
		}
		
		static string VersionHash
		{
			get
			{
				string versionString = string.Format("{0}{1}{2}", ZenvoroVersion.VersionBundleIdentifier, ZenvoroVersion.VersionBuildNumber, ZenvoroVersion.VersionProductName);
				
				MD5 md5 = new MD5CryptoServiceProvider();
				// The 16-byte digest becomes 32 uppercase hex characters through
				// ByteArrayToString.
				byte[] hashBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(versionString));
				
				string versionHash = ByteArrayToString(hashBytes);
				return versionHash;
			}
		}
		
		public static string InstallDir
		{
			get
			{
				return string.Format("{0}/uiinstall/uiresources", Application.temporaryCachePath);
			}
		}
		
		void Awake()
		{
			if(!ShouldInstall)
			{
				Debug.Log("ARPAndroidCoherentInstaller.AWAKE: A");
				StartNextScene();
			}
			else
			{
				Debug.Log("ARPAndroidCoherentInstaller.AWAKE: B");
				installOp = InstallLogic();
			}
		}

		void Update()
		{
			PumpInstallOp();
		}
		
		void StartNextScene()
		{
			Debug.Log("ARPAndroidCoherentInstaller.StartNextScene: A");
			Application.LoadLevel(NextSceneIndex);
		}

		void PumpInstallOp()
		{
			if(installOp != null && !installOp.MoveNext())
				installOp = null;
			if(installOp == null)
				StartNextScene();
		}

		IEnumerator InstallLogic()
		{
			WWW zipLoader = new WWW(Application.streamingAssetsPath + "/uiresources.zip");

			while(!zipLoader.isDone)
				yield return false;

			if(!string.IsNullOrEmpty(zipLoader.error))
			{
				Debug.LogWarning("ARPAndroidCoherentInstaller.Install: failed to download zip: " + zipLoader.url + "\n" + zipLoader.error);
				yield break;
			}

			// Both temporary paths sit next to InstallDir, such as
			// .../uiinstall/uiresources_Tmp.zip, so the unpacked folder can be moved into place
			// afterwards.
			string tmpZipPath = InstallDir + "_Tmp.zip";
			string tmpUnzipDir = InstallDir + "_TmpDir";

			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(tmpZipPath));
				File.WriteAllBytes(tmpZipPath, zipLoader.bytes);
			}
			catch(System.Exception e)
			{
				Debug.LogWarning("Failed to write temporary zip file: " + tmpZipPath + "\n" + e.Message);
				yield break;
			}

			ZipUnpackOp zipUnpacker = new ZipUnpackOp(tmpZipPath, tmpUnzipDir);
			while(!zipUnpacker.IsDone)
			{
				zipUnpacker.MoveNext();
				yield return false;
			}

			if(!string.IsNullOrEmpty(zipUnpacker.Error))
			{
				Debug.LogWarning("ARPAndroidCoherentInstaller.Install: failed to unpack zip to: " + zipUnpacker.UnzipDirectory + "\n" + zipUnpacker.Error);
				yield break;
			}

			// Directory.Move fails when the target exists, so any older install is deleted first.
			if(Directory.Exists(InstallDir))
				Directory.Delete(InstallDir, true);
			Directory.Move(tmpUnzipDir, InstallDir);

			try
			{
				if(File.Exists(tmpZipPath))
					File.Delete(tmpZipPath);
			}
			catch(System.Exception e)
			{
				Debug.LogWarning("Failed to remove temporary zip file: " + tmpZipPath + "\n" + e.Message);
			}

			// Written only after a complete install; any earlier yield break leaves the old value,
			// so the install is tried again on the next launch.
			PlayerPrefs.SetString(UniqueInstallKey, VersionHash);
		}

		static string ByteArrayToString(byte[] arrInput)
		{
			int i;
			StringBuilder sOutput = new StringBuilder(arrInput.Length);
			for (i=0; i < arrInput.Length; i++)
			{
				// X2 writes each byte as two uppercase hex digits, so 10 becomes "0A".
				sOutput.Append(arrInput[i].ToString("X2"));
			}
			return sOutput.ToString();
		}

		const string UniqueInstallKey = "ARPAndroidCoherentInstaller.installkey";

		IEnumerator installOp;
	}
}
