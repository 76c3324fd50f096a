/*
 * What one download needs: its URL and headers, its cache entry, whether to drop it from the cache
 * on failure or after completion, and hooks before and after the download.
 */
using System.Collections.Generic;


namespace Zenvoro.Content.Cache
{
	/* How to download and cache a url */
	public interface IDownloadCacheInstructionMap
	{
		string URL { get; }
		Dictionary<string, string> CustomHeaders { get; }
		IFileCacheEntry VirtualEntry { get; }
		bool RemoveFromCacheIfFail { get; }
		bool RemoveFromCacheAfterComplete { get; }
		PrepareWWWDelegate PrepareDownloadLogic { get; }
		PostDownloadLogicFactory PostDownloadCB { get; }
	}
}
