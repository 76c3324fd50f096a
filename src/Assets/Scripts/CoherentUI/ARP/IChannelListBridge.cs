/*
 * Describes a channel list bridge; its one response callback carries both the channel data and any
 * error for the unlock code.
 */
using belmevel.Internal;

namespace Zenvoro.Content.ARP {
	public delegate void ChannelListResponseDelegate(string unlockCode, IChannelCacheInfo[] channels, string error, ChannelListRequestErrorType errorCode);

	public interface IChannelListBridgeStatus {
		event SyncManagerChannelListRequestStartedDelegate ChannelListRequestStartedEvent;
		event SyncManagerChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
		event ChannelListResponseDelegate ChannelListResponseEvent;
	}

	public interface IChannelListBridge : IChannelListBridgeStatus {
		void RequestChannelList();
	}
}
