/*
 * Stores data and files for string IDs on disk, one directory per ID under StorageDir, named by
 * EscapeID. Each ID's directory can hold data.cfg (text from the write callback), id.map (the raw
 * ID), time.stamp, a marker file a.p or b.p, and two file directories, data_a and data_b. The
 * marker picks which of the two is live. File writes fill the other one and then flip the marker,
 * so a failed write is thrown away and the live files are left alone. Set needs the write
 * callback, and reading any existing data.cfg needs the load callback; without them
 * FileSystemDataBridgeException is thrown. Listing and purging walk the storage subdirectories and
 * get each ID back from id.map.
 */
#region usings
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brilarex.Utils;
#endregion

namespace Brilarex.Data 
{
	#region FileSystemDataBridge

	/*
	 * Notes:
	 * 
	 * An ID is a string key used externally to look up data. Data may be associated
	 * with the ID. The internal system that stores data associated with an ID uses
	 * an escaped form of this string key since it wants to store to a file. 
	 * 
	 * Structure of data:
	 * 
	 * <dataBaseRootDir>/storage/<hashedID>/id.map -- contains the unhashed ID
	 * 
	 * <dataBaseRootDir>/storage/<hashedID>/data.cfg -- contains serialized data.
	 *  
	 */

	public class FileSystemDataBridge<TInputData, TOutputData> : IFileSystemDataBridge<TInputData, TOutputData>
	{
		#region config
		/** Must be less than 255 for Android file system. Using 255 doesn't work
		 * since we add characters at ends of filenames. */
		private static readonly int MaxIDLength = 200;
		#endregion

		#region vars
		/** Brings data to cache string. */
		private GenerateCacheStringDelegate<TInputData> getCacheStringCB;

		/** Brings cache string to data. */
		private LoadObjectFromCacheStringDelegate<TOutputData> loadFromCacheStringCB;
		#endregion

		#region properties
		/** IFileSystemDataBridge. */
		public string DataBaseRootDir 
		{
			get;
			set;
		}

		/** Directory holding one subdirectory per stored ID. */
		public string StorageDir 
		{
			get 
			{
				// With a null DataBaseRootDir, string.Format puts in an empty string and the
				// result is "/storage".
				return string.Format("{0}/storage", this.DataBaseRootDir);
			}
		}
		#endregion

		#region ctors
		public FileSystemDataBridge()
		{}
		#endregion

		#region accessors
		/** IFileSystemDataBridge. */
		public TOutputData[] GetCachedData()
		{
			// Only tracked IDs that have a data.cfg add an item. If any such file exists and no
			// load callback is set, this throws.
			return this.ParseFileSystemForData().ToArray();
		}

		/** IFileSystemDataBridge. */
		public TOutputData[] GetCachedData(Predicate<TOutputData> match)
		{
			List<TOutputData> results = 
				this.ParseFileSystemForData();

			// A null match returns everything. Otherwise RemoveAll drops each item for which match
			// returns false, so only matches stay.
			if (results.Count > 0 && match != null) {
				results.RemoveAll(
					(TOutputData c) => {
						return ! match(c);
					});
			}

			return results.ToArray();
		}

		/** IFileSystemDataBridge. */
		public string[] GetCachedIDs()
		{
			return this.FindAllTrackedIDs();
		}
		
		/** IDataBridge. */
		public IDataMap<TOutputData> GetDataMap(string id)
		{
			// Pairs the loaded data (default when there is no data.cfg) with the live file
			// directory, which may not exist yet.
			return new DataMap<TOutputData>(
				this.GetData(id),
				new DirectoryInfo(this.GetDataDirectory(id)));
		}
		
		/** IDataBridge. */
		public TOutputData GetData(string id)
		{
			return this.GetDataFromConfig(id);
		}

		/** IDataBridge. */
		public string GetDataDirectory(string id)
		{
			// Resolves to data_a or data_b, whichever the marker file says is live. The directory
			// itself may not exist.
			return this.GetDataStorageDirectoryForHashedID(
				this.EscapeID(id));
		}

