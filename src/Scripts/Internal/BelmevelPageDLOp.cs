/*
 * Makes sure one page id holds current files by downloading and unpacking its zip when needed. The
 * constructor only creates the PerformDownload iterator as the operation body, so input checks and
 * all work run when the operation is stepped. The download is skipped when default.html is already
 * present and the stored cache time is not older than the given last-modified time. Otherwise the
 * zip goes through the download cache, is unpacked to a temporary folder, checked for
 * default.html, moved into the page store and stamped with a cache time.
 */
using System;
using System.Collections;

using eldalio.Operations;

using Zenvoro.Content.Cache;

namespace belmevel.Internal
{
    public class BelmevelPageDLOp : SimpleOperation<IBelmevelPageDLOp>, IBelmevelPageDLOp
    {
        public BelmevelPageDLOp(string pageID, BelmevelPageBridge pageBridge, IBelmevelPageCacheInfo cacheInfo)
        {
            PageID = pageID;
            PageBridge = pageBridge;
            CacheInfo = cacheInfo;

            curOp = PerformDownload();
        }

        public string PageID
        {
            get;
            private set;
        }

        public BelmevelPageBridge PageBridge
        {
            get;
            private set;
        }

        public IBelmevelPageCacheInfo CacheInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Stays false until the run decides; it becomes true only when the up-to-date check skips
        /// the download.
        /// </summary>
        public bool Skipped
        {
            get;
            private set;
        }

        private IEnumerator PerformDownload()
        {
            // Thrown inside the iterator, so these checks fail on the first step, not in the
            // constructor.
            if (string.IsNullOrEmpty(PageID))
            {
                throw new Exception("No page id provided");
            }
            if (PageBridge == null)
            {
                throw new Exception("No page bridge provided");
            }
            if (CacheInfo == null)
            {
                throw new Exception("No query data provided");
            }
            if (string.IsNullOrEmpty(CacheInfo.ZipUrl))
            {
                throw new Exception("No query data provided");
            }

            if (!RequiresDownload())
            {
                Skipped = true;

                yield break;
            }
            Skipped = false;

            var dlOp = DownloadCacheManager.SharedInstance.DownloadUrl(GenerateZipMap());
            while (!dlOp.IsDone)
            {
                // Yields once per step until the download cache reports the download done.
                yield return false;
            }
            if (!string.IsNullOrEmpty(dlOp.Error))
            {
                throw new Exception("Failed to download: " + PageID, dlOp.Exception);
            }
        }

        private bool RequiresDownload()
        {
            // Missing files or an unknown remote time force a download, since there is nothing to
            // compare. Example: a stored time of 10:00:00 and a remote time of 10:00:00 count as
            // up to date and the download is skipped.
            if (!PageBridge.HasPageFiles(PageID))
            {
                return true;
            }

            if (CacheInfo.LastModifiedTime == null)
            {
                return true;
            }
            return (!PageBridge.CacheTimeIsUpToDate(PageID, CacheInfo.LastModifiedTime.Value));
        }

        private IDownloadCacheInstructionMap GenerateZipMap()
        {
            DownloadCacheInstructionMap map
                = new DownloadCacheInstructionMap();
            map.RemoveFromCacheIfFail = true;
            map.RemoveFromCacheAfterComplete = true;
            map.URL = CacheInfo.ZipUrl;
            map.PrepareDownloadLogic = Zenvoro.Content.ARP.ARPDownloadHelper.DownloadPreparationLogic;
            // Unpacks into a shared temporary folder, rejects the result unless default.html
            // exists there, then runs PostUnpackLogic as its own operation.
            map.PostDownloadCB = PostCacheUnzipOp.GeneratePostDownloadLogicFactoryFunc(
                UnityEngine.Application.temporaryCachePath + @"/tmp/pageunpack",
                CheckUnpackedDirectoryIsValid,
                (
                    string unpackedDirectory,
                    IDownloadCacheEntry forEntry,
                    ProgressDelegate progressCB
                ) =>
                {
                    return new SimpleOperation(
                        PostUnpackLogic(
                            unpackedDirectory,
                            forEntry,
                            progressCB
                        )
                    );
                },
                true);
            return map;
        }

        private bool CheckUnpackedDirectoryIsValid(string unpackedDirectory, IDownloadCacheEntry forEntry)
        {
            if (!System.IO.File.Exists(unpackedDirectory + "/default.html"))
            {
                return false;
            }
            return true;
        }

        private IEnumerator PostUnpackLogic(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB)
        {
            // The unpacked files are handed to the page store with copy set to false.
            if (!PageBridge.SetPageFiles(PageID, unpackedDirectory, false))
            {
                throw new Exception("Failed to migrate unpacked files for: " + PageID);
            }
            // The given last-modified time is preferred, so the next RequiresDownload compares it
            // against the same source. The download entry's cache time is the fallback, and if
            // both are null no time is stored.
            if (CacheInfo.LastModifiedTime != null)
            {
                PageBridge.SetPageCacheTimeUTC(PageID, CacheInfo.LastModifiedTime.Value);
            }
            else if (forEntry.CacheTime != null)
            {
                PageBridge.SetPageCacheTimeUTC(PageID, forEntry.CacheTime.Value);
            }
            yield break;
        }
    }
}
