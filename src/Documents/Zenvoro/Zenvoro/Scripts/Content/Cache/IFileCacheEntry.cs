using System;
using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	/* A file saved (or being saved) in the file cache under a key, with the time it was cached */
	public interface IFileCacheEntry : ISimpleOp<IFileCacheEntry>
	{
		string Key { get; }
		string FullFilePath { get; }
		DateTime? CacheTime { get; }
		bool Cancelled { get; }
	}
}
