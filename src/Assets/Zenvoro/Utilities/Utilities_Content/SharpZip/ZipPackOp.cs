/*
 * Packs a list of files into a new zip archive as a step-by-step operation driven by the
 * SimpleOperation base. The constructor only stores the ZipEnumerator iterator as curOp; nothing
 * touches the disk until the base advances it, and each 2048-byte chunk written yields once. Entry
 * names are paths relative to the deepest directory that all inputs share, found by
 * GetSharedDirectory. The input, zip and output streams live in fields so that both the error
 * handler and Dispose can close whichever are still open.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.Zip;
using eldalio.Operations;

namespace Zenvoro.Content
{
    public class ZipPackOp : SimpleOperation<IZipPackOp>, IZipPackOp
	{        
        private string zipFilePath;

        private Stream inStream = null;
        private Stream outStream = null;
        private ZipOutputStream zStream = null;
        private bool disposed = false;

        public ZipPackOp(string[] filepathsToZip, string destFilepath)
        {
            // Iterator bodies run lazily, so the argument checks and file creation in
            // ZipEnumerator happen on the first advance, not here.
            this.curOp = ZipEnumerator(filepathsToZip, destFilepath);
        }

        /// <summary>
        /// The filepath to which the new zip file was created. (Only true after Operation has completed)
        /// </summary>
        public string ZipFilePath { get { return zipFilePath; } }

        /// <summary>
        /// Zip all files and sub-diretories in the specified directory, and save it as a ".zip", adjacent to the zipped directory.
        /// </summary>
        /// <param name="directoryToZip">The directory to be packed</param>
        public static ZipPackOp ZipDirectory(string directoryToZip)
        {
            string zipFilepath = directoryToZip;
            // Only trailing '/' characters are trimmed, so "Assets/Data/" becomes
            // "Assets/Data.zip", placed beside the directory.
            while (zipFilepath.EndsWith("/"))
                zipFilepath = zipFilepath.Remove(zipFilepath.Length - 1);
            zipFilepath += ".zip";
            return ZipDirectory(directoryToZip, zipFilepath);
        }

        /// <summary>
        /// Zip all files and sub-diretories in the specified directory, and save it at the given destination filepath
        /// </summary>
        /// <param name="directoryToZip">The directory to be packed</param>
        /// <param name="destFilepath">The filepath of the new zip-file</param>
        public static ZipPackOp ZipDirectory(string directoryToZip, string destFilepath)
        {
            string[] filepathsInDir = GetFilepathsOutOfDirectory(directoryToZip, true);
            return new ZipPackOp(filepathsInDir, destFilepath);
        }

        /// <summary>
        /// Collects files depth-first: the files directly in dir come first, then each
        /// subdirectory's files in the order Directory.GetDirectories returns them.
        /// </summary>
        private static string[] GetFilepathsOutOfDirectory(string dir, bool recursive)
        {
            List<string> outList = new List<string>();
            
            outList.AddRange(Directory.GetFiles(dir)); // Get all the files in the immediate directory
            if (recursive)
            {
                // Get all the files in sub-directories
                string[] subDirs = Directory.GetDirectories(dir);
                for (int subDir = 0; subDir < subDirs.Length; subDir++)
                {
                    outList.AddRange(GetFilepathsOutOfDirectory(subDirs[subDir], recursive));
                }
            }
            return outList.ToArray();
        }

        /// <summary>
        /// Starts from the first file's directory and narrows it against each other file's
        /// directory, keeping the longest whole-component prefix of both. For "/a/b/c/x" and
        /// "/a/b/d/y", the components of "/a/b/d" build "", "/a", "/a/b", then "/a/b/d" fails
        /// against "/a/b/c", so the result is "/a/b". An empty array gives an empty string.
        /// </summary>
        private static string GetSharedDirectory(string[] fromFilepaths)
        {
            if (fromFilepaths.Length > 0)
            {
                string commonDirectory = Path.GetDirectoryName(fromFilepaths[0]);
                char[] seperator = new char[] { Path.DirectorySeparatorChar };
                for (int cur = 0; cur < fromFilepaths.Length; cur++)
                {
                    string tmpDirectory = Path.GetDirectoryName(fromFilepaths[cur]);
                    string curDirectory = string.Empty;
                    if (tmpDirectory == commonDirectory)
                        continue;
                    string[] tmpDirectorySplit = tmpDirectory.Split(seperator);

                    string lastDirectory = commonDirectory;
                    for (int curDir = 0; curDir < tmpDirectorySplit.Length; curDir++)
                    {
                        curDirectory += tmpDirectorySplit[curDir];
                        if (!IsDirPrefix(tmpDirectory, curDirectory) || !IsDirPrefix(commonDirectory, curDirectory))
                            break;
                        lastDirectory = curDirectory;
                        curDirectory += Path.DirectorySeparatorChar;
                    }

                    commonDirectory = lastDirectory;
                }
                return commonDirectory;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Matching whole components keeps "/a/bc" from counting as inside "/a/b".
        /// </summary>
        private static bool IsDirPrefix(string path, string dir)
        {
            return path == dir || path.StartsWith(dir + Path.DirectorySeparatorChar);
        }

        private IEnumerator ZipEnumerator(string[] filepathsToZip, string destFilepath, int compressionLevel = 0)
        {
            if (filepathsToZip == null || filepathsToZip.Length == 0)
                throw new Exception("No filepaths were provided.");
            if (string.IsNullOrEmpty(destFilepath))
                throw new Exception("No destination directory was provided.");

            // Closes any stream opened so far, then throws a new exception that wraps the
            // original, so a failure ends the iteration with the cause as InnerException.
            Action<Exception> zipExceptionHandler = (ex) =>
            {
                if (zStream != null) zStream.Close();
                if (inStream != null) inStream.Close();
                if (outStream != null) outStream.Close();

                throw new Exception("Error zipping. Check inner exception for more details.", ex);
            };
            // create zip file
            try
            {
                outStream = File.Create(destFilepath);
                zStream = new ZipOutputStream(outStream);
                // compressionLevel defaults to 0 and no caller here passes another value, so data
                // is written at deflate level 0, without compression.
                zStream.SetLevel(compressionLevel);
            }
            catch (Exception ex)
            {
                zipExceptionHandler(ex);
            }
            string commonDir = GetSharedDirectory(filepathsToZip);



            for (int i = 0; i < filepathsToZip.Length; i++)
            {
                // get file name/rel path
                string curPath = filepathsToZip[i];
                // The extra 1 drops the separator after the shared directory: with shared
                // directory "/a/b", "/a/b/c/x.txt" becomes "c/x.txt". With no shared directory the
                // full path is kept, and CleanName reduces it.
                string relPath = !string.IsNullOrEmpty(commonDir) ? curPath.Remove(0, commonDir.Length + 1) : curPath;
                try
                {
                    ZipEntry entry = new ZipEntry(ZipEntry.CleanName(relPath)); //strip away abs path
                    entry.DateTime = DateTime.UtcNow;
                    inStream = File.OpenRead(curPath);
                    entry.Size = inStream.Length;
                    zStream.PutNextEntry(entry);
                }
                catch (Exception ex)
                {
                    zipExceptionHandler(ex);
                }

                // write file and update progress
                int dataCap = 2048; // 2048 bytes read at a time
                int size = dataCap;
                byte[] data = new byte[dataCap];
                // size starts at dataCap so the loop runs at least once, and it stops when Read
                // returns 0. The iterator yields after every non-empty chunk, so the operation
                // advances 2048 bytes at a time.
                while (size > 0)
                {
                    try
                    {
                        size = inStream.Read(data, 0, dataCap);
                        zStream.Write(data, 0, size);
                    }
                    catch (Exception ex) { zipExceptionHandler(ex); }
                    if (size > 0)
                        yield return false;
                }

                // clean up            
                zStream.CloseEntry();
                inStream.Close(); inStream = null;
            }

            // clean up
            zStream.Finish();
            zStream.Close();
            zStream = null;
            outStream.Close();
            outStream = null;

            // ZipFilePath is assigned only after every stream is closed, so it stays null while
            // the operation runs and after a failure.
            this.zipFilePath = destFilepath;
        }

        /// <summary>
        /// Closes whichever streams are still open and drops curOp so the operation cannot advance
        /// further. The disposed flag turns repeated calls into no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (inStream != null)
                {
                    inStream.Close();
                    inStream = null;
                }
                if (zStream != null)
                {
                    zStream.Close();
                    zStream = null;
                }
                if (outStream != null)
                { 
                    outStream.Close();
                    outStream = null;
                }
                curOp = null;
            }
            disposed = true;
        }
    }
}
