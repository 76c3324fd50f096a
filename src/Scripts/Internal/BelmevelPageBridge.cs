/*
 * Keeps page file sets in a file-system store under the app's temporary cache path, in data/pages,
 * keyed by page id. Two fixed ids, prelanding and landing, get shorthand wrappers over the general
 * id-based methods. A page counts as present only if the store has files for it and a default.html
 * sits in its directory. Stored cache times are compared in UTC at whole-second precision to
 * decide whether a page is current.
 */
using System;

using Brilarex.Data;

namespace belmevel.Internal
{
    public class BelmevelPageBridge
    {
        FileSystemDataBridge<IBelmevelPage, BelmevelPage> cachedPageDB;

        /// <summary>
        /// Created on first use, with its root directory set before any caller can reach it.
        /// </summary>
        private FileSystemDataBridge<IBelmevelPage, BelmevelPage> PageDB
        {
            get
            {
                if (cachedPageDB == null)
                {
                    cachedPageDB = new FileSystemDataBridge<IBelmevelPage, BelmevelPage>();
                    cachedPageDB.DataBaseRootDir = (string.Format(@"{0}/{1}", RootDir, "pages"));
                }
                return cachedPageDB;
            }
        }

        private string RootDir
        {
            get
            {
                // Recomputed on each read, but read only once, when the store is created.
                return UnityEngine.Application.temporaryCachePath + @"/data";
            }
        }

        private string id_PreLanding
        {
            get { return "prelanding"; }
        }

        private string id_Landing
        {
            get { return "landing"; }
        }

        public string GetPreLandingPageID()
        {
            return id_PreLanding;
        }

        public bool HasPreLandingPageFiles()
        {
            return HasPageFiles(id_PreLanding);
        }

        public string GetPreLandingPageDir()
        {
            return GetPageDir(id_PreLanding);
        }

        public bool SetPreLandingPageFiles(string dir, bool copy)
        {
            return SetPageFiles(id_PreLanding, dir, copy);
        }

        public void ClearPreLandingPageFiles()
        {
            ClearPageFiles(id_PreLanding);
        }

        public string GetLandingPageID()
        {
            return id_Landing;
        }

        public bool HasLandingPageFiles()
        {
            return HasPageFiles(id_Landing);
        }

        public string GetLandingPageDir()
        {
            return GetPageDir(id_Landing);
        }

        public bool SetLandingPageFiles(string dir, bool copy)
        {
            return SetPageFiles(id_Landing, dir, copy);
        }

        public void ClearLandingPageFiles()
        {
            ClearPageFiles(id_Landing);
        }

        /// <summary>
        /// All three checks must pass: the store reports files, a directory path is returned, and
        /// default.html exists directly inside that directory.
        /// </summary>
        public bool HasPageFiles(string id)
        {
            if (!PageDB.HasFiles(id))
            {
                return false;
            }
            string pdir = GetPageDir(id);
            if (string.IsNullOrEmpty(pdir))
            {
                return false;
            }
            string defaultHtmlPath = string.Format(@"{0}/{1}", pdir, "default.html");
            if (!System.IO.File.Exists(defaultHtmlPath))
            {
                return false;
            }
            return true;
        }

        public string GetPageDir(string id)
        {
            return PageDB.GetDataDirectory(id);
        }

        /// <summary>
        /// The copy flag is passed through unchanged to the store.
        /// </summary>
        public bool SetPageFiles(string id, string dir, bool copy)
        {
            return PageDB.SetFilesFromDirectory(id, string.Empty, copy, dir);
        }

        public void SetPageCacheTimeUTC(string id, DateTime time)
        {
            PageDB.SetCacheTime(id, time);
        }

        public DateTime? GetPageCacheTimeUTC(string id)
        {
            return PageDB.GetCacheTimeUTC(id);
        }

        /// <summary>
        /// Returns false when the id is unknown or has no stored time, so a missing record always
        /// reads as stale.
        /// </summary>
        public bool CacheTimeIsUpToDate(string id, DateTime other)
        {
            if (!PageDB.HasID(id))
            {
                return false;
            }
            DateTime tm;
            var inTm = GetPageCacheTimeUTC(id);
            if (inTm == null)
            {
                return false;
            }
            tm = inTm.Value;
            var otherTm = other;
            // Times not marked UTC, including Unspecified ones, are converted as if they were
            // local time before comparing.
            if (otherTm.Kind != DateTimeKind.Utc)
            {
                otherTm = otherTm.ToUniversalTime();
            }
            if (tm.Kind != DateTimeKind.Utc)
            {
                tm = tm.ToUniversalTime();
            }
            // Both times are cut to whole seconds, so values that went through second-precision
            // text still compare equal. Example: stored 10:00:05.700 and other 10:00:05.200 both
            // become 10:00:05 and the result is true. An other time of 10:00:06.000 gives false.
            otherTm = otherTm.AddTicks(-(otherTm.Ticks % TimeSpan.TicksPerSecond));
            tm = tm.AddTicks(-(tm.Ticks % TimeSpan.TicksPerSecond));

            // Up to date means the stored time is at or after the other time.
            return otherTm <= tm;
        }

        public void ClearPageFiles(string id)
        {
            PageDB.DropFiles(id);
        }
    }
}
