/*
 * Declares a sync manager that starts and cancels channel-list requests and channel downloads, on
 * top of a status view made only of events. The events fall into four groups: list requests,
 * whole-channel syncs, per-object downloads and per-element downloads. Each group has started,
 * completed and failed events. The first two groups add progress, and channel sync also adds
 * cancelled.
 */
using UnityEngine;
using Brilarex.Bridges;

using Zenvoro.Content.AssetBundles.WinNoEh;
using Zenvoro.Content.ARP;
using Zenvoro.Content;

namespace belmevel.Internal {
    public interface ISyncManager : ISyncManagerStatus {
        IChannelDownloadManagerStatus ChannelDownloader { get; }
        IChannelListBridgeStatus ChannelListReceiver { get; }

        /// <summary>
        /// The start and cancel calls each return a bool.
        /// </summary>
        bool StartChannelListRequest ();
        /// <summary>
        /// Takes the channel info together with an ISyncUtil, which groups the file, manifest,
        /// channel and scene stores.
        /// </summary>
        bool StartDownloadingChannel(IChannelCacheInfo channel, ISyncUtil syncUtil);

        bool CancelAllChannelDownloads ();
        /// <summary>
        /// Cancels by ID, while CancelAllChannelDownloads takes no arguments.
        /// </summary>
        bool CancelCurrentChannelDownload(string withID);
    }

    /// <summary>
    /// A holder of this status view can subscribe to events but cannot start or cancel anything.
    /// </summary>
    public interface ISyncManagerStatus {
        event SyncManagerChannelListRequestStartedDelegate ChannelListRequestStartedEvent;
        event SyncManagerChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
        event SyncManagerChannelListRequestCompletedDelegate ChannelListRequestCompletedEvent;
        event SyncManagerChannelListRequestFailedDelegate ChannelListRequestFailedEvent;

        event SyncManagerChannelSyncStartedDelegate ChannelSyncStartedEvent;
        event SyncManagerChannelSyncProgressDelegate ChannelSyncProgressEvent;
        event SyncManagerChannelSyncCompletedDelegate ChannelSyncCompletedEvent;
        event SyncManagerChannelSyncFailedDelegate ChannelSyncFailedEvent;
        event SyncManagerChannelSyncCancelledDelegate ChannelSyncCancelledEvent;

        event SyncManagerChannelObjectDownloadStartedDelegate ChannelObjectDownloadStartedEvent;
        event SyncManagerChannelObjectDownloadCompletedDelegate ChannelObjectDownloadCompletedEvent;
        event SyncManagerChannelObjectDownloadFailedDelegate ChannelObjectDownloadFailedEvent;

        event SyncManagerChannelElementDownloadStartedDelegate ChannelElementDownloadStartedEvent;
        event SyncManagerChannelElementDownloadCompletedDelegate ChannelElementDownloadCompletedEvent;
        event SyncManagerChannelElementDownloadFailedDelegate ChannelElementDownloadFailedEvent;
    }
}
