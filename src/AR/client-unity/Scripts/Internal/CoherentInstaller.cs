/*
 * Decides whether the Coherent UI resources must be unpacked to local storage and, on Android,
 * runs a coroutine that downloads the resources zip, unpacks it into a fresh numbered directory
 * and writes a manifest of its files. StartInstall consults ShouldInstall, which compares a stored
 * MD5 of the build identity with the current one and, on Android, checks that every manifest file
 * still exists. A successful operation saves the install directory and version hash in
 * PlayerPrefs. Both the skipped path and the finished-operation handler raise
 * CoherentInstallCompleteEvent with the install directory, a skipped flag and any error text.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

using eldalio.Operations;

using UnityEngine;

using Zenvoro.Coherent;

namespace Zenvoro.Content
{
    public class CoherentInstaller : MonoBehaviour
    {
        /// <summary>
        /// When set, this is the base for the numbered install directories instead of the temporary
        /// cache path.
        /// </summary>
        public string CustomInstallDir;

        /// <summary>
        /// Set once an install coroutine starts and not cleared in this class, so later
        /// StartInstall calls return at once.
        /// </summary>
        private Coroutine installOp;

        public event CoherentInstallCompleteDelegate CoherentInstallCompleteEvent;

        /// <summary>
        /// Checks run cheapest first: platform, then whether the directory exists, then the version
        /// hash, then the per-file manifest check on Android.
        /// </summary>
        bool ShouldInstall
        {
            get
            {
                if (!PlatformRequiresInstall(Application.platform))
                {
                    return false;
                }
                
                // Install required data if it has not been installed already
                if (!Directory.Exists(InstallDir))
                {
                    return true;
                }
                
                // See if we've updated this app since last install
                if (CachedVersionHash != VersionHash)
                {
                    return true;
                }
                
                // Armed with prior install, see if everything was installed properly
                if (Application.platform == RuntimePlatform.Android)
                {
                    // The manifest is written by AndroidCoherentInstallOp at the end of an
                    // install; without it a reinstall is forced.
                    string cfgPath = Path.Combine(InstallDir, "_installInfo.cfg");
                    if (!File.Exists(cfgPath))
                    {
                        return true;
                    }
                    
                    try
                    {
                        // Manifest lines are URI-escaped, and lines starting with this marker are
                        // relative to the install directory. The Substring skips the marker plus
                        // one more character, the separator that followed the unpack directory.
                        // For example "<REL_DIR>/a/b.html" becomes Path.Combine(InstallDir,
                        // "a/b.html").
                        string relFilePrefix = "<REL_DIR>";
                        foreach (string escRelPath in File.ReadAllLines(cfgPath))
                        {
                            string relPath = Uri.UnescapeDataString(escRelPath);
                            if (relPath.StartsWith(relFilePrefix))
                            {
                                relPath = Path.Combine(InstallDir, relPath.Substring(relFilePrefix.Length + 1));
                            }
                            
                            // A single missing listed file is enough to trigger a full reinstall.
                            if (!File.Exists(relPath))
                            {
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Execption denotes some error (maybe a bug) in determining the install integrity, just reinstall.
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        static string VersionHash
        {
            get
            {
                // The seed joins bundle identifier, build number and product name with no
                // separators; a change to any of them gives a new hash and so a reinstall.
                string versionHashSeed = String.Format("{0}{1}{2}",
                                                       ZenvoroVersion.VersionBundleIdentifier, 
                                                       ZenvoroVersion.VersionBuildNumber,
                                                       ZenvoroVersion.VersionProductName);
                MD5 md5 = new MD5CryptoServiceProvider();
                // MD5 serves only to detect a change in the version string.
                byte[] hashBytes = md5.ComputeHash(Encoding.ASCII.GetBytes(versionHashSeed));
                // The 16 hash bytes become 32 uppercase hex characters.
                string hash = ByteArrayToString(hashBytes);
                return hash;
            }
        }

        static string CachedVersionHash
        {
            get
            {
                // The empty default never equals the 32-character VersionHash, so a first run
                // always counts as a version change.
                return PlayerPrefs.GetString("CoherentInstaller.installkey", String.Empty);
            }
            set
            {
                PlayerPrefs.SetString("CoherentInstaller.installkey", value);
            }
        }

        public string InstallDir
        {
            get
            {
                // Only Android requires an install; the stored path is empty until the first
                // successful install.
                if (PlatformRequiresInstall(Application.platform))
                {
                    return PlayerPrefs.GetString("CoherentInstaller.installdir", String.Empty);
                }
                else
                {
                    // No need to install - use the UI resources directory.
                    return ZenvoroCoherentUtils.UIResourcesPath;
                }
            }
            // Written only by OnInstallFinishedEvent after an operation reports no error.
            private set
            {
                PlayerPrefs.SetString("CoherentInstaller.installdir", value);
            }
        }

        public void StartInstall(bool force)
        {
            // Multiple calls could lead to multiple installations.
            // Just don't allow that
            if (installOp != null)
            {
                return;
            }
            
            // The force flag bypasses the checks, but the platform must still supply an operation;
            // platforms that need none report completion as skipped.
            if (ShouldInstall || force)
            {
                ICoherentInstallOp curOp = InstallOpForPlatform(Application.platform);
                if (curOp == null)
                {
                    OnInstallComplete(true, String.Empty);
                }
                else
                {
                    // The handler is attached before the coroutine starts, because Unity runs a
                    // coroutine up to its first yield inside StartCoroutine.
                    curOp.OperationFinishedEvent += OnInstallFinishedEvent;
                    installOp = StartCoroutine(curOp);
                }
            }
            else
            {
                OnInstallComplete(true, String.Empty);
            }
        }
        
        void OnInstallFinishedEvent(ICoherentInstallOp completedOp)
        {
            // The directory and hash are recorded only when the error is empty, so a failed
            // install keeps the previous directory and hash.
            if (String.IsNullOrEmpty(completedOp.Error))
            {
                InstallDir = completedOp.InstallDir;
                CachedVersionHash = VersionHash;
            }

            // Skipped is false even on failure; the error string carries the failure.
            OnInstallComplete(false, completedOp.Error);
        }
        
        static bool PlatformRequiresInstall(RuntimePlatform platform)
        {
            if (platform == RuntimePlatform.Android)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Returns null when no install is needed. Only Android requires an install, and it is
        /// handled, so the throw is not reached in the cases shown.
        /// </summary>
        ICoherentInstallOp InstallOpForPlatform(RuntimePlatform platform)
        {
            if (PlatformRequiresInstall(platform))
            {
            	if ( platform == RuntimePlatform.Android ) {
                    string suggestedDestinationDir = (!String.IsNullOrEmpty(CustomInstallDir)) ?
                        CustomInstallDir : 
                        String.Format("{0}/uiinstall/uiresources", Application.temporaryCachePath);

                    // Find a usable directory
                    string destDir;
                    // The previous directory is passed along so the operation can delete it once
                    // the new install is in place.
                    string prevDir = InstallDir;
                    int curIdx = 0;
                    // The pre-increment makes the first candidate suffix 1. For example, if
                    // ".../uiresources/1" and ".../uiresources/2" exist, destDir becomes
                    // ".../uiresources/3", and the old install stays usable until the new one is
                    // moved in.
                    while (Directory.Exists(destDir = suggestedDestinationDir + "/" + ++curIdx))
                        ;
                    return new AndroidCoherentInstallOp(destDir, prevDir);
                }
                
                throw new System.NotImplementedException("CoherentInstaller.InstallOpForPlatform: install op for platform '" + platform + "' is required.");
            }
            
            return null;
        }
        
        void OnInstallComplete(bool skipped, string err)
        {
            // InstallDir is read at raise time, so after a success it is already the new
            // directory.
            RaiseCoherentInstallCompleteEvent(InstallDir, skipped, err);
        }

        void RaiseCoherentInstallCompleteEvent(string installDir, bool skipped, string error)
        {
            if (CoherentInstallCompleteEvent != null)
            {
                CoherentInstallCompleteEvent(installDir, skipped, error);
            }
        }
        
        /// <summary>
        /// The builder's initial capacity is the byte count, half the final length; StringBuilder
        /// grows as needed.
        /// </summary>
        static string ByteArrayToString(byte[] arrInput) 
        {
            int i;
            StringBuilder sOutput = new StringBuilder(arrInput.Length);
            for (i=0; i < arrInput.Length; i++) 
            {
                sOutput.Append(arrInput[i].ToString("X2"));
            }
            return sOutput.ToString();
        }
    }

    /// <summary>
    /// Install operation whose work is the InstallLogic iterator, stored in curOp by the
    /// constructor; each failure is thrown as an exception from that iterator.
    /// </summary>
    internal class AndroidCoherentInstallOp : SimpleOperation<ICoherentInstallOp>, ICoherentInstallOp
    {
        string prevDir;

        public AndroidCoherentInstallOp (string destDir, string prevDir)
        {
            InstallDir = destDir;
            this.prevDir = prevDir;
            curOp = InstallLogic();
        }

        public string InstallDir
        {
            get;
            private set;
        }
        
        IEnumerator InstallLogic ()
        {
            // Load the UI resources zip
            WWW zipLoader = new WWW(ZenvoroCoherentUtils.UIResourcesPath);
            // Yields on every step until the download completes, so the download never blocks a
            // frame.
            while (!zipLoader.isDone)
            {
                yield return false;
            }
            
            if (!String.IsNullOrEmpty(zipLoader.error))
            {
                throw new System.Exception(
                    "AndroidCoherentInstallOp.Install: failed to download zip: " + zipLoader.url + "\n" + zipLoader.error);
            }
            
            // The temporary zip and unpack directory are siblings named with suffixes, e.g.
            // ".../uiresources/3_Tmp.zip" and ".../uiresources/3_TmpDir".
            string tmpZipPath = InstallDir + "_Tmp.zip";
            string tmpUnzipDir = InstallDir + "_TmpDir";
            
            try
            {
                // Creates the parent directory, which a fresh cache does not yet have.
                Directory.CreateDirectory(Path.GetDirectoryName(tmpZipPath));
                File.WriteAllBytes(tmpZipPath, zipLoader.bytes);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "AndroidCoherentInstallOp.Install: Failed to write temporary zip file: " + tmpZipPath, ex);
            }
            
            ZipUnpackOp zipUnpacker = new ZipUnpackOp(tmpZipPath, tmpUnzipDir);
            // The unpacker is stepped by hand, one MoveNext per yield, so unpacking is spread over
            // frames.
            while (!zipUnpacker.IsDone)
            {
                // Update zipUnpacker progress
                zipUnpacker.MoveNext();
                yield return false;
            }
            
            if (!String.IsNullOrEmpty(zipUnpacker.Error))
            {
                throw new System.Exception(
                    "AndroidCoherentInstallOp.Install: failed to unpack zip to: " + zipUnpacker.UnzipDirectory, zipUnpacker.Exception);
            }
            
            // Move the unzipped directory
            if (Directory.Exists(InstallDir))
            {
                // Any existing target is deleted first because Directory.Move fails when the
                // destination already exists.
                Directory.Delete(InstallDir, true);
            }
            Directory.Move(tmpUnzipDir, InstallDir);
            
            // Remove temporary zip file...
            try
            {
                if (File.Exists(tmpZipPath))
                {
                    File.Delete(tmpZipPath);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "AndroidCoherentInstallOp.Install: Failed to remove temporary zip file: " + tmpZipPath, ex);
            }

            // Remove the old user install...
            try
            {
                // The old install is removed only after the new one is in place, and only when it
                // is a different path from the one just installed.
                if (!String.IsNullOrEmpty(prevDir) && Directory.Exists(prevDir) && prevDir != InstallDir)
                {
                    Directory.Delete(prevDir, true);
                }
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(
                    "AndroidCoherentInstallOp.Install: Failed to remove previous install directory: " + prevDir, ex);
            }
            
            string cfgPath = Path.Combine(InstallDir, "_installInfo.cfg");
            // A manifest is generated only when the zip did not already contain one.
            if (!File.Exists(cfgPath))
            {
                // --------------------------------------------------
                // Generated from unpacked file paths
                // --------------------------------------------------
                string unpackedDir = zipUnpacker.UnzipDirectory;
                string[] unzippedPaths = zipUnpacker.UnpackedFilePaths;
                if (String.IsNullOrEmpty(unpackedDir) || unzippedPaths == null || unzippedPaths.Length == 0)
                {
                    throw new System.Exception(
                        "AndroidCoherentInstallOp.Install: Nothing appeared to be unzipped: " + unpackedDir);
                }
                
                StringBuilder sb = new StringBuilder();
                // Find the unzippedDir in each file path and strip it from each
                for (int i = 0; i < unzippedPaths.Length; ++i)
                {
                    string relPath;
                    // Paths under the unpack directory get the marker in its place, so they
                    // resolve against the final InstallDir after the move. For example
                    // ".../3_TmpDir/index.html" becomes "<REL_DIR>/index.html"; other paths are
                    // stored absolute.
                    if (unzippedPaths[i].StartsWith(unpackedDir))
                    {
                        relPath = "<REL_DIR>" + unzippedPaths[i].Substring(unpackedDir.Length);
                    }
                    else
                    {
                        relPath = unzippedPaths[i];
                    }
                    
                    // Escaping keeps each path on one line; ShouldInstall unescapes them when
                    // checking.
                    sb.AppendLine(Uri.EscapeDataString(relPath));
                }
                
                // Save into cfg file
                try
                {
                    File.WriteAllText(cfgPath, sb.ToString());
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("AndroidCoherentInstallOp.Install: Failed to create install info", ex);
                }
            }
        }
    }
}
