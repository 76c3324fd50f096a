/*
 * Holds cache details for one ARP file as settable properties; the constructor starts ID and Url
 * empty, ItemType at Unknown, and the other members at null.
 */
using System;
using Zenvoro.Content;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Default internal implementation to ARP info.
	/// </summary>
	public class ARPFileCacheInfo : IARPFileCacheInfo
	{
		public ARPFileCacheInfo()
		{
			ID = string.Empty;
			Version = null;
			Url = string.Empty;
			ItemType = ARPFileDBEntryType.Unknown;
			LastModifiedTime = null;
			// Null here stays distinct from a size of zero or a Required of false.
			Size = null;
			Required = null;
			MinRequiredVersion = null;
			ExpiryDate = null;
		}
		public string ID{get; set;}
		public IMajMinBuildInfo Version{get; set;}
		public string Url{get; set;}
		public ARPFileDBEntryType ItemType{get; set;}
		public DateTime? LastModifiedTime{get; set;}
		public int? Size{get; set;}
		public bool? Required{get; set;}
		public IMajMinBuildInfo MinRequiredVersion{get; set;}
		public DateTime? ExpiryDate{get; set;}
	}
}
}