		/** IDataBridge. */
		public string[] GetDataFiles(string id)
		{
			// FileUtils returns an empty array when the live directory is missing.
			return FileUtils.GetFilepathsOutOfDirectory(
				this.GetDataDirectory(id), 
				recursive: true);
		}

		/** IStorageBridge. */
		public bool HasID(string id)
		{
			// A root directory with only id.map or time.stamp, or only the inactive file
			// directory, counts as not present here.
			if (!this.HasData(id) && !this.HasFiles(id)) {
				return false;
			}

			return true;
		}

		/** IStorageBridge. */
		public bool HasData(string id)
		{
			string pathToDataCfg = this.GetDataConfigPathForHashedID(
				this.EscapeID(id));
			
			if (! File.Exists(pathToDataCfg)) {
				return false;
			}
			
			return true;
		}

		/** IStorageBridge. */
		public bool HasFiles(string id)
		{
			// Checks only the live directory, never the inactive one.
			string pathToDataDir = this.GetDataDirectory(id);

			if (! Directory.Exists(pathToDataDir)) {
				return false;
			}

			return true;
		}
		#endregion

		#region mutators
		/** IStorageBridge. */
		public void Set(string id, TInputData data)
		{
			PerformSet(id, this.EscapeID(id), data);
		}

		/// <summary>
		/// The callback check comes first, so a missing callback throws even for an empty ID. Set
		/// ignores the bool result.
		/// </summary>
		private bool PerformSet(string id, string hashedId, TInputData data)
		{
			if (this.getCacheStringCB == null) {
				throw new FileSystemDataBridgeException("No cache callback defined");
			}

			if (string.IsNullOrEmpty(id)) {
				return false;
			}

			if (string.IsNullOrEmpty(hashedId)) {
				return false;
			}

			string cacheStr = this.getCacheStringCB(data);
			
			string pathToCache = 
				this.GetDataConfigPathForHashedID(hashedId);
			
			// Creating the root here also lets CreateIDMapIfNecessary below write id.map, since it
			// only writes into an existing root.
			Directory.CreateDirectory(Path.GetDirectoryName(pathToCache));
			
			// Create then write replaces any earlier data.cfg entirely.
			using (File.Create(pathToCache)) {}
			File.WriteAllText(pathToCache, cacheStr);

			this.CreateIDMapIfNecessary(id, hashedId);

			this.PerformSetCacheTimeToNowForHashedID(hashedId);

			return true;
		}

		/** IStorageBridge. */
		public bool SetFiles(string id, string intoRelDir, bool copy, 
		                     params string[] filePaths)
		{
			// canInsert is false, so the inactive directory starts empty and the ID's files are
			// replaced wholesale by filePaths.
			return this.PerformSetFiles(id, this.EscapeID(id), intoRelDir, 
			                            false, copy, filePaths);
		}

		/** IStorageBridge. */
		public bool SetFilesFromDirectory(string id, string intoRelDir, bool copy, 
		                                  string directory)
		{
			// keep in mind that the filepaths will be relative to the
			// origin dir
			string[] filePaths = FileUtils.GetPathsOutOfDirectory(
				directory,
				recursive: false,
				includeFiles: true,
				includeDirs: true);
				
			// Top-level files and subdirectories are passed in, so each subdirectory is moved or
			// copied as a whole tree.
			return this.PerformSetFiles(id, this.EscapeID(id), intoRelDir, 
			                            false, copy, filePaths);
		}

		/** IStorageBridge. */
		public bool InsertFiles(string id, string intoRelDir, bool copy,
		                        params string[] filePaths)
		{
			// canInsert seeds the inactive directory with a copy of the live files, then adds
			// filePaths on top. A file at the same relative path is overwritten.
			return PerformSetFiles(id, this.EscapeID(id), intoRelDir,
			                       true, copy, filePaths);
		}

		/** IStorageBridge. */
		public long GetFileSize(string id)
		{
			return this.GetFileSize(id, filesOnly: true);
		}

