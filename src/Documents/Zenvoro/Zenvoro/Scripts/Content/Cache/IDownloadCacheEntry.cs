using System;
using eldalio.Operations;


namespace Zenvoro.Content.Cache
{
	/* A download into the file cache, then its post-download op */
	public interface IDownloadCacheEntry : ISimpleOp<IDownloadCacheEntry>
	{
		string FullFilePath { get; }
		string Url { get; }
		bool UpdatedCache { get; }
		DateTime? CacheTime { get; }
		IDownloadCacheInstructionMap Map { get; }
		/// <summary>
		/// Each stage runs from 0 to 1. UpdatedCache is true only when new bytes were written.
		/// </summary>
		float DownloadProgress { get; }
		float CacheProgress { get; }
		float PostProcessProgress { get; }
	}
}
