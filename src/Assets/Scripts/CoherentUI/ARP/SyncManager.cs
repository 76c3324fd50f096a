using UnityEngine;
using Brilarex.Bridges;

using Zenvoro.Content.AssetBundles.WinNoEh;
using Zenvoro.Content.ARP;
using Zenvoro.Content;

namespace belmevel.Internal {
    public delegate void SyncManagerChannelListRequestStartedDelegate ();
    public delegate void SyncManagerChannelListRequestProgressDelegate (float progress);
    public delegate void SyncManagerChannelListRequestCompletedDelegate (IChannelCacheInfo[] channelCacheInfos, bool newData);
    public delegate void SyncManagerChannelListRequestFailedDelegate (IChannelCacheInfo[] channelCacheInfos, string error);

    public delegate void SyncManagerChannelSyncStartedDelegate (IChannelCacheInfo channel);
    public delegate void SyncManagerChannelSyncProgressDelegate (IChannelCacheInfo channel, bool? requestSucceeded, int? assetsFound, int? downloadsUpdated, int? downloadsDeleted, int? downloadsInProgress, int? downloadsQueued, float progress);
    public delegate void SyncManagerChannelSyncCompletedDelegate (IChannelCacheInfo channel, int assetsFound, int downloadsUpdated, int downloadsDeleted, int downloadsInProgress, int downloadsQueued, int downloadsFailed);
    public delegate void SyncManagerChannelSyncFailedDelegate (IChannelCacheInfo channel, IChannelDownloadOp channelDLOp);
    public delegate void SyncManagerChannelSyncCancelledDelegate (IChannelCacheInfo channel);

    public delegate void SyncManagerChannelObjectDownloadStartedDelegate (IChannelCacheInfo channel, IManifestCacheInfo manifest);
    public delegate void SyncManagerChannelObjectDownloadCompletedDelegate (IChannelCacheInfo channel, IManifestCacheInfo manifest);
    public delegate void SyncManagerChannelObjectDownloadFailedDelegate (IChannelCacheInfo channel, IManifestCacheInfo manifest, IManifestDownloadOp oldDlOp);

    public delegate void SyncManagerChannelElementDownloadStartedDelegate (IChannelCacheInfo channel, ISceneCacheInfo element);
    public delegate void SyncManagerChannelElementDownloadCompletedDelegate (IChannelCacheInfo channel, ISceneCacheInfo element, int dlStatus);
    public delegate void SyncManagerChannelElementDownloadFailedDelegate (IChannelCacheInfo channel, ISceneCacheInfo element, string error);

    public interface ISyncManager : ISyncManagerStatus {
        IChannelDownloadManagerStatus ChannelDownloader { get; }
        IChannelListBridgeStatus ChannelListReceiver { get; }

        bool StartChannelListRequest ();
        bool StartDownloadingChannel(IChannelCacheInfo channel, ISyncUtil syncUtil);

        bool CancelAllChannelDownloads ();
        bool CancelCurrentChannelDownload(string withID);
    }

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