		/** IStorageBridge. */
		public long GetFileSize(string id, bool filesOnly)
		{
			// An unknown ID gives 0 without touching the disk further.
			if (!this.HasID(id)) {
				return 0; 
			}

			long size;
			try {
				string dir;
				// filesOnly measures just the live directory. Otherwise the whole root is
				// measured, including data.cfg, id.map, time.stamp, the marker and any inactive
				// directory.
				if (filesOnly) {
					dir = this.GetDataStorageDirectoryForHashedID(
						this.EscapeID(id));
				} else {
					dir = this.GetRootDataDirectoryForHashedID(
						this.EscapeID(id));
				}
				// GetDirSize returns -1 for a missing directory, which is clamped to 0 here.
				size = FileUtils.GetDirSize(dir);
				if (size < 0) {
					size = 0;
				}
			} catch {
				size = 0; // no guarentee error thrown
			}
			
			return size;
		}

		/// <summary>
		/// Builds the new file set in the inactive directory, then swaps it live. There are three
		/// cases: paths given (move or copy them in), no paths and replace mode (swap in nothing,
		/// clearing the files), and no paths with insert (fail and discard).
		/// </summary>
		private bool PerformSetFiles(string id, string hashedId, 
		                             string intoRelDir, bool canInsert, 
		                             bool copy, params string[] filePaths)
		{
			bool success;
			if (filePaths != null && filePaths.Length > 0) {
				if (! this.CreateTmpDirectoryForHashedID(hashedId, canInsert)) {
					return false;
				}

				string tmpDir = 
					this.GetTmpDataStorageDirectoryForHashedID(hashedId);
				
				// the directory we copy into 
				// should already exist.
				string intoDir;
				if (string.IsNullOrEmpty(intoRelDir)) {
					intoDir = tmpDir;
				} else {
					// Leading and trailing slashes are trimmed, e.g. "/icons/" becomes "icons",
					// and the target is the full path of <inactive>/icons.
					if (intoRelDir[0] == '/') {
						intoRelDir = intoRelDir.Substring(1);
					}
					if (intoRelDir.Length > 0 && intoRelDir[intoRelDir.Length - 1] == '/') {
						intoRelDir = intoRelDir.Substring(0, 
					    	intoRelDir.Length -1);
					}
					intoDir = Path.GetFullPath(tmpDir + "/" + intoRelDir);
				} 

				// MoveFiles strips the common parent of filePaths, so their relative layout is
				// rebuilt under intoDir. Any exception becomes false.
				success = FileUtils.MoveFiles(filePaths, intoDir, copy);
			}
			else if (! canInsert) {
				// will construct an untracked data directory
				this.CreateTmpDirectoryForHashedID(hashedId, canInsert);
				// Here the inactive directory is only deleted, not created. Activation below still
				// flips the marker and deletes the old live directory, so the ID ends up with no
				// files.
				success = true;
			} else {
				// Inserting nothing is a failure and leads to the rollback below.
				success = false;
			}

			// Runs on both success and failure, but it only writes if the root directory exists by
			// now.
			this.CreateIDMapIfNecessary(id, hashedId);
			
			if (success) {
				// true makes the swap go ahead even when no inactive directory was created, which
				// is the empty replace case above.
				this.MakeTmpDirActiveForHashedID(hashedId, true);
				this.PerformSetCacheTimeToNowForHashedID(hashedId);
				return true;
			} else {
				// rollback
				this.DeleteTmpDirForHashedID(hashedId);
				return false;
			}
		}

	    /// <summary>
	    /// Lists every file and directory under inDir, recursively, one per line with a trailing
	    /// newline. A missing directory gives an empty string.
	    /// </summary>
	    private string GetDebugStringAllFilepaths(string inDir)
		{
			string[] paths = FileUtils.GetPathsOutOfDirectory(
				inDir, 
				recursive: true,
				includeFiles: true,
				includeDirs: true);
			
			string debug = string.Empty;

			for (int z = 0; z < paths.Length; z++) {
				debug += paths[z] + "\n";
			}

			return debug;
		}
		#endregion

