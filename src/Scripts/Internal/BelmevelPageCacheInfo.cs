/*
 * Mutable description of one downloadable page: id, version and zip URL start as empty strings,
 * while last-modified time and size start as null.
 */
using System;

using Brilarex.Data;

namespace belmevel.Internal
{
    public class BelmevelPageCacheInfo : IBelmevelPageCacheInfo
    {
        public BelmevelPageCacheInfo()
        {
            ID = string.Empty;
            Version = string.Empty;
            ZipUrl = string.Empty;
            LastModifiedTime = null;
            Size = null;
        }

        public string ID { get; set; }

        public string Version { get; set; }

        public string ZipUrl { get; set; }

        public DateTime? LastModifiedTime { get; set; }

        public int? Size { get; set; }
    }
}
