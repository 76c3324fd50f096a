/*
 * Groups the four content stores (files, manifests, channels and scenes) and builds a JSON cache
 * status, for the IDs given or for none.
 */
using Zenvoro.Content.AssetBundles.WinNoEh;
using Zenvoro.Content.ARP;
using Zenvoro.Content.ARP.XML;

namespace belmevel.Internal {
	public interface ISyncUtil {
		IARPFileDB ARPFileBridge { get; }
		IManifestDB ManifestBridge { get; }
		IChannelDB ChannelBridge { get; }
		ISceneDB SceneBridge { get; }
        
		string GenerateCurrentCacheStatusJSON (params string[] forIds);
	}
}
