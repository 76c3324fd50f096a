/*
 * Exposes a downloaded manifest's info and an Updated flag.
 */
namespace belmevel.Internal {
	public interface IManifestDownloadOp {
		IManifestCacheInfo ManifestInfo { get; }
		bool Updated { get; }
	}
}
