using Zenvoro.Content.Cache;
using System;
using System.IO;

namespace belmevel.Internal
{
	public partial class ManifestDownloadOp
	{
		// an unpacked zip is valid when it holds files; a plain file when it is there with the listed size
		private static Func<string, IDownloadCacheEntry, bool> GetDefaultValidityCBForFileInfo(IARPFileCacheInfo fileInfo)
		{
			if(fileInfo.ItemType == ARPFileDBEntryType.Zip) { return (path, entry) => Directory.Exists(path) && Directory.GetFileSystemEntries(path).Length > 0; }
			return (path, entry) => File.Exists(path) && (fileInfo.Size == null || new FileInfo(path).Length == fileInfo.Size.Value);
		}
	}
}
