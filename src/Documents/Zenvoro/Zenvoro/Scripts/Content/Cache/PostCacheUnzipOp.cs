/*
 * Unzips a downloaded cache entry's file as a stepwise operation and installs the result in an
 * export directory. The files are unpacked into a sibling temp directory, optionally checked by a
 * validity callback, then processed by an optional post-unpack coroutine, and only after that
 * moved into place to replace the export directory. Progress is reported as half unzip and half
 * post-processing. On each failure path shown, the temp directory is deleted before an exception
 * is thrown, and disposal deletes it if it is still there. The static factories wrap construction
 * in a PostDownloadLogicFactory delegate.
 */
using System.Collections;
using System.IO;
using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	public class PostCacheUnzipOp : SimpleOperation<PostCacheUnzipOp>
	{
		private DirectoryInfo tmpUnpackDirectory;
		
		public PostCacheUnzipOp (string exportDir, UnpackValidityDelegate unpackValidityCB, PostUnpackLogicDelegate postUnpackLogicCB, IDownloadCacheEntry forEntry, ProgressDelegate progressCB, bool skipRunIfCacheNotUpdated) :
			this (exportDir, forEntry, progressCB, skipRunIfCacheNotUpdated)
		{
			this.UnpackValidityCB = unpackValidityCB;
			this.PostUnpackLogicCB = postUnpackLogicCB;
		}

		public PostCacheUnzipOp (string exportDir, IDownloadCacheEntry forEntry, ProgressDelegate progressCB, bool skipRunIfCacheNotUpdated)
		{
			this.ExportDir = exportDir;
			this.SkipRunIfCacheNotUpdated = skipRunIfCacheNotUpdated;
			// The iterator is created here, but its body, including the skip check, runs only when
			// the operation is stepped.
			this.curOp = PostDownloadOperation (forEntry, progressCB);
		}

		public string UnpackDirectory { get; private set; }

		public string ExportDir { 
			get; 
			private set; 
		}

		private UnpackValidityDelegate UnpackValidityCB { get; set; }

		private PostUnpackLogicDelegate PostUnpackLogicCB { get; set; }

		private bool SkipRunIfCacheNotUpdated { get; set; }

		public static PostDownloadLogicFactory GeneratePostDownloadLogicFactoryFunc (string exportDir, UnpackValidityDelegate unpackValidityCB, PostUnpackLogicDelegate postUnpackLogicCB, bool skipRunIfCacheNotUpdated = true)
		{
			return delegate(IDownloadCacheEntry forEntry, ProgressDelegate progressCB) {
				return new PostCacheUnzipOp(exportDir,
					unpackValidityCB,
					postUnpackLogicCB,
					forEntry,
					progressCB,
					skipRunIfCacheNotUpdated);
			};
		}

		public static PostDownloadLogicFactory GeneratePostDownloadLogicFactoryFunc (string exportDir, bool skipRunIfCacheNotUpdated = true)
		{
			return delegate(IDownloadCacheEntry forEntry, ProgressDelegate progressCB) {
				return new PostCacheUnzipOp(exportDir,
					forEntry,
					progressCB, 
					skipRunIfCacheNotUpdated);
			};
		}

		/*
		 * OPERATION FUNCTIONS 
		 */

		private IEnumerator PostDownloadOperation (IDownloadCacheEntry forEntry, ProgressDelegate progressCB)
		{
			// With skipping on, an entry whose cache was not updated finishes at once without
			// touching any directory, and UnpackDirectory stays null.
			if (!forEntry.UpdatedCache && SkipRunIfCacheNotUpdated) {
				yield break;
			}


			// Perform unzip op.
			string dlARPFilepath = forEntry.FullFilePath;

			string unpackDir = ExportDir;
			if (string.IsNullOrEmpty (unpackDir)) {
				// Without an export dir, a fresh directory under the temporary cache path's unpack
				// folder becomes the target.
				unpackDir = GenerateUniqueDir (UnityEngine.Application.temporaryCachePath + "/unpack").FullName;
			}

			// Trailing separators are trimmed so that out/ becomes out and the temp dir outtmp
			// sits beside the target rather than inside it, which lets the later move replace the
			// target.
			this.tmpUnpackDirectory = GenerateUniqueDir (unpackDir.TrimEnd (Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + "tmp");
			this.tmpUnpackDirectory.Create ();
			ZipUnpackOp unpacker = new ZipUnpackOp (dlARPFilepath,
				                      this.tmpUnpackDirectory.FullName);
			while (!unpacker.IsDone) {
				unpacker.MoveNext ();
				// Unzip progress fills the first half: 0.6 unzipped gives (0.6 + 0) * 0.5 = 0.3.
				progressCB (CalcProgress (unpacker.Progress, 0f));
				yield return false;
			}
			if (!string.IsNullOrEmpty (unpacker.Error)) {
				if (this.tmpUnpackDirectory.Exists) {
					this.tmpUnpackDirectory.Delete (true);
				}
				throw new System.Exception("Failed to unpack download for: " + forEntry.Url, unpacker.Exception);
			}

			// Set before validation, so it names the intended target even if a later step throws.
			UnpackDirectory = unpackDir;


			progressCB (CalcProgress (1f, 0f));

			if (this.UnpackValidityCB != null) {
				// Check we are refreshed
				System.Exception caughtEx = null;
				bool validDL;
				try {
					// The callback inspects the temp directory, not the final one. An exception
					// from it counts as invalid and becomes the inner exception.
					validDL = this.UnpackValidityCB (this.tmpUnpackDirectory.FullName, forEntry);
				} catch (System.Exception ex) {
					validDL = false;
					caughtEx = ex;
				}
				if (!validDL) {
					if (this.tmpUnpackDirectory.Exists) {
						this.tmpUnpackDirectory.Delete (true);
					}
					if (caughtEx != null) {
						throw new System.Exception ("Failed to process download for: " + forEntry.Url, caughtEx);
					} else {
						throw new System.Exception ("Failed to process download for: " + forEntry.Url);
					}
				}
			}

			if (this.PostUnpackLogicCB != null) {
				// Post-processing progress fills the second half: 0.5 gives (1 + 0.5) * 0.5 =
				// 0.75.
				IEnumerator postProcessOp = this.PostUnpackLogicCB (this.tmpUnpackDirectory.FullName, forEntry, delegate(float cb_progress) {
				progressCB (CalcProgress (1f, cb_progress));
				});
				while (postProcessOp != null) {
					try {
						// Only MoveNext is guarded. The coroutine ends when MoveNext returns
						// false, and a throw from it deletes the temp dir and is rethrown wrapped.
						if (!postProcessOp.MoveNext ()) {
							postProcessOp = null;
						}
					} catch (System.Exception ex) {
						postProcessOp = null;
						if (this.tmpUnpackDirectory.Exists) {
							this.tmpUnpackDirectory.Delete (true);
						}
						throw new System.Exception ("Failed to perform post process unpack logic for: " + forEntry.Url, ex);
					}
					// No frame is yielded after the last step, so the move follows immediately.
					if (postProcessOp != null) {
						yield return false;
					}
				}
			}

			progressCB (CalcProgress (1f, 1f));

			// Move to ARP dir
			try {
				// The existing target is deleted first because DirectoryInfo.MoveTo fails when the
				// destination exists.
				if (Directory.Exists(unpackDir)) {
					Directory.Delete(unpackDir, true);
				}
				this.tmpUnpackDirectory.MoveTo (unpackDir);
				// Cleared after the move so that Dispose does not delete the installed content.
				this.tmpUnpackDirectory = null;
			} catch (System.Exception ex) {
				if (this.tmpUnpackDirectory.Exists) {
					this.tmpUnpackDirectory.Delete (true);
				}
				throw new System.Exception ("Failed to move unpacked content into directory for: " + forEntry.Url, ex);
			}
		}

		private DirectoryInfo GenerateUniqueDir (string fromDir)
		{
			if (Directory.Exists (fromDir)) {
				string pre = fromDir;
				int incr = 0;
				// Appends a counter to the original name until the name is free: if outtmp exists,
				// outtmp0 is tried next, then outtmp1.
				while (Directory.Exists (fromDir)) {
					fromDir = pre + incr;
					incr++;
				}
			}
			return new DirectoryInfo (fromDir);
		}


		protected override void Dispose (bool disposing)
		{
			// Delete any tmp dir associated with this op to stop too many tmp dirs from being generated
			if (this.tmpUnpackDirectory != null) {
				try {
					if (this.tmpUnpackDirectory.Exists) {
						this.tmpUnpackDirectory.Delete (true);
					}
					this.tmpUnpackDirectory = null;
				} catch {
				}
			}
			base.Dispose (disposing);
		}

		private float CalcProgress (float progressUnpack, float progressPostUnpack)
		{
			// Both inputs range from 0 to 1, so the result also stays in 0 to 1.
			return (progressUnpack + progressPostUnpack) * 0.5f;
		}
	}
}
