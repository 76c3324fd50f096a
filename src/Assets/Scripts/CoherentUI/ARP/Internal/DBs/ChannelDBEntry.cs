/*
 * Describes a stored channel that points to its scenes and manifest by ID strings, where
 * IChannelCacheInfo holds the objects themselves.
 */
using System;
using belmevel.Internal;
using Zenvoro.Content;

namespace belmevel.Internal {
    public interface IChannelDBEntry {
        string ID { get; }
        string Name { get; }
        IMajMinBuildInfo Version { get; }
        string UnlockCode { get; }

        string[] SceneIDs { get; }
        string ManifestID { get; }

        DateTime? LastModified { get; }
    }
}
