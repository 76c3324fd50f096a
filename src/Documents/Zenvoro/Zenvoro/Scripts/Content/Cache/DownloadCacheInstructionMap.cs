/*
 * A plain settable holder for the options that one DownloadCacheEntry reads; every option defaults
 * to null or false.
 */
using System.Collections.Generic;


namespace Zenvoro.Content.Cache
{
	public class DownloadCacheInstructionMap : IDownloadCacheInstructionMap
	{
		// new DownloadCacheInstructionMap( "url" )
		public DownloadCacheInstructionMap( string url )
		{
			this.URL = url;
		}

		// new DownloadCacheInstructionMap( "url", onPrepWWWCB )
		public DownloadCacheInstructionMap( string url, PrepareWWWDelegate prepareDownloadLogic )
		: this( url )
		{
			this.PrepareDownloadLogic = prepareDownloadLogic;
		}
		
		// new DownloadCacheInstructionMap()
		public DownloadCacheInstructionMap()
		{
		}

		public string URL
		{
			get;
			set;
		}
		
		public Dictionary<string, string> CustomHeaders
		{
			get;
			set;
		}
		
		/// <summary>
		/// When set, the entry uses it instead of the file cacher's record for the request date,
		/// for accepting a 304 and for the final path.
		/// </summary>
		public IFileCacheEntry VirtualEntry
		{
			get;
			set;
		}

		public bool RemoveFromCacheIfFail
		{
			get;
			set;
		}
		
		public bool RemoveFromCacheAfterComplete
		{
			get;
			set;
		}
		
		public PrepareWWWDelegate PrepareDownloadLogic
		{
			get;
			set;
		}
		
		/// <summary>
		/// Optional factory for a post-download op; setting it adds a third stage to the progress
		/// average.
		/// </summary>
		public PostDownloadLogicFactory PostDownloadCB
		{
			get;
			set;
		}
	}
}
