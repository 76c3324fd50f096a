/*
 * Wraps a FileSystemDataBridge rooted at a storage directory to keep cached files by string ID,
 * each with a UTC cache time. The bridge's string load and write handlers are set to stubs, so an
 * entry is described by its stored data file and time rather than by serialized text. For ID
 * listing and cache-time lookups, an ID counts as present only when its first data file path
 * exists on disk. FindEntry builds an already-finished FileCacheEntry from that path and time.
 */
using System;
using System.IO;
using Brilarex.Data;

namespace Zenvoro.Content.Cache
{
	public class FileCacheDB
	{
		private FileSystemDataBridge<IFileCacheEntry, FileCacheEntry> cachedDB;

		public FileCacheDB(string storageDir) {
			this.cachedDB = new FileSystemDataBridge<IFileCacheEntry, FileCacheEntry> ();
			this.cachedDB.SetLoadFromCacheStringHandler (Generate_EntryFromString);
			this.cachedDB.SetWriteToCacheStringHandler (Generate_StringFromEntry);
			// The storage dir becomes the bridge root, which RootDir reports back unchanged.
			this.cachedDB.DataBaseRootDir = storageDir;
		}

		private FileSystemDataBridge<IFileCacheEntry, FileCacheEntry> DB { get { return this.cachedDB; } }

		public string RootDir { 
			get { 
				return this.DB.DataBaseRootDir;
			}
		}

		public string[] GetIDs ()
		{
			// HasFile filters the IDs, so only those whose first data file exists on disk are
			// returned.
			return DB.FindAllIDs (HasFile);
		}

		public bool RemoveID (string id)
		{
			// Returns false without touching the bridge when the ID is unknown, so callers can
			// tell a no-op from a removal.
			if (!this.DB.HasID (id)) {
				return false;
			}
			this.DB.DropID (id);
			return true;
		}

		public FileCacheEntry FindEntry (string id)
		{
			if (!this.DB.HasID (id)) {
				return null;
			}

			// An ID known to the bridge but with no data file yields null, the same as an unknown
			// ID.
			string filePath = FindFilepath (id);
			if (string.IsNullOrEmpty (filePath)) {
				return null;
			}
			return FileCacheEntry.CreateFinishedEntry (id, filePath, GetCacheTimeUTC (id));
		}

		public string FindFilepath (string forId)
		{
			string[] files = this.DB.GetDataFiles (forId);
			// Only the first data file counts; SaveID stores one file per ID, so a null or empty
			// list means no file.
			return files != null && files.Length > 0 ? files [0] : null;
		}

		public bool SaveID (string id, bool copy, string filePath, DateTime cacheTime)
		{
			if (string.IsNullOrEmpty (id)) {
				return false;
			}
			// The file list holds just filePath, and the empty string and copy flag pass straight
			// to the bridge; on failure the cache time is not written.
			if (!DB.SetFiles (id, string.Empty, copy, new string[] { filePath })) {
				return false;
			}
			SetCacheTime (id, cacheTime);
			return true;
		}

		public void SetCacheTime (string id, DateTime time)
		{
			this.DB.SetCacheTime (id, time);
		}

		public DateTime? GetCacheTimeUTC (string id)
		{
			// Returns null rather than a stale time when the data file is missing, for example
			// after it was deleted outside the cache.
			return HasFile (id) ? DB.GetCacheTimeUTC (id) : default(DateTime?);
		}

		public void RemoveAll ()
		{
			DB.DropAll ();
		}

		private bool DoesntHaveFile (string id)
		{
			return !HasFile (id);
		}

		private bool HasFile (string id)
		{
			string filepath = this.FindFilepath (id);
			if (string.IsNullOrEmpty (filepath)) {
				return false;
			}
			if (!File.Exists (filepath)) {
				return false;
			}
			return true;
		}

		private FileCacheEntry Generate_EntryFromString (string str)
		{
			return null;
		}
		
		private string Generate_StringFromEntry (IFileCacheEntry entry)
		{
			return string.Empty;
		}
	}
}
