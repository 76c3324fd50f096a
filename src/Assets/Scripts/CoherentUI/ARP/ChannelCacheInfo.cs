/*
 * Describes a channel by name, unlock code, version and an optional modified time, linked to one
 * manifest and to an array of scenes.
 */
using System;
using Zenvoro.Content;

namespace belmevel.Internal {

    public interface IChannelCacheInfo {
        string ID { get; }
        string Name { get; }
        string UnlockCode { get; }
        IMajMinBuildInfo Version { get; }

        DateTime? LastModifiedTime { get; }

        IManifestCacheInfo Manifest { get; }
        ISceneCacheInfo[] Scenes { get; }
    }
}
