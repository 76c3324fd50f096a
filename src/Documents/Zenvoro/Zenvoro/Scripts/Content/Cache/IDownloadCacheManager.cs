/*
 * Downloads URLs into the file cache, either always or only when not yet cached, taking a plain
 * URL, a request-preparing delegate or an instruction map. Each download gives back an entry to
 * poll, and cached URLs can be looked up or deleted.
 */
namespace Zenvoro.Content.Cache
{
	/* Downloads urls into the file cache and looks them up there */
	public interface IDownloadCacheManager
	{
		bool DeleteCachedUrl( string url );
		bool DeleteAllCachedUrls();
		
		IDownloadCacheEntry DownloadUrl( string url );
		IDownloadCacheEntry DownloadUrl( string url, PrepareWWWDelegate prepareWWWLogic );
		IDownloadCacheEntry DownloadUrl( IDownloadCacheInstructionMap map );
		
		IDownloadCacheEntry DownloadUrlIfNotCached( string url );
		IDownloadCacheEntry DownloadUrlIfNotCached( string url, PrepareWWWDelegate prepareWWWLogic );
		IDownloadCacheEntry DownloadUrlIfNotCached( IDownloadCacheInstructionMap map );
		
		IDownloadCacheEntry LookupUrl( string url );
		
		void PumpOperations();
	}
}