		#region paths
		/** Gets the filepath of the root data directory for an hashedID. */
		private string GetRootDataDirectoryForHashedID(string forHashedID)
		{
			// Every per-ID path (data.cfg, id.map, time.stamp, markers, data_a/data_b) is built
			// from this root.
			return string.Format("{0}/{1}", this.StorageDir, forHashedID);
		}

		/** Gets the filepath of the data config for the hashedID ID. */
		private string GetDataConfigPathForHashedID(string forHashedID)
		{
			return string.Format("{0}/data.cfg", 
			                     this.GetRootDataDirectoryForHashedID(forHashedID));
		}

		/** Gets the directory where the data for the game object is currently
		 * stored. Files can be anywhere. */
		private string GetDataStorageDirectoryForHashedID(string forHashedID)
		{
			string rootDirectory = this.GetRootDataDirectoryForHashedID(forHashedID);

			string keycode = this.GetActiveDirKeycodeForHashedID(forHashedID);
			
			// With no marker file present, "a" comes back, so data_a is the default live
			// directory.
			if (keycode == "a") {
				return string.Format("{0}/data_a", rootDirectory);
			} else if (keycode == "b") {
				return string.Format("{0}/data_b", rootDirectory);
			} else {
				return string.Format("{0}/data_a", rootDirectory);
			}
		}

		/** Gets the directory where the data for the game object is currently
		 * held in tmp storage. Files can be anywhere. */
		private string GetTmpDataStorageDirectoryForHashedID(string forHashedID)
		{
			// Always the opposite of the live directory: marker "a" gives data_b, marker "b" gives
			// data_a, and no marker gives data_b.
			string rootDirectory = this.GetRootDataDirectoryForHashedID(forHashedID);
			
			string keycode = this.GetActiveDirKeycodeForHashedID(forHashedID);
			
			if (keycode == "a") {
				return string.Format("{0}/data_b", rootDirectory);
			} else if (keycode == "b") {
				return string.Format("{0}/data_a", rootDirectory);
			} else {
				return string.Format("{0}/data_b", rootDirectory);
			}		
		}
		#endregion

		#region misc
		/** Creates a file name from the unhashed string, if there's not an unhashed
		 * 	string stored. */
		private void CreateIDMapIfNecessary(string id)
		{
			// Escapes id itself and then defers to the two-argument form.
			this.CreateIDMapIfNecessary(id, this.EscapeID(id));
		}
		
		/** Creates a file name from the unhashed string, if there's not an unhashed
		 * 	string stored. */
		private void CreateIDMapIfNecessary(string id, string hashedId)
		{
			// Nothing is written unless the root exists. An existing id.map is never rewritten, so
			// the first ID recorded for a directory stays.
			string idMapPath = this.GetIDMapPathForHashedID(hashedId);
			
			if (Directory.Exists(
				this.GetRootDataDirectoryForHashedID(hashedId))) 
			{
				if (! File.Exists(idMapPath)) {
					using (File.Create(idMapPath)) {}
					File.WriteAllText(idMapPath, id);
				}
			}
		}
		
		/** Escapes an ID into a directory name; long IDs are cut and given
		 * a serial suffix. */
		private string EscapeID(string id)
		{
			/* Why escape? Some device file systems will complain about certain
			 * characters used in directory names. */
			string hashedId =
				Uri.EscapeDataString(id);

			// Escaped IDs of 200 or more characters are cut to 200 and given a serial suffix. For
			// example, a 250-character escaped ID becomes its first 200 characters plus "_1". If
			// that directory's id.map names another ID, "_2" is tried, and so on.
			if (hashedId.Length >= FileSystemDataBridge<TInputData, TOutputData>.MaxIDLength) {
				int serialNum = 1;
				string caseHashId = hashedId.Substring(0, FileSystemDataBridge<TInputData, TOutputData>.MaxIDLength) + "_{0}";
				string formatDir = this.StorageDir + "/{0}";
				string tmpDirPath = null;
				string tmpHashStr = null;
				while (tmpHashStr == null) {
					tmpHashStr = string.Format(caseHashId, serialNum);
					tmpDirPath = string.Format(formatDir, tmpHashStr);
					
					serialNum += 1;
					
					// An empty result means the candidate directory is free or unreadable. The
					// loop stops there, or at a directory whose id.map holds this same ID.
					string idForHash = this.GetIDFromDataDirectory(tmpDirPath); 
					
					if (! string.IsNullOrEmpty(idForHash) && idForHash != id) {
						// reset!
						tmpHashStr = null;
					}
				}
				
				hashedId = tmpHashStr;		   
			}
			
			return hashedId;
		}
		
