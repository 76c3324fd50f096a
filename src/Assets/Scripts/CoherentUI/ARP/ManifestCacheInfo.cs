/*
 * Describes a manifest by version, an optional time and a nullable override flag, together with
 * its file entries.
 */
using System;
using Zenvoro.Content;

namespace belmevel.Internal {
	
	public interface IManifestCacheInfo {
		string ID { get; }
        IMajMinBuildInfo Version { get; }

		DateTime? LastModifiedTime { get; }

        bool? IsOverride { get; }

		IARPFileCacheInfo[] Files { get; }
	}
}
