/*
 * Describes a stored file entry by ID, version, type, an optional modified time and a local path.
 */
using System;
using belmevel.Internal;
using Zenvoro.Content;

namespace belmevel.Internal {
	public interface IARPFileDBEntry {
		string ID { get; }
        IMajMinBuildInfo Version { get; }
		ARPFileDBEntryType ItemType { get; }
		DateTime? LastModified { get; }
		string Path { get; }
	}
}
