/*
 * Runs one cache write as a stepwise operation: the bytes or source file are first written or
 * moved to a temporary path, then that file is handed to a FileCacheDB under the entry's key,
 * after which FullFilePath and CacheTime are read back from the database. The public constructors
 * store a factory that RunCacheOp invokes on its first step, so validation and file access happen
 * while the entry is being stepped, not at construction. On failure the entry disposes itself,
 * which deletes the temp file, and then throws. CreateFinishedEntry instead builds an inert entry
 * describing a file already in the cache.
 */
using System;
using System.Collections;
using System.IO;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.Cache
{
	public class FileCacheEntry : SimpleOperation<IFileCacheEntry>, IFileCacheEntry, ICompletionChecker
	{
		private string tmpDestFilePath;
		private FileCacheDB destDB;
		private bool disposed = false;

		// Task members
		private FileWriteOperation fileSaveOp;
		
		// Constructors

		public FileCacheEntry(string key, FileCacheDB destDB, string destFilePath, DateTime cacheTime, string originalFilePath, bool copy) : this(key, destDB, destFilePath) {
			// The delegate defers GetCacheOp until RunCacheOp starts, so its argument checks throw
			// during stepping rather than here.
			this.SetCurrentOp(delegate() {
				return GetCacheOp(originalFilePath, copy);
			}, cacheTime);
		}
		
		public FileCacheEntry(string key, FileCacheDB destDB, string destFilePath, DateTime cacheTime, byte[] bytes) : this(key, destDB, destFilePath) {
			this.SetCurrentOp(delegate() {
				// The byte array is only wrapped in a MemoryStream here; nothing is written until
				// the entry is stepped.
				return GetCacheOp(new MemoryStream (bytes));
			}, cacheTime);
		}
		
		private FileCacheEntry(string key, FileCacheDB destDB, string destFilePath) {
			this.Key = key;
			this.destDB = destDB;
			// This is only a temporary location. SaveID is later called on it with copy false, and
			// FullFilePath comes from the database afterwards.
			this.tmpDestFilePath = destFilePath;
			this.Cancelled = false;
		}

		private FileCacheEntry () {
		}

		/* Public Functions */

		public string Key {
			get;
			private set;
		}

		public string FullFilePath {
			get;
			private set;
		}

		public DateTime? CacheTime {
			get;
			private set;
		}

		public bool Cancelled {
			get;
			private set;
		}

		public static FileCacheEntry CreateFinishedEntry (string key, string fullFilePath, DateTime? cacheTime)
		{
			// A null operation and progress of 1 mark the entry as finished, and with no temp path
			// set, disposing it deletes nothing.
			return new FileCacheEntry () {
				Key = key,
				FullFilePath = fullFilePath,
				CacheTime = cacheTime,
				Cancelled = false,
				curOp = null,
				curProgress = 1f
			};
		}

		public void Cancel ()
		{
			// Only an entry that still has an operation can be cancelled. curOp is cleared before
			// Dispose, then replaced with an empty iterator and stepped once, so the entry ends
			// with Cancelled true and its temp file deleted.
			if (curOp != null) {
				this.curOp = null;
				this.Cancelled = true;
				this.Dispose ();
				this.curOp = CancelOp ();
				this.MoveNext ();
			}
		}
		
		/* Class Overrides */
		
		protected override void Dispose (bool disposing)
		{
			// The flag makes repeated disposal a no-op; both ThrowException and Cancel call
			// Dispose.
			if (!disposed) {
				if (disposing) {
					// Dispose child
					if (fileSaveOp != null) {
						fileSaveOp.Dispose();
						fileSaveOp = null;
					}
					
					// Cleanup
					if (!string.IsNullOrEmpty (tmpDestFilePath) && (File.Exists (tmpDestFilePath))) {
						try {
							File.Delete (tmpDestFilePath);
							this.tmpDestFilePath = null;
						} catch {
						}
					}
				}
				curOp = null;
			}
			disposed = true;
		}
		
		/* Private */
		
		private IEnumerator RunCacheOp (Func<IEnumerator> factoryFunc, DateTime cacheTime)
		{
			// Throws at the first step when no database is set, before the factory runs.
			if (destDB == null) {
				this.ThrowException (new System.Exception ("No db provided to save to"));
			}
			IEnumerator logicToRun = factoryFunc ();
			// Each inner step yields once, so one MoveNext from the manager advances the write by
			// one step.
			while (logicToRun.MoveNext()) {
				yield return false;
			}

			// After the write, the temp file is passed to SaveID with copy false, and the entry's
			// path and time are read back from the database rather than taken from the temp path.
			if (destDB != null) {
				if (!destDB.SaveID (this.Key, false, this.tmpDestFilePath, cacheTime)) {
					this.ThrowException (new System.Exception ("Failed to save to db: " + this.Key));
				}
				this.FullFilePath = destDB.FindFilepath (this.Key);
				this.CacheTime = destDB.GetCacheTimeUTC (this.Key);
			}
		}
		
		private IEnumerator GetCacheOp (string originalFilePath, bool copy)
		{
			if (string.IsNullOrEmpty (this.tmpDestFilePath)) {
				this.ThrowException (new System.Exception ("Invalid destination path provided, was null or empty"));
			}
			if (string.IsNullOrEmpty (originalFilePath)) {
				this.ThrowException (new System.Exception ("Invalid original path provided, was null or empty"));
			}
			if (!File.Exists (originalFilePath)) {
				this.ThrowException (new System.Exception ("Invalid original path provided, file does not exist at " + originalFilePath));
			}
			// Comparing full paths catches relative and absolute spellings of one file. The temp
			// path is cleared first so that the Dispose inside ThrowException cannot delete the
			// source.
			if (Path.GetFullPath (this.tmpDestFilePath) == Path.GetFullPath (originalFilePath)) {
				Debug.LogWarning ("Invalid paths provided, paths cannot match. Will not destroy file at: " + this.tmpDestFilePath);
				this.tmpDestFilePath = null;
				this.ThrowException (new System.Exception ("Invalid paths provided, both point to same file " + originalFilePath));
			} 
			if (copy) {
				return FileSaveOp (new FileWriteOperation (originalFilePath, this.tmpDestFilePath, 4096), 1f);
			} else {
				return MoveFileOp (originalFilePath);
			}
		}
		
		private IEnumerator GetCacheOp (Stream dataStream)
		{
			if (string.IsNullOrEmpty (this.tmpDestFilePath)) {
				this.ThrowException (new System.Exception ("Invalid destination path provided, was null or empty"));
			}
			if (File.Exists (this.tmpDestFilePath)) {
				File.Delete (this.tmpDestFilePath);
			}
			return FileSaveOp (new FileWriteOperation (dataStream, this.tmpDestFilePath, 4096), 1f);
		}
		
		private IEnumerator FileSaveOp (FileWriteOperation toRun, float mbPerStep)
		{
			this.fileSaveOp = toRun;
			// Converts megabytes per step into buffer reads per step. With a 4096-byte buffer, 1 /
			// (4096 / 1048576) = 256 reads per MoveNext. A non-positive rate or buffer size gives
			// 0.
			this.fileSaveOp.StepsPerMove = (mbPerStep <= 0f || fileSaveOp.BufferSize <= 0) ? 0 : (uint)(mbPerStep / (this.fileSaveOp.BufferSize / 1048576f));
			while (!this.fileSaveOp.IsDone) {
				this.fileSaveOp.MoveNext ();
				this.curProgress = this.fileSaveOp.Progress;
				yield return false;
			}
			// The write operation reports failure through Error rather than by throwing, so it is
			// checked after the loop.
			if (!string.IsNullOrEmpty (this.fileSaveOp.Error)) {
				this.ThrowException (new System.Exception ("Failed to save file at: " + this.fileSaveOp.FilePath, this.fileSaveOp.Exception));
			}
		}
		
		private IEnumerator MoveFileOp (string originalFilePath)
		{
			// Any file already at the temp path is removed first because File.Move fails when the
			// destination exists.
			if (File.Exists (this.tmpDestFilePath)) {
				File.Delete (this.tmpDestFilePath);
			}
			File.Move (originalFilePath, this.tmpDestFilePath);
			yield break;
		}
		
		private void SetCurrentOp (Func<IEnumerator> factoryFunc, DateTime cacheTime)
		{
			this.curOp = RunCacheOp (factoryFunc, cacheTime);
		}
		
		private IEnumerator CancelOp ()
		{
			yield break;
		}
		
		private void ThrowException (string msg)
		{
			this.ThrowException (new System.Exception (msg));
		}
		
		private void ThrowException (System.Exception ex)
		{
			Dispose ();
			throw ex;
		}
	}
}