		private string GetIDFromDataDirectory(string directory)
		{		
			// A read failure gives an empty string rather than an exception.
			string idMapPath = directory + "/" + "id.map";
			if (File.Exists(idMapPath)) {
				try {
					string idForHash = File.ReadAllText(idMapPath);
					return idForHash;
				} catch {
					return string.Empty;
				}
			} else {
				// Without id.map, a directory name under 200 characters is returned as the ID.
				// That name is the escaped form. A truncated name is at least 200 characters long
				// and gives an empty string.
				if (Directory.Exists(directory)) {
					string fileName = Path.GetFileName(directory);
					
					if (fileName.Length < FileSystemDataBridge<TInputData, TOutputData>.MaxIDLength) {
						return fileName;
					}
				}
				return string.Empty;
			}
		}
		#endregion

		#region cache time
		/** IStorageBridge. */
		public DateTime? GetCacheTimeUTC(string id)
		{
			// Returns null when there is no time.stamp or its text can't be parsed.
			return this.PerformGetCacheTimeUTCForHashedID(
				this.EscapeID(id));
		}

		/** IStorageBridge.
		 * Force set the cache time to a UTC time. */
		public void SetCacheTime(string id, DateTime toTime)
		{
			this.PerformSetCacheTimeForHashedID(
				this.EscapeID(id), toTime);
		}

		private void SetCacheTimeToNow(string id)
		{
			this.PerformSetCacheTimeToNowForHashedID(
				this.EscapeID(id));
		}

		private bool PerformSetCacheTimeForHashedID(string hashedID, DateTime toTime)
		{
			string rootDir = 
				this.GetRootDataDirectoryForHashedID(hashedID);
			
			if (Directory.Exists(rootDir)) {
				try {
					// ToUniversalTime treats Local and Unspecified values as local time.
					if (toTime.Kind != DateTimeKind.Utc) {
						toTime = toTime.ToUniversalTime();
					}
					// "r" writes the RFC1123 pattern, which always expresses the time in GMT.
					File.WriteAllText(rootDir + "/" + "time.stamp",
					                  toTime.ToString("r"));
					
					return true;
				} catch {}
			} 
			
			// Returns false, and creates nothing, when the root is missing or the write throws.
			return false;
		}

		private DateTime? PerformGetCacheTimeUTCForHashedID(string hashedID)
		{	
			string timeStampPath = 
				this.GetTimeStampPathForHashedID(hashedID);
			
			if (! File.Exists(timeStampPath)) {
				return null;
			}
			
			try {
				DateTime time;
				// A parsed value not marked UTC is converted, so callers always get a UTC value.
				if (DateTime.TryParse(File.ReadAllText(timeStampPath),
				                      out time)) {
					if (time.Kind != DateTimeKind.Utc) {
						time = time.ToUniversalTime();
					}
					return time;
				}
			} catch {}
			
			return null;
		}
		
		private bool PerformSetCacheTimeToNowForHashedID(string hashedID)
		{
			// DateTime.Now is Local and is converted to UTC before writing.
			return this.PerformSetCacheTimeForHashedID(hashedID, DateTime.Now);
		}

		#endregion

		#region drops
		public void DropAll()
		{
			// Removes every ID at once, along with all of their files and stamps.
			this.DeleteDirectory(this.StorageDir);
		}
		
		/** IStorageBridge. */
		public void DropID(string id)
		{
			// Deletes the ID's whole root directory.
			this.DeleteDirectory(this.GetRootDataDirectoryForHashedID(
				this.EscapeID(id)));
		}
		
