/*
 * Shared service hub: a lazily created static instance that exposes a browser, a gallery database,
 * a sync utility and a material helper, each created on first use, plus a page bridge created with
 * the instance. It also builds paths and existence checks for custom landing and pre-landing
 * pages, taken from the page bridge, and for default ones under CoherentRootDirectory. It decides
 * whether a cached page is up to date and builds a splash texture with a black fallback.
 * DestroySharedInstance drops the static reference, so the next access builds a new instance with
 * new sub-objects, while earlier holders keep the old one.
 */
using System;
using UnityEngine;
using System.IO;

namespace belmevel.Internal
{
    public class BelmevelResources : IBelmevelResources
    {
        #region Static

        private static BelmevelResources cachedSharedInstance;

        public static IBelmevelResources SharedInstance
        {
            get
            {
                if (cachedSharedInstance == null)
                {
                    cachedSharedInstance = new BelmevelResources();
                }

                return cachedSharedInstance;
            }
        }

        /// <summary>
        /// Only clears the static reference; nothing is disposed here.
        /// </summary>
        public static void DestroySharedInstance()
        {
            if (cachedSharedInstance != null)
            {
                cachedSharedInstance = null;
            }
        }

        #endregion

        #region Internals

        private BelmevelBrowser browser;
        public IBelmevelBrowser Browser
        {
            get
            {
                if (browser == null)
					browser = new BelmevelBrowser();
                return browser;
            }
        }

        /// <summary>
        /// Created eagerly, unlike the other members, because the page properties and the checks
        /// below read it directly.
        /// </summary>
        private BelmevelPageBridge pageDB = new BelmevelPageBridge();
        public BelmevelPageBridge PageDB
        {
            get
            {
                return pageDB;
            }
        }

        private GalleryDB galleryDB;
        public IGalleryDB GalleryBridge
        {

            get
            {
                if (galleryDB == null)
                {
                    // All three branches pass the same paths: data under temporaryCachePath and
                    // the gallery under persistentDataPath.
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
						galleryDB = new GalleryDB(
							Application.temporaryCachePath + "/data",
							Application.persistentDataPath + "/gallery");
                    } 
                    else if (Application.platform == RuntimePlatform.Android)
                    {
						galleryDB = new GalleryDB(
							Application.temporaryCachePath + "/data",
							Application.persistentDataPath + "/gallery");
                    }
                    else
                    {
						galleryDB = new GalleryDB(
							Application.temporaryCachePath + "/data",
							Application.persistentDataPath + "/gallery");
                    }
                }

                return galleryDB;
            }
        }

        private SyncUtil syncUtil;
        public ISyncUtil SyncUtil
        {
            get
            {
                if (syncUtil == null)
                {
                    syncUtil = new SyncUtil();    
                }

                return syncUtil;
            }
        }

        private MaterialHelper materialHelper;
        public IMaterialHelper MaterialHelper
        {
            get
            {
                if (materialHelper == null)
                {
                    materialHelper = new MaterialHelper();
                }

                return materialHelper;
            }
        }

        /// <summary>
        /// Null until set; string concatenation then treats it as empty, so the default page paths
        /// start with "/builtin".
        /// </summary>
        public string CoherentRootDirectory
        {
            get;
            set;
        }


        public bool HasCustomLandingPageUI
        {
            get
            {
                return pageDB.HasLandingPageFiles();
            }
        }

        public string CustomLandingPageUIPath
        {
            get
            {
                // Built without checking that the file exists; HasCustomLandingPageUI asks the
                // page bridge.
                return pageDB.GetLandingPageDir() + "/default.html";
            }
        }

        public bool HasDefaultLandingPageUI
        {
            get
            {
                bool exists;
                // Any exception from the check counts as the file being absent.
                try
                {
                    exists = System.IO.File.Exists(DefaultLandingPageUIPath);
                }
                catch
                {
                    exists = false;
                }

                return exists;
            }
        }

        public string DefaultLandingPageUIPath
        {
            get
            {
                return CoherentRootDirectory + "/builtin/landing/default.html";
            }
        }

        public bool HasCustomPreLandingPageUI
        {
            get
            {
                return pageDB.HasPreLandingPageFiles();
            }
        }

        public string CustomPreLandingPageUIPath
        {
            get
            {
                return pageDB.GetPreLandingPageDir() + "/default.html";
            }
        }

        public bool HasDefaultPreLandingPageUI
        {
            get
            {
                bool exists;
                try
                {
                    exists = System.IO.File.Exists(DefaultPreLandingPageUIPath);
                }
                catch
                {
                    exists = false;
                }

                return exists;
            }
        }

        public string DefaultPreLandingPageUIPath
        {
            get
            {
                return CoherentRootDirectory + "/builtin/preloading/default.html";
            }
        }


        /// <summary>
        /// Both overloads pass the page's ID to CheckPageIsUpToDate; the pre-landing pair below
        /// does the same with the pre-landing ID.
        /// </summary>
        public bool LandingPageIsUpToDate(IBelmevelPageCacheInfo cacheInfo)
        {
            return CheckPageIsUpToDate(pageDB.GetLandingPageID(), cacheInfo);
        }

        public bool LandingPageIsUpToDate(DateTime lastModifiedTime)
        {
            return CheckPageIsUpToDate(pageDB.GetLandingPageID(), lastModifiedTime);
        }

        public bool PreLandingPageIsUpToDate(IBelmevelPageCacheInfo cacheInfo)
        {
            return CheckPageIsUpToDate(pageDB.GetPreLandingPageID(), cacheInfo);
        }

        public bool PreLandingPageIsUpToDate(DateTime lastModifiedTime)
        {
            return CheckPageIsUpToDate(pageDB.GetPreLandingPageID(), lastModifiedTime);
        }

        public string CustomSplashTexPath
        {
            get
            {
				// A fixed location in the temporary cache; nothing is written there by this
				// property.
				return Application.temporaryCachePath + "/splash/splash.png";
            }
        }

        public Texture2D GenerateSplashTex()
        {
            // When the helper returns null, a 16x16 black texture is built instead, and Apply
            // uploads the pixels set by SetPixel.
            Texture2D texToReturn = Brilarex.Utils.SplashHelper.GenerateSplashTex();
            if (texToReturn == null)
            {
                texToReturn = new Texture2D(16, 16);
                for (int x = 0; x < texToReturn.width; x += 1)
                {
                    for (int y = 0; y < texToReturn.height; y += 1)
                    {
                        texToReturn.SetPixel(x, y, Color.black);
                    }
                }
                texToReturn.Apply();
            }
            return texToReturn;
        }

        #endregion

        #region Private

        /// <summary>
        /// Cache info without a timestamp counts as out of date.
        /// </summary>
        private bool CheckPageIsUpToDate(string pageId, IBelmevelPageCacheInfo cacheInfo)
        {
            DateTime? lastModifiedTime = cacheInfo.LastModifiedTime;
            if (lastModifiedTime != null)
            {
                return CheckPageIsUpToDate(pageId, cacheInfo.LastModifiedTime.Value);
            }
            return false;
        }

        private bool CheckPageIsUpToDate(string pageId, DateTime lastModifiedTime)
        {
            // A page with no local files is never up to date; otherwise the page bridge compares
            // the cache time with lastModifiedTime.
            if (pageDB.HasPageFiles(pageId) == false)
            {
                return false;
            }


            return pageDB.CacheTimeIsUpToDate(pageId, lastModifiedTime);
        }

        #endregion
    }
}
