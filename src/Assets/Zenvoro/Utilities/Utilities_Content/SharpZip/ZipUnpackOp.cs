/*
 * Extracts a zip archive into a destination directory as a step-by-step operation driven by the
 * SimpleOperation base. The constructors store the UnzipEnumerator iterator as curOp. When
 * advanced, it opens the archive, walks its entries, writes each chosen file and yields once per
 * file written, reporting progress through the base's curProgress. Entries whose directory would
 * resolve outside the destination are skipped. The streams are kept in fields so the error handler
 * and Dispose can close any that are left open.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using eldalio.Operations;

namespace Zenvoro.Content
{
    public class ZipUnpackOp : SimpleOperation<IZipUnpackOp>, IZipUnpackOp
	{
        private string unzipDirectory;

        private Stream inStream = null;
        private Stream outStream = null;
        private ZipInputStream zStream = null;
        private bool disposed = false;

        /// <summary>
        /// With no destination given, files land in the directory that holds the archive.
        /// </summary>
        public ZipUnpackOp(string zipFilepath)
            : this(zipFilepath, Path.GetDirectoryName(zipFilepath)) { }
        public ZipUnpackOp(string zipFilepath, string destDirectory)
            : this(zipFilepath, destDirectory, null) { }

        /// <summary>
        /// A null chosenEntryPaths extracts every entry; otherwise only entries whose name exactly
        /// equals one of the listed paths are extracted.
        /// </summary>
        public ZipUnpackOp(string zipFilepath, string destDirectory, string[] chosenEntryPaths)
        {
            UnpackedFilePaths = null;
            this.curOp = UnzipEnumerator(zipFilepath, destDirectory, chosenEntryPaths);
        }


        /// <summary>
        /// The directory to which the file was unzipped. (Only true after Operation has completed)
        /// </summary>
        public string UnzipDirectory { get { return unzipDirectory; } }
        /// <summary>
        /// Gets the filepath of each file that was actually unpacked (Only true after Operation has completed)
        /// </summary>
        public string[] UnpackedFilePaths { get; private set; }

        private IEnumerator UnzipEnumerator(string atFilepath, string toDirectory, string[] chosenEntryPaths)
        {
            if (string.IsNullOrEmpty(atFilepath)) throw new Exception("No filepath was provided");
            if (string.IsNullOrEmpty(toDirectory)) throw new Exception("No directory was provided");

            // unzipDirectory is set to the full path as soon as the iterator first runs, before
            // any file is written.
            toDirectory = Path.GetFullPath(toDirectory);
            this.unzipDirectory = toDirectory;

            List<string> unpackedFiles = new List<string>();

            /// Action to take on an unzipping exception
            Action<Exception> unzipExceptionHandler = (ex) =>
            {
                if (zStream != null) zStream.Close();
                if (inStream != null) inStream.Close();
                if (outStream != null) outStream.Close();

                throw new Exception("Error unzipping. Check inner exception for more details.", ex);
            };

            // create zip filestream;
            try { inStream = File.OpenRead(atFilepath); zStream = new ZipInputStream(inStream); }
            catch (Exception ex) { unzipExceptionHandler(ex); }
            // Progress is the stream Position times the reciprocal of the archive's byte length. A
            // zero-length archive file gives a factor of 0, so no division by zero occurs.
            float oneOverZFileLength = (inStream.Length > 0 ? 1f / inStream.Length : 0);

            // go through zip contents
            for (ZipEntry zEntry = zStream.GetNextEntry(); zEntry != null; zEntry = zStream.GetNextEntry())
            {
                if (chosenEntryPaths != null && chosenEntryPaths.Any(p => p == zEntry.Name) == false)
                    continue;

                // get directory
                string tmpDirectory = Path.GetDirectoryName(zEntry.Name);
                if (!string.IsNullOrEmpty(tmpDirectory))
                    // Avoiding the system where the zip file contains a '../'
                    tmpDirectory = Path.GetFullPath(Path.Combine(toDirectory, tmpDirectory));
                else
                    tmpDirectory = toDirectory;
                // Both sides are full paths, so an entry like "../x/f.txt" under "/out" resolves
                // to "/x" and is skipped. The separator is appended so that "/outer" is not taken
                // as being inside "/out".
                if (tmpDirectory != toDirectory
                    && !tmpDirectory.StartsWith(toDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
                    continue;
                // get filename
                string tmpFileName = Path.GetFileName(zEntry.Name);

                // is it a folder?
                if (!string.IsNullOrEmpty(tmpFileName))
                {
                    // get data from entry to new file in destination path
                    try
                    {
                        // write to file at new path
                        string newFilePath = string.Format("{0}/{1}", tmpDirectory, tmpFileName);
                        // make sure the directory exists
                        Directory.CreateDirectory(tmpDirectory);
                        // File.Create overwrites any existing file at the same path.
                        outStream = File.Create(newFilePath);

                        int dataCap = 2048; // 2048 bytes read at a time
                        int size = dataCap;
                        byte[] data = new byte[dataCap];
                        while ((size = zStream.Read(data, 0, dataCap)) > 0)
                        {
                            base.curProgress = zStream.Position * oneOverZFileLength;
                            outStream.Write(data, 0, size);
                        }

                        // clean up
                        outStream.Close();
                        outStream = null;
                        unpackedFiles.Add(newFilePath);
                    }
                    catch (Exception ex) { unzipExceptionHandler(ex); }

                    // Yields once per extracted file, after the file is fully written and closed.
                    yield return false;
                }
                // Directory entries have an empty file name, so they reach this point without
                // writing anything or yielding.
                base.curProgress = zStream.Position * oneOverZFileLength;
            } // loop

            // clean up
            zStream.Close();
            zStream = null;
            inStream.Close();
            inStream = null;
            // Progress is set to 1 at the end, whatever the last Position gave.
            base.curProgress = 1f;

            // UnpackedFilePaths stays null until this point, so a failed or unfinished run leaves
            // it null.
            this.UnpackedFilePaths = unpackedFiles.ToArray();
        }

        /// <summary>
        /// Closes any stream still open and drops curOp so the operation cannot advance. The
        /// disposed flag makes repeated calls do nothing.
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
                if (outStream != null)
                { 
                    outStream.Close();
                    outStream = null;
                }
                if (zStream != null)
                {
                    zStream.Close();
                    zStream = null;
                }
                curOp = null;
            }
            disposed = true;
        }
    }
}
