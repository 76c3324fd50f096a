/*
 * Describes a scene by name, version and an optional modified time, together with its manifest.
 */
using System;
using Zenvoro.Content;

namespace belmevel.Internal {
	
	public interface ISceneCacheInfo {
		string ID { get; }
		string Name { get; }
        IMajMinBuildInfo Version { get; }

		DateTime? LastModifiedTime { get; }

		IManifestCacheInfo Manifest { get; }
	}
}
