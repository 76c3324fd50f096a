/*
 * Plain settable record of one scene's ID, name, version, last-modified time and manifest, filled
 * by the channel-list parsers.
 */
using System;

namespace belmevel.Internal
{
	public class SceneCacheInfo : ISceneCacheInfo
	{
		public SceneCacheInfo() {}

		public string ID { get; set; }
		public string Name { get; set; }
		public Zenvoro.Content.IMajMinBuildInfo Version { get; set; }
		public DateTime? LastModifiedTime { get; set; }
		public IManifestCacheInfo Manifest { get; set; }
	}
}
