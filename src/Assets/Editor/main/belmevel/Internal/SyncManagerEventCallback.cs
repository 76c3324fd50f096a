/*
 * Declares the callback signatures for the events SyncManager raises: four for requesting the
 * channel list, keyed by unlock code, and eleven for syncing a channel and downloading its objects
 * and elements. Failure callbacks carry an error message, and completed downloads carry an integer
 * dlStatus.
 */
using belmevel.Internal;
using Zenvoro.Content.ARP;

using UnityEngine;

namespace belmevel.Internal {
	// SyncManager Channel List Events

	public delegate	void	SyncManagerChannelListRequestStartedDelegate(string unlockCode);
	public delegate void	SyncManagerChannelListRequestProgressDelegate(string unlockCode, float progress);
	public delegate void	SyncManagerChannelListRequestCompletedDelegate(string unlockCode, IChannelCacheInfo[] channels);
	/// <summary>
	/// errorCode gives the failure kind, such as NoData when the list came back empty with no error
	/// text.
	/// </summary>
	public delegate void	SyncManagerChannelListRequestFailedDelegate(string unlockCode, string error, ChannelListRequestErrorType errorCode);

	// SyncManager Channel Download Events

	public delegate void	SyncManagerChannelSyncStartedDelegate(IChannelCacheInfo channel);
	public delegate void	SyncManagerChannelSyncProgressDelegate(IChannelCacheInfo channel, float progress);
	public delegate void	SyncManagerChannelSyncCompletedDelegate(IChannelCacheInfo channel);
	public delegate void	SyncManagerChannelSyncFailedDelegate(IChannelCacheInfo channel, string error);
	public delegate	void	SyncManagerChannelSyncCancelledDelegate(IChannelCacheInfo channel);
	public delegate	void	SyncManagerChannelObjectDownloadStartedDelegate(IChannelCacheInfo channel);
	public delegate	void	SyncManagerChannelObjectDownloadCompletedDelegate(IChannelCacheInfo channel,int dlStatus);
	public delegate	void	SyncManagerChannelObjectDownloadFailedDelegate(IChannelCacheInfo channel, string error);
	public delegate	void	SyncManagerChannelElementDownloadStartedDelegate(IChannelCacheInfo channel, ISceneCacheInfo element);
	/// <summary>
	/// Element callbacks name both the channel and the element whose download they report.
	/// </summary>
	public delegate	void	SyncManagerChannelElementDownloadCompletedDelegate(IChannelCacheInfo channel, ISceneCacheInfo element, int dlStatus);
	public delegate	void	SyncManagerChannelElementDownloadFailedDelegate(IChannelCacheInfo channel, ISceneCacheInfo element, string error);

}
