using System;

namespace Zenvoro.Content.Cache
{
	public delegate void IFileCacheManagerEntryDelegate(IFileCacheEntry entry, IFileCacheManager manager);

	/* Keeps files under keys in one cache folder: saves them, finds them and removes them */
	public interface IFileCacheManager
	{
		IFileCacheEntry CacheAsync (string key, DateTime cacheTime, byte[] bytes);
		IFileCacheEntry GetEntry (string forKey);
		string[] GetAllKeys ();
		bool HasCachedEntry (string forKey);
		bool RemoveEntry (string forKey);
		string GetElementFilePath (string key);
		DateTime? GetEntryCacheTime (string key);
	}
}
