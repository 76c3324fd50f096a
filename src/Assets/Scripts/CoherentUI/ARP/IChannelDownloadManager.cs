/*
 * Splits a channel download manager into its events and its control calls, so code that only
 * observes can hold the status interface alone. The events come in three groups: the whole sync,
 * the channel's own object, and each element.
 */
using belmevel.Internal;

namespace Zenvoro.Content.ARP {
	public interface IChannelDownloadManagerStatus {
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

	/// <summary>
	/// The start and cancel calls return false when they do nothing.
	/// </summary>
	public interface IChannelDownloadManager : IChannelDownloadManagerStatus {
		bool StartDownloadingChannelRequest(IChannelCacheInfo channel, ISyncUtil syncUtil);
		bool CancelAllChannelDownloads();
		bool CancelChannelDownload(string channelID);
	}
}
