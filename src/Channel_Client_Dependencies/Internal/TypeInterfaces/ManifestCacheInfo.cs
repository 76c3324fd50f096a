using System;
using Zenvoro.Content;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Represents basic information of a channel manifest. Only information relevant for client should be included. (check for latest version etc).
	/// </summary>
	public class ManifestCacheInfo : IManifestCacheInfo
	{
		/// <summary>
		/// Creates a manifest cache info object.
		/// </summary>
		public ManifestCacheInfo()
		{
		}
		/// <summary>
		/// Every property starts null. IsOverride is a nullable bool here, so an unset value is
		/// distinct from false, unlike ManifestDBEntry.IsOverride.
		/// </summary>
		public string ID{get; set;}
		public IMajMinBuildInfo Version{get; set;}
		public DateTime? LastModifiedTime{get; set;}
		public bool? IsOverride{get; set;}
		public IARPFileCacheInfo[] Files{get; set;}
	}
}
}
