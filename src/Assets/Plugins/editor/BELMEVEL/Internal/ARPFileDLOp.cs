/*
 * Brings one ARP file into the local file database as an operation driven by a coroutine. The
 * coroutine first uses the stored files and their last-modified time to decide whether a download
 * is needed. If one is, it hands an instruction map to the shared download cache manager and polls
 * until the download is done. The map's post-download step unpacks zip items to a temporary folder
 * and uses other items in place. Each result is checked by the optional validity callback and then
 * recorded through the file bridge.
 */
using System;
using System.Collections;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;
using eldalio.Operations;
using UnityEngine;

namespace belmevel.Internal
{
	public class ARPFileDLOp : SimpleOperation<IARPFileDLOp>, IARPFileDLOp
	{
		private const string FILENAME_VIRTUALENTRY = "VirtualEntryPath";

		/// <summary>
		/// A null cacheInfo yields a null ID, so the operation fails on its first step with the
		/// missing page id error.
		/// </summary>
		public ARPFileDLOp(IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge) : this((cacheInfo != null) ? cacheInfo.ID : null, cacheInfo, fileBridge) {}
		public ARPFileDLOp(string pageID, IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge) : this(pageID, cacheInfo, fileBridge, null) {}
		public ARPFileDLOp(string pageID, IARPFileCacheInfo cacheInfo, IARPFileDB fileBridge, Func<string, IDownloadCacheEntry, bool> dlValidityCB)
		{
			FileID = pageID;
			FileBridge = fileBridge;
			CacheInfo = cacheInfo;
			this.dlValidityCB = dlValidityCB;
			Skipped = false;
			Updated = false;

			// This only creates the iterator; none of the checks below run until the operation is
			// first advanced, so bad arguments show up as step failures, not constructor
			// exceptions.
			curOp = PerformDownload();
		}

		public string FileID { get; private set; }
		public IARPFileDB FileBridge { get; private set; }
		public IARPFileCacheInfo CacheInfo { get; private set; }
		public bool Skipped { get; private set; }
		public bool Updated { get; private set; }

		#region Download Work

		private IEnumerator PerformDownload()
		{
			if(string.IsNullOrEmpty(FileID)) { throw new Exception("No page id provided"); }
			if(FileBridge == null) { throw new Exception("No file bridge provided"); }
			if(CacheInfo == null) { throw new Exception("No query data provided"); }
			if(string.IsNullOrEmpty(CacheInfo.Url)) { throw new Exception("No query data provided"); }
			
			if(!RequiresDownload())
			{
				Skipped = true;
				yield break;
			}
			
			IDownloadCacheEntry dlOp = DownloadCacheManager.SharedInstance.DownloadUrl(GenerateZipMap());
			while(!dlOp.IsDone) { curProgress = dlOp.Progress; yield return false; }

			if(dlOp.Exception != null) { throw new Exception("Failed to download: " + FileID, dlOp.Exception); }

			Updated = dlOp.UpdatedCache;
		}

		/// <summary>
		/// Downloads when nothing is stored for the ID, when the server gave no last-modified time,
		/// or when the bridge reports that the stored time is out of date.
		/// </summary>
		private bool RequiresDownload()
		{
			if(!FileBridge.HasFiles(FileID)) { return true; }
			if(CacheInfo.LastModifiedTime == null) { return true; }
			return !FileBridge.LastModifiedTimeIsUpToDate(FileID, (CacheInfo.LastModifiedTime.Value));
		}

		#endregion
		#region Cache Logic
		private IDownloadCacheInstructionMap GenerateZipMap()
		{
			DownloadCacheInstructionMap map = new DownloadCacheInstructionMap();
			// Asks the cache to drop this entry whether the download fails or completes.
			map.RemoveFromCacheIfFail = true;
			map.RemoveFromCacheAfterComplete = true;

			map.URL = CacheInfo.Url;
			map.PrepareDownloadLogic = ARPDownloadHelper.DownloadPreparationLogic;

			if(CacheInfo.ItemType == ARPFileDBEntryType.Zip)
			{
				// Zip items unpack under the temporary cache path and the unpacked folder is
				// validated; PostUnpackLogic then records that folder as the entry path.
				map.PostDownloadCB = PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc(Application.temporaryCachePath + "/tmp/arpunpack", CheckUnpackedDirectoryIsValid, (unpackedDirectory, forEntry, progressCB) => (new SimpleOperation(PostUnpackLogic(unpackedDirectory, forEntry, progressCB))), true);
			}
			else
			{
				map.PostDownloadCB = (forEntry, progressCB) => (new SimpleOperation(PostNormalDownloadLogic(forEntry, progressCB)));
			}

			bool noFiles = !FileBridge.HasFiles(FileID);
			DateTime? useLastModified = (noFiles) ? null : FileBridge.GetLastModifiedTimeUTC(FileID);
			// A virtual entry is set when nothing is stored (with no time) or when the stored time
			// is known; stored files with an unknown time get none.
			if(noFiles || useLastModified != null)
			{
				// we override a cache entry with a virtual entry of a live item.
				map.VirtualEntry = FileCacheEntry.CreateFinishedEntry(map.URL, FILENAME_VIRTUALENTRY, useLastModified);
			}

			return map;
		}

		private bool CheckUnpackedDirectoryIsValid(string unpackedDirectory, IDownloadCacheEntry forEntry)
		{
			return CheckDownloadedFilesAreValid(unpackedDirectory, forEntry);
		}

		private bool CheckDownloadedFilesAreValid(string filepath, IDownloadCacheEntry forEntry)
		{
			// With no callback, every download is accepted.
			return dlValidityCB == null || dlValidityCB(filepath, forEntry);
		}

		private IEnumerator PostUnpackLogic(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB)
		{
			SaveDownloadedFiles(unpackedDirectory, forEntry);
			yield break;
		}

		private IEnumerator PostNormalDownloadLogic(IDownloadCacheEntry entry, ProgressDelegate progressCB)
		{
			progressCB(0.0f);
			// An invalid download fails the operation before anything is saved.
			if(!CheckDownloadedFilesAreValid(entry.FullFilePath, entry)) { throw new Exception("Invalid file downloaded."); }
			SaveDownloadedFiles(entry.FullFilePath, entry);
			progressCB(1.0f);
			yield break;
		}

		private void SaveDownloadedFiles(string atFilepath, IDownloadCacheEntry forEntry)
		{
			ARPFileDBEntry entry = new ARPFileDBEntry();
			entry.ID = FileID;
			entry.Path = atFilepath;
			entry.ItemType = CacheInfo.ItemType;
			// LastModified prefers the server's time, then the cache entry's time, and otherwise
			// stays null.
			if(CacheInfo.LastModifiedTime != null) { entry.LastModified = CacheInfo.LastModifiedTime; }
			else if(forEntry.CacheTime != null) { entry.LastModified = forEntry.CacheTime.Value; }
			else { entry.LastModified = null; }
				
			if(!FileBridge.Save(entry, true, false)) { throw new Exception("Failed to migrate unpacked files for: " + FileID); }
		}
		#endregion
		private Func<string, IDownloadCacheEntry, bool> dlValidityCB;
	}
}
