/*
 * Describes a stored manifest that refers to its files by ID strings. Its override flag is a plain
 * bool here, but nullable in the cache info.
 */
using System;
using belmevel.Internal;
using Zenvoro.Content;

namespace belmevel.Internal {
	public interface IManifestDBEntry {
		string ID { get; }
        IMajMinBuildInfo Version { get; }

		bool IsOverride { get; }
		DateTime? LastModified { get; }

		string[] FileIDs { get; }
	}
}
