/*
 * Downloads the pre-landing page and then the landing page, each through its own BelmevelPageDLOp
 * and only when its cache info is not null. The inner operations are stepped directly with
 * MoveNext, yielding once per step, so this operation drives the downloads itself. Started, failed
 * and completed events are raised around each download. A failure raises the failed event and
 * throws, so the landing page is never attempted after a pre-landing failure.
 */
using System;
using System.Collections;

using eldalio.Operations;

namespace belmevel.Internal
{
    public class LandingPageDLOp : SimpleOperation<ILandingPageDLOp>, ILandingPageDLOp
    {
        public LandingPageDLOp(
            BelmevelPageBridge pageBridge,
            IBelmevelPageCacheInfo preLandingCacheInfo,
            IBelmevelPageCacheInfo landingCacheInfo)
        {
            PageBridge = pageBridge;
            PreLandingCacheInfo = preLandingCacheInfo;
            LandingCacheInfo = landingCacheInfo;

            curOp = PerformDownloads();
        }

        public event PageDownloadStartedDelegate PreLandingPageDownloadStartedEvent;
        public event PageDownloadFailedDelegate PreLandingPageDownloadFailedEvent;
        public event PageDownloadCompletedDelegate PreLandingPageDownloadCompletedEvent;
        public event PageDownloadStartedDelegate LandingPageDownloadStartedEvent;
        public event PageDownloadFailedDelegate LandingPageDownloadFailedEvent;
        public event PageDownloadCompletedDelegate LandingPageDownloadCompletedEvent;

        public BelmevelPageBridge PageBridge
        {
            get;
            private set;
        }

        public IBelmevelPageCacheInfo PreLandingCacheInfo
        {
            get;
            private set;
        }

        public IBelmevelPageCacheInfo LandingCacheInfo
        {
            get;
            private set;
        }

        private IEnumerator PerformDownloads()
        {
            {
                if (PreLandingCacheInfo != null)
                {
                    // Building the inner operation runs none of its work, so its input checks
                    // happen in the MoveNext loop, after the started event.
                    var dlOp = new BelmevelPageDLOp(
                        PageBridge.GetPreLandingPageID(),
                        PageBridge,
                        PreLandingCacheInfo
                    );
                    if (PreLandingPageDownloadStartedEvent != null)
                    {
                        PreLandingPageDownloadStartedEvent(PreLandingCacheInfo);
                    }
                    while (dlOp.MoveNext())
                    {
                        yield return false;
                    }
                    // Error is checked once the inner operation stops stepping; a non-empty value
                    // means the download failed.
                    if (!string.IsNullOrEmpty(dlOp.Error))
                    {
                        if (PreLandingPageDownloadFailedEvent != null)
                        {
                            PreLandingPageDownloadFailedEvent(PreLandingCacheInfo, dlOp.Error);
                        }
                        throw new Exception("Failed to download PreLanding page", dlOp.Exception);
                    }
                    if (PreLandingPageDownloadCompletedEvent != null)
                    {
                        // The completed event carries Skipped, telling listeners whether the
                        // existing files were already current.
                        PreLandingPageDownloadCompletedEvent(PreLandingCacheInfo, dlOp.Skipped);
                    }
                }
                // Runs after the pre-landing step has finished, or at once when the pre-landing
                // cache info is null.
                if (LandingCacheInfo != null)
                {
                    var dlOp = new BelmevelPageDLOp(
                        PageBridge.GetLandingPageID(),
                        PageBridge,
                        LandingCacheInfo
                    );
                    if (LandingPageDownloadStartedEvent != null)
                    {
                        LandingPageDownloadStartedEvent(LandingCacheInfo);
                    }

                    while (dlOp.MoveNext())
                    {
                        yield return false;
                    }
                    if (!string.IsNullOrEmpty(dlOp.Error))
                    {
                        if (LandingPageDownloadFailedEvent != null)
                        {
                            LandingPageDownloadFailedEvent(LandingCacheInfo, dlOp.Error);
                        }
                        throw new Exception("Failed to download Landing page", dlOp.Exception);
                    }
                    if (LandingPageDownloadCompletedEvent != null)
                    {
                        LandingPageDownloadCompletedEvent(LandingCacheInfo, dlOp.Skipped);
                    }
                }
            }

            // With both cache infos null the operation ends here without downloading anything.
            yield break;
        }
    }
}