		/** IStorageBridge. */
		public void DropData(string id)
		{
			// Removes only data.cfg. The ID stays tracked if its live directory exists.
			this.DeleteFile(this.GetDataConfigPathForHashedID(
				this.EscapeID(id)));
		}

		/** IStorageBridge. */
		public void DropFiles(string id)
		{
			// Removes only the live directory. The marker stays, so the next file write fills the
			// other directory.
			this.DeleteDirectory(this.GetDataStorageDirectoryForHashedID(
				this.EscapeID(id)));
		}
		#endregion

		#region purges

		/** IStorageBridge. */
		public int DropAllIDs(Predicate<string> match)
		{
			// A null match drops nothing. Otherwise the count equals the number of matched IDs,
			// each passed to DropID.
			if (match == null) {
				return 0;
			}
			string[] cachedIDs = this.FindAllIDs(match);
			
			int count = 0;
			for (; count < cachedIDs.Length; count++) {
				this.DropID(cachedIDs[count]);
			}
			
			return count;
		}

		/** IStorageBridge. */
		public string[] FindAllIDs()
		{
			return this.FindAllIDs(null);
		}

		/** IStorageBridge. */
		public string[] FindAllIDs(Predicate<string> match)
		{
			string storageDir = this.StorageDir;
			// A missing storage directory yields no IDs.
			string[] dirs = Directory.Exists(storageDir)
				? Directory.GetDirectories(storageDir)
					: new string[0];
			
			List<string> cachedIDs = new List<string>();
			
			for (int z = 0; z < dirs.Length; z++) {
				// The ID comes from id.map or the directory name. An unreadable entry gives an
				// empty string, which is still offered to match.
				string id = this.GetIDFromDataDirectory(dirs[z]);
				if (match == null || match(id)) {
					cachedIDs.Add(id);
				}
			}
	
		    return cachedIDs.ToArray();
		}
		
		/** IStorageBridge. */
		public void PurgeAll(params string[] excludingIDs)
		{
			if (excludingIDs == null || excludingIDs.Length == 0) {
				this.DropAll();
			}
			
			// Both tracked and untracked IDs are considered. Each one equal to an excluded ID by
			// exact string comparison is kept.
			string[] ids = this.FindAllIDs(true, true);
			for (int z = 0; z < ids.Length; z++) {
				string idToRemove = ids[z];
				if (excludingIDs.Any(
					excludedID => 
						{ return excludedID == idToRemove; })) {
					// next
					continue;
				}
				
				this.DropID(idToRemove);
			}
		}
		
		/** IStorageBridge. */
		public void PurgeAllUntrackedItems()
		{
			// Drops each ID whose directory has neither data.cfg nor a live file directory.
			string[] ids = this.FindAllIDs(false, true);
			for (int z = 0; z < ids.Length; z++) {
				string id = ids[z];
				this.DropID(id);
			}
		}
		#endregion

		#region filesystem
		private bool DeleteFile(string path)
		{
			if (File.Exists(path)) {
				try {
					File.Delete(path);
				} catch {
					return false;
				}
				return true; 
			}
			return false;
		}
		
		private bool DeleteDirectory(string dir)
		{
			if (Directory.Exists(dir)) {
				try {
					Directory.Delete(dir, true);
				} catch {
					return false;
				}
				return true;
			}
			return false;
		}
		#endregion

		#region cache translation
		/** IFileSystemDataBridge. */
		public void SetWriteToCacheStringHandler(GenerateCacheStringDelegate<TInputData> createCacheStringHandler)
		{
			this.getCacheStringCB = createCacheStringHandler;
		}

		public void SetLoadFromCacheStringHandler(LoadObjectFromCacheStringDelegate<TOutputData> loadFromCacheStringHandler)
		{
			this.loadFromCacheStringCB = loadFromCacheStringHandler;
		}

