/*
 * Downloads each file a manifest lists, one ARPFileDLOp at a time, then records the manifest in
 * the manifest database. Progress is split evenly across the files. A failure on any file stops
 * the operation before the manifest is saved. Updated becomes true if any file download updated
 * the cache.
 */
using Zenvoro.Content;
using Zenvoro.Content.Cache;
using eldalio.Operations;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.IO;

namespace belmevel.Internal
{
	public partial class ManifestDownloadOp : SimpleOperation<IManifestDownloadOp>, IManifestDownloadOp
	{
		private IManifestCacheInfo manInfo;
		private ISyncUtil syncUtil;

		public ManifestDownloadOp(IManifestCacheInfo toDownload, ISyncUtil syncUtil)
		{
			manInfo = toDownload;
			this.syncUtil = syncUtil;
			Updated = false;

			curOp = DownloadOperation();
		}

		public IManifestCacheInfo ManifestInfo { get { return manInfo; } }
		public bool Updated { get; private set; }

		#region Operation

		private IEnumerator DownloadOperation()
		{
			if(manInfo == null) { throw new Exception("No manifest provided to download."); }
			if(syncUtil == null) { throw new Exception("No data bridges provided for download."); }
			IARPFileDB fDB = syncUtil.ARPFileBridge;
			IManifestDB mDB = syncUtil.ManifestBridge;

			IARPFileCacheInfo[] fileInfos = manInfo.Files;
			if(fileInfos != null)
			{
				float baseProgress = 0.0f;
				// For example, four files give steps of 0.25, so file index 2 at half done reports
				// 0.625.
				float progStep = 1.0f / fileInfos.Length;
				for(int i=0; i<fileInfos.Length; i++)
				{
					float startProgress = baseProgress + (i * progStep);
					IARPFileCacheInfo curFile = fileInfos[i];
					if(curFile == null) { throw new Exception("Cannot download null file at index " + i + "."); }

					// Override manifests accept a download only if manifest.xml exists under the
					// checked path; other manifests use the per-file callback.
					Func<string, IDownloadCacheEntry, bool> dlValidityCB = (manInfo.IsOverride != null && manInfo.IsOverride.Value) ? (path, _ignore2) => (File.Exists(path + "/manifest.xml")) : GetDefaultValidityCBForFileInfo(curFile);

					ARPFileDLOp dlOp = new ARPFileDLOp(curFile.ID, curFile, fDB, dlValidityCB);
					while(dlOp.MoveNext()) { curProgress = startProgress + (progStep * dlOp.Progress); yield return false; }
					if(dlOp.Exception != null) { throw new Exception("File download failed.", dlOp.Exception); }

					if(dlOp.Updated) { Updated = true; }

					curProgress = startProgress + progStep;
				}
			}

			ManifestDBEntry mEntry = new ManifestDBEntry();
			mEntry.ID = manInfo.ID;
			mEntry.IsOverride = manInfo.IsOverride != null && manInfo.IsOverride.Value;
			mEntry.LastModified = manInfo.LastModifiedTime;
			mEntry.Version = manInfo.Version;
			// File IDs keep manifest order; a null Files list is stored as an empty array.
			mEntry.FileIDs = (fileInfos != null) ? fileInfos.Select(f => f.ID).ToArray() : new string[0];

			// Saving happens only after every file has succeeded; a failed save fails the
			// operation.
			if(!mDB.Save(mEntry)) { throw new Exception("Failed to save manifest."); }

			curProgress = 1.0f;
		}

		#endregion
	}
}
