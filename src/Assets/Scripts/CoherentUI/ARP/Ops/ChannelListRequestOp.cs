/*
 * A simple op keyed by an unlock code that yields channel data or an error code.
 */
using Brilarex.Bridges;
using eldalio.Operations;
using Zenvoro.Content.AssetBundles.WinNoEh;
using belmevel;

namespace belmevel.Internal {
    public interface IChannelListRequestOp : ISimpleOp {
        string UnlockCode { get; }
        IChannelCacheInfo[] ChannelData { get; }
        ChannelListRequestErrorType ErrorCode { get; }
    }
}