		private List<TOutputData> ParseFileSystemForData()
		{
			// Walks tracked IDs and keeps those whose data.cfg loads. An ID tracked only by files
			// adds nothing.
			List<TOutputData> results = new List<TOutputData>();

			string[] trackedIds = this.FindAllTrackedIDs();

			foreach (string trackedId in trackedIds) {
				TOutputData data;
				if (this.FindDataForId(trackedId, out data)) {
					results.Add(data);
				}
			}

			return results;
		}

		private TOutputData GetDataFromConfig(string forID)
		{
			TOutputData data;
			if (!this.FindDataForId(forID, out data)) {
				return default(TOutputData);
			}

			return data;
		}

		private bool FindDataForId(string forID, out TOutputData data)
		{
			// An empty ID or a missing data.cfg returns false. A missing load callback throws only
			// when a data.cfg actually exists.
			if (string.IsNullOrEmpty(forID)) {
				data = default(TOutputData);
				return false;
			}

			string escapedID = this.EscapeID(forID);
			string pathToDataCfg = this.GetDataConfigPathForHashedID(escapedID);

			if (! File.Exists(pathToDataCfg)) {
				data = default(TOutputData);
				return false;
			} 
			
			if (this.loadFromCacheStringCB == null) {
				throw new FileSystemDataBridgeException("No load callback defined");
			}
			
			// The whole file text goes to the callback unchanged.
			data = this.loadFromCacheStringCB(File.ReadAllText(pathToDataCfg));
			return true;
		}

		private string[] FindAllTrackedIDs()
		{
			return this.FindAllIDs(true, false);
		}

		private string[] FindAllUntrackedIDs()
		{
			return this.FindAllIDs(false, true);
		}

		private string[] FindAllIDs(bool includeTracked, bool includeUntracked)
		{
			// Each listed ID is escaped again to test for data.cfg or a live directory, and is
			// then classified as tracked or untracked.
			return this.FindAllIDs(
				cb_id => 
				{
					bool isTracked = 
						this.HasData(cb_id)
						|| this.HasFiles(cb_id);

					if (! isTracked) {
						// is untracked
						return includeUntracked;
					}

					// is tracked
					return includeTracked;
				}	
			);
		}

		/// <summary>
		/// Same effect as PurgeAllUntrackedItems.
		/// </summary>
		private void PurgeUntrackedData()
		{
			string[] untrackedIDS = this.FindAllUntrackedIDs();
			for (int z = 0; z < untrackedIDS.Length; z++) {
				this.DropID(untrackedIDS[z]);
			}
		}
		#endregion

		#region tmp directory
		private bool CreateTmpDirectoryForHashedID(string forHashedID,
		                                           bool populate)
		{
			// Any leftover inactive directory is deleted first, so a write always starts from
			// empty or from a fresh copy.
			string tmpStorageDir = 
				GetTmpDataStorageDirectoryForHashedID(forHashedID);
			
			try {
				// delete the tmp directory
				this.DeleteDirectory(tmpStorageDir);
				
				// copy the current storage into the tmp directory
				if (populate) {
					string activeStorageDir = 
						this.GetDataStorageDirectoryForHashedID(forHashedID);
					
					// A missing live directory is fine and leaves the inactive directory unfilled.
					// A failed copy throws into the catch below.
					if (Directory.Exists(activeStorageDir)
					    && ! FileUtils.MoveFiles(new string[]{activeStorageDir}, 
					                          tmpStorageDir, 
					                          copy: true)) {
						throw new Exception("Failed to copy files");
					}
				}
			} catch (Exception e) {
				// Logs to the Unity console and removes any partial copy.
				UnityEngine.Debug.Log("Failed to create tmp directory: " + e.Message);
				this.DeleteDirectory(tmpStorageDir);
				return false;
			}
			
			return true;
		}
		#endregion

		#region active code
		private string GetActiveDirKeycodeForHashedID(string forHashedID)
		{
			string rootDirectory = GetRootDataDirectoryForHashedID(forHashedID);
			
			if (File.Exists(rootDirectory + "/" + "a.p")) {
				return "a";
			} else if (File.Exists(rootDirectory + "/" + "b.p")) {
				return "b";
			} else {
				return "a";
			}			
		}
		
