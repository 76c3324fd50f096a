/*
 * Provides a shared cache manager as a Unity component and drives cache writes from its frame
 * updates. SharedInstance reuses a FileCacheManagerBehaviour whose storage dir is the Cache folder
 * under the temporary cache path, or creates one on a persistent GameObject. CacheAsync creates a
 * FileCacheEntry that writes through a unique temp file, subscribes to its finished event and adds
 * it to a list that Update steps once per frame until done; Cache steps the same kind of entry to
 * completion at once. Lookups check running entries first, then the FileCacheDB. Finished entries
 * raise a complete, failed or cancelled event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenvoro.Content.Cache
{
	// ONLY ONE INSTANCE IS ALLOWED FOR A GIVEN CACHE DIR
	public class FileCacheManager
	{
		/// <summary>
		/// Holds the shared instance. Unity's null check also treats a destroyed component as null,
		/// so a destroyed instance is looked up again or recreated.
		/// </summary>
		private static FileCacheManagerBehaviour cachedInstance;

		public static IFileCacheManager SharedInstance {
			get { 
				if (cachedInstance == null) {
					FileCacheManagerBehaviour[] fcms = GameObject.FindObjectsOfType<FileCacheManagerBehaviour> ();
					string storageDir = Application.temporaryCachePath + "/Cache";
					if (fcms != null) {
						for (int i = 0; i < fcms.Length; i++) {
							// Only a component whose storage dir matches exactly is reused;
							// components with other dirs are left alone.
							if (fcms [i].StorageDir == storageDir) {
								cachedInstance = fcms [i];
								break;
							}
						}
					}

					if (cachedInstance == null) {
						cachedInstance = new GameObject ("FileCacher").AddComponent<FileCacheManagerBehaviour> ();
						// The object survives scene loads, so running entries keep being stepped
						// by Update.
						GameObject.DontDestroyOnLoad (cachedInstance.gameObject);
						cachedInstance.SetStorageDir (storageDir);
					}
				}
				return cachedInstance;
			}
		}
	}

	public class FileCacheManagerBehaviour : MonoBehaviour, IFileCacheManager
	{
		private FileCacheDB cachedDB;

		// The current operations run and not finished accross the world
		private List<FileCacheEntry> cachingEntries = new List<FileCacheEntry>();

		// constructors

		public FileCacheManagerBehaviour ()
		{
		}

		public event IFileCacheManagerEntryDelegate CacheCompleteEvent;
		
		public event IFileCacheManagerEntryDelegate CacheFailedEvent;
		
		public event IFileCacheManagerEntryDelegate CacheCancelledEvent;
		
		// Private Members

		private FileCacheDB DB { get { return this.cachedDB; } }

		// Inherited members

		void Update ()
		{
			PumpOperations ();
		}

		void OnDestroy ()
		{
			// Entries still running when the component is destroyed are cancelled, which deletes
			// their temp files.
			CancelAllCurrentlyCachingKeys ();
		}

		public void SetStorageDir (string storageDir)
		{
			// Running entries are cancelled before the old database is replaced, because each
			// entry keeps the database it was created with.
			if (this.cachedDB != null) {
				CancelAllCurrentlyCachingKeys ();
			}

			this.cachedDB = new FileCacheDB (storageDir);
		}

		public string StorageDir { 
			get { 
				return this.DB == null ? string.Empty : this.DB.RootDir; 
			} 
		}
		
		public IFileCacheEntry Cache (string key, DateTime cacheTime, byte[] bytes)
		{
			IFileCacheEntry op = CacheAsync (key, cacheTime, bytes);
			// Steps the new entry until it is done within this call, so its save has completed
			// before it is returned.
			return this.PerformFinishCacheOp (op as FileCacheEntry);
		}

		public IFileCacheEntry Cache (string key, DateTime cacheTime, string filepath, bool copy)
		{
			IFileCacheEntry op = CacheAsync (key, cacheTime, filepath, copy);
			return PerformFinishCacheOp (op as FileCacheEntry);
		}

		public IFileCacheEntry CacheAsync (string key, DateTime cacheTime, byte[] bytes)
		{
			if (string.IsNullOrEmpty (key)) {
				throw new ArgumentNullException ("key", "No key provided");
			}
			// Starting a key that is already running cancels the older entry, so lookups find at
			// most one running entry per key.
			if (IsCurrentlyCaching (key)) {
				this.CancelCache (key);
			}
			// Each entry gets a fresh temp file in the temporary cache path; entries built from
			// bytes get no extension.
			FileCacheEntry entryToReturn = new FileCacheEntry (key, DB, GenerateUniqueTmpPath(UnityEngine.Application.temporaryCachePath, string.Empty), cacheTime, bytes);
			entryToReturn.OperationFinishedEvent += HandleOperationFinishedEvent;
			this.cachingEntries.Add (entryToReturn);
			return entryToReturn;
		}

		public IFileCacheEntry CacheAsync (string key, DateTime cacheTime, string filepath, bool copy)
		{
			if (string.IsNullOrEmpty (key)) {
				throw new ArgumentNullException ("key", "No key provided");
			}
			if (IsCurrentlyCaching (key)) {
				this.CancelCache (key);
			}
			// The temp file keeps the source extension, so photo.png leads to a temp name such as
			// fc<ticks>_1.png.
			FileCacheEntry entryToReturn = new FileCacheEntry (key, DB, GenerateUniqueTmpPath(Application.temporaryCachePath, Path.GetExtension(filepath)), cacheTime, filepath, copy);
			entryToReturn.OperationFinishedEvent += HandleOperationFinishedEvent;
			this.cachingEntries.Add (entryToReturn);
			return entryToReturn;
		}

		public IFileCacheEntry GetEntry (string forKey)
		{
			// GetEntry prefers a running entry for the key over a saved one, while GetCachedEntry
			// looks only in the database.
			return PerformFindEntry (forKey, true, true);
		}

		public IFileCacheEntry GetCachedEntry (string key)
		{
			return PerformFindEntry (key, true, false);
		}

		public string[] GetAllKeys ()
		{
			return this.DB == null ? (new string[] { }) : DB.GetIDs ();
		}
		
		public bool IsCurrentlyCaching (string key)
		{
			return FindCurrentlyCachingIndex (key) != -1;
		}
		
		public bool CancelCache (string key)
		{
			if (string.IsNullOrEmpty (key)) {
				return false;
			}
			FileCacheEntry currentEntry = FindCurrentlyCachingEntry (key);
			if (currentEntry == null) {
				return false;
			}
			currentEntry.Cancel ();
			return currentEntry.Cancelled;
		}
		
		public void CancelAllCurrentlyCachingKeys ()
		{
			for (int i = 0; i < this.cachingEntries.Count; i++) {
				this.CancelCache (this.cachingEntries [i].Key);
			}
		}
		
		public bool HasEntry (string forKey)
		{
			return this.GetEntry (forKey) != null;
		}
		
		public bool HasCachedEntry (string forKey)
		{
			return this.GetCachedEntry (forKey) != null;
		}

		public bool RemoveEntry (string forKey)
		{
			if (DB == null) {
				return false;
			}
			return DB.RemoveID (forKey);
		}
		
		public bool RemoveAllEntries ()
		{
			if (DB == null) {
				return false;
			}
			DB.RemoveAll ();
			return true;
		}
		
		public string GetElementFilePath (string key)
		{
			IFileCacheEntry entry = this.GetEntry (key);
			// For a running entry this stays null until its save finishes, because FullFilePath is
			// set only after SaveID.
			return entry != null ? entry.FullFilePath : string.Empty;
		}
		
		public DateTime? GetEntryCacheTime (string key)
		{
			return DB == null ? default(DateTime?) : DB.GetCacheTimeUTC (key);
		}

		// Private members

		private int FindCurrentlyCachingIndex (string key)
		{
			for (int i = 0; i < this.cachingEntries.Count; i++) {
				FileCacheEntry entry = this.cachingEntries [i];
				// Finished entries that stay in the list until the next pump are skipped, so they
				// do not count as caching.
				if (entry.IsDone) {
					continue;
				}
				if (entry.Key == key) {
					return i;
				}
			}
			return -1;
		}

		private FileCacheEntry FindCurrentlyCachingEntry (string key)
		{
			int index = FindCurrentlyCachingIndex (key);
			return index == -1 ? null : this.cachingEntries [index];
		}

		// PUMP A DOWNLOAD 
		private void PumpOperations ()
		{
			for (int i = 0; i < this.cachingEntries.Count; i++) {
				FileCacheEntry entry = this.cachingEntries [i];
				if (entry != null && !entry.IsDone) {
					// Each entry gets one step per frame. Finished entries are removed, and i is
					// stepped back so the entry that moves into the slot is not skipped.
					entry.MoveNext ();
				}
				
				if (entry.IsDone) {
					this.cachingEntries.RemoveAt (i);
					i--;
				}
			}
		}
		
		private IFileCacheEntry PerformFinishCacheOp (FileCacheEntry op)
		{
			if (op == null) {
				return null;
			}
			// Blocks the caller until every step has run, with no frames in between.
			while (!op.IsDone) {
				op.MoveNext ();
			}
			return op;
		}

		private IFileCacheEntry PerformFindEntry (string key, bool includeCached, bool includeCaching)
		{
			if (includeCaching) {
				IFileCacheEntry cachingEntry = this.FindCurrentlyCachingEntry (key);
				if (cachingEntry != null) {
					return cachingEntry;
				}
			}
			if (includeCached) {
				return this.DB == null ? null : DB.FindEntry (key);
			}
			return null;
		}

		private string GenerateUniqueTmpPath (string inDir, string ext)
		{
			// Names take the form dir/fc<ticks>_<n><ext>, with n starting at 1 and rising while
			// that file exists, so fc<ticks>_1.png is tried before fc<ticks>_2.png.
			string potID = inDir + "/fc" + System.DateTime.Now.Ticks + "_";
			ext = !string.IsNullOrEmpty (ext) ? ext : string.Empty;
			string format = "{0}{1}{2}";
			int index = 1;
			string potFilepath;
			string filepath;
			do {
				filepath = string.Format(format, potID, index++, ext);
				potFilepath = filepath;
			} while (File.Exists(filepath));
			return potFilepath;
		}

		/*
		 * EVENT CALLBACK / RAISERS
		 */

		private void HandleOperationFinishedEvent (IFileCacheEntry completedOp)
		{
			// Cancelled is checked first, so a cancelled entry raises only the cancelled event
			// even if it also has an error.
			if (completedOp.Cancelled) {
				RaiseCacheCancelledEvent (completedOp, this);
			} else if (!string.IsNullOrEmpty (completedOp.Error)) {
				RaiseCacheFailedEvent (completedOp, this);
			} else {
				RaiseCacheCompleteEvent (completedOp, this);
			}
		}
		
		private void RaiseCacheCompleteEvent (IFileCacheEntry entry, IFileCacheManager manager)
		{
			if (CacheCompleteEvent != null) {
				this.CacheCompleteEvent (entry, manager);
			}
		}
		
		private void RaiseCacheFailedEvent (IFileCacheEntry entry, IFileCacheManager manager)
		{
			if (CacheFailedEvent != null) {
				this.CacheFailedEvent (entry, manager);
			}
		}
		
		private void RaiseCacheCancelledEvent (IFileCacheEntry entry, IFileCacheManager manager)
		{
			if (CacheCancelledEvent != null) {
				this.CacheCancelledEvent (entry, manager);
			}
		}
	}
}
