/*
 * Describes one cached file entry by its ID, version, URL and type. The modified time, size,
 * required flag and expiry are nullable, so any of them may be missing.
 */
using System;
using Zenvoro.Content;

namespace belmevel.Internal {
	public interface IARPFileCacheInfo {
		string ID { get; }
        IMajMinBuildInfo Version { get; }

		string Url { get; }
		ARPFileDBEntryType ItemType { get; }

		DateTime? LastModifiedTime { get; }
		int? Size { get; }

        bool? Required { get; }

		IMajMinBuildInfo MinRequiredVersion { get; }
        DateTime? ExpiryDate { get; }
	}
}