		/** Switches the active code so the tmp directory becomes active and
		 * deletes the previously active directory.
		 * 
		 * deleteActiveIfNoTmpDir: Proceed even if there's no tmp directory.
		 * 
		 * @returns false if there's no tmp directory (and the flag is false)
		 * 			or the previously active directory couldn't be deleted. */
		private bool MakeTmpDirActiveForHashedID(string forHashedID,
		                                         bool deleteActiveIfNoTmpDir)
		{
			// Both paths are resolved before the flip, so activeDir is the directory being
			// retired.
			string activeDir = this.GetDataStorageDirectoryForHashedID(forHashedID);
			string tmpDir = this.GetTmpDataStorageDirectoryForHashedID(forHashedID);
			
			if (! Directory.Exists(tmpDir)
			    && ! deleteActiveIfNoTmpDir) {
				return false;
			}
			
			// Flips "a" to "b". Anything else, including the no-marker default, becomes "a".
			string activeKeycode = this.GetActiveDirKeycodeForHashedID(forHashedID);
			string nextKeycode = 
				activeKeycode == "a" 
					? "b" 
						: "a";
			
			// set the new active code
			this.SetActiveDirKeycodeForHashedID(forHashedID, nextKeycode);
			
			// The marker is switched before deletion. If the old directory can't be deleted, this
			// returns false with the new directory already live.
			try {
				// delete the active directory
				if (Directory.Exists(activeDir)) {
					Directory.Delete(activeDir, true);
				}
			} catch {
				return false;
			}
			
			return true;
		}
		
		private bool DeleteTmpDirForHashedID(string forHashedID)
		{
			return this.DeleteDirectory(this.GetTmpDataStorageDirectoryForHashedID(forHashedID));
		}
		
		private bool SetActiveDirKeycodeForHashedID(string forHashedID, string keycode)
		{
			string rootDirectory = this.GetRootDataDirectoryForHashedID(forHashedID);
			
			// Both markers are removed before the new one is created. If creation fails, no marker
			// remains, and readers fall back to "a".
			if (File.Exists(rootDirectory + "/" + "a.p")) {
				File.Delete(rootDirectory + "/" + "a.p");
			}
			if (File.Exists(rootDirectory + "/" + "b.p")) {
				File.Delete(rootDirectory + "/" + "b.p");
			}
			
			try {
				using (File.Create(rootDirectory + "/" + keycode + ".p")) { }
			} catch {
				return false;
			}
			
			return true;
		}
		#endregion

		#region id map
		private string GetIDMapPathForHashedID(string forHashedID)
		{
			string rootDataDirectory =
				this.GetRootDataDirectoryForHashedID(forHashedID);
			
			if (string.IsNullOrEmpty(rootDataDirectory)) {
				return string.Empty;
			}
			
			return string.Format("{0}/{1}", rootDataDirectory, "id.map");
		}
		#endregion

		#region timestamp
		private string GetTimeStampPathForHashedID(string forHashedID)
		{
			string rootDataDirectory =
				this.GetRootDataDirectoryForHashedID(forHashedID);
			
			if (string.IsNullOrEmpty(rootDataDirectory)) {
				return string.Empty;
			}
			
			return string.Format("{0}/{1}", rootDataDirectory, "time.stamp");
		}
		#endregion
	}

	#region FileSystemDataBridgeException
	/// <summary>
	/// Thrown when Set or a data load runs without the matching callback set.
	/// </summary>
	[Serializable]
	public class FileSystemDataBridgeException : Exception
	{
		#region overloaded ctors
		public FileSystemDataBridgeException() : base() {}
		
		public FileSystemDataBridgeException(string message)
			: base (message) {}
		
		public FileSystemDataBridgeException(string message, Exception inner)
			: base (message, inner) {}
		#endregion
		
		#region ctors
		// A constructor is needed for serialization when an
		// exception propagates from a remoting server to the client.
		protected FileSystemDataBridgeException(SerializationInfo info,
		                                        StreamingContext context)
			: base (info, context) {}
		#endregion
	}
	#endregion
}
#endregion
