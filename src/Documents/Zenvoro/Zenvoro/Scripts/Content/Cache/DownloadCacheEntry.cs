/*
 * Runs one URL download as a stepwise operation and stores the result through an
 * IFileCacheManager. The constructors turn their arguments into an instruction map and set curOp
 * to the DownloadEnumerator coroutine, which advances one step per MoveNext. It starts a web
 * bridge with an If-Modified-Since header from any earlier cache time, polls it, then either
 * writes fresh bytes to the cache or accepts a 304 against the existing copy. It then resolves the
 * file path and cache time and runs an optional post-process op. Failures are thrown from inside
 * the coroutine through ThrowException, and a static resolver shared by all entries chooses the
 * bridge type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using eldalio.Operations;
using Brilarex;


namespace Zenvoro.Content.Cache
{
	public class DownloadCacheEntry : SimpleOperation<IDownloadCacheEntry>, IDownloadCacheEntry, ICompletionChecker
	{
		/// <summary>
		/// Used by CreateAndStartWebBridge when no resolver is set or the resolver returns null;
		/// the type must have a parameterless constructor.
		/// </summary>
		private static readonly Type fallbackWebBridgeType = typeof( WWWBridge );
		
		
		/// <summary>
		/// Builds an entry for a file already in the cache. No coroutine runs and progress reads as
		/// finished, except that CacheProgress is 0 when no file path is known.
		/// </summary>
		public static DownloadCacheEntry CompletedEntry( string url, string filePath, DateTime? cacheTime )
		{
			DownloadCacheEntry entry = new DownloadCacheEntry();
			entry.url = url;
			entry.FullFilePath = filePath;
			entry.CacheTime = cacheTime;
			entry.curOp = null;
			entry.DownloadProgress = 1f;
			entry.CacheProgress = string.IsNullOrEmpty( filePath ) ? 0 : 1f;
			entry.PostProcessProgress = 0;
			entry.curProgress = 1f;
			entry.recached = false;
			return entry;
		}
		
		public string FullFilePath
		{
			get;
			private set;
		}
		
		public string Url
		{
			get { return this.url; }
		}
		
		public bool UpdatedCache
		{
			get { return this.recached; }
		}
		
		public DateTime? CacheTime
		{
			get;
			private set;
		}
		
		
		public IDownloadCacheInstructionMap Map
		{
			get;
			private set;
		}
		
		public float DownloadProgress
		{
			get;
			private set;
		}

		public float CacheProgress
		{
			get;
			private set;
		}
		
		public float PostProcessProgress
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Without a post-download callback, overall progress averages two stages; with one, it
		/// averages three. For example, download 1 and cache 0.5 give 0.75, or 0.5 when a
		/// post-process stage at 0 is counted.
		/// </summary>
		private void UpdateProgress( float progDl, float progCache, float progPostProcess )
		{
			this.DownloadProgress = progDl;
			this.CacheProgress = progCache;
			this.PostProcessProgress = progPostProcess;

			if ( this.Map.PostDownloadCB == null )
			{
				this.curProgress = ( this.DownloadProgress + this.CacheProgress ) * 0.5f;
			}
			else
			{
				this.curProgress = ( this.DownloadProgress + this.CacheProgress + this.PostProcessProgress ) / 3f;
			}
		}
		
		// initializers

		// new DownloadCacheEntry( url, fileCacheManager )
		public DownloadCacheEntry( string url, IFileCacheManager fileCacher )
		: this( url, fileCacher, (PrepareWWWDelegate) null )
		{
		}

		// new DownloadCacheEntry( url, fileCacheManager, prepareLogicCB )
		public DownloadCacheEntry( string url, IFileCacheManager fileCacher, PrepareWWWDelegate prepareLogic )
		{
			var specMap = new DownloadCacheInstructionMap();
			specMap.URL = url;
			specMap.PrepareDownloadLogic = prepareLogic;
			
			this.InitEntry( specMap, fileCacher );
		}
		
		// new DownloadCacheEntry( specifyMap, fileCacheManager )
		public DownloadCacheEntry( IDownloadCacheInstructionMap map, IFileCacheManager fileCacher )
		{
			this.InitEntry( map, fileCacher );
		}
		
		// static CompletedEntry uses it
		private DownloadCacheEntry()
		{
		}
		
		
		/// <summary>
		/// Only stores the inputs and creates the coroutine. Nothing is checked or started until
		/// the first MoveNext, so a null map or cacher fails then rather than here.
		/// </summary>
		private void InitEntry( IDownloadCacheInstructionMap map, IFileCacheManager fileCacher )
		{
			this.Map = map;
			this.url = this.Map != null ? this.Map.URL : string.Empty;
			this.fileCacher = fileCacher;
			
			this.curOp = DownloadEnumerator();
		}

		private IEnumerator DownloadEnumerator()
		{
			if ( this.Map == null )
			{
				ThrowException( "No download instructions provided" );
			}
			if ( this.fileCacher == null )
			{
				ThrowException( "No file cacher provided to cache with" );
			}
			
			// The virtual entry stands in for the file cacher's record. Its cache time feeds the
			// request header, it satisfies a 304, and it supplies the final path unless fresh
			// bytes get cached.
			this.virtualEntry = this.Map.VirtualEntry;

			IDownloadCacheWebBridge www;
			try
			{
				www = this.CreateAndStartWebBridge( this.url, this.Map.PrepareDownloadLogic );
			}
			catch ( Exception e )
			{
				www = null;
				ThrowException( "Failed to create or start the download", e );
			}

			// Polling stops once the bridge reports an error as well as when it is done, and
			// DownloadIsValid then turns that error into a failure.
			while ( !www.IsDone && string.IsNullOrEmpty( www.Error ) )
			{
				this.UpdateProgress( www.Progress, 0f, 0f );
				yield return false;
			}
			
			string errStr;
			bool cache;
			if ( !DownloadIsValid( www, out errStr, out cache ) )
			{
				ThrowException( "Failed to download asset at: " + this.url + "\nError: " + errStr );
			}
			
			this.UpdateProgress( 1f, 0f, 0f );
			
			if ( cache )
			{
				var bytesToSave = www.Bytes;
				if ( bytesToSave == null || bytesToSave.Length <= 0 )
				{
					ThrowException( "Failed to cache the file for: " + this.url + "\nError:  no data appears to have been downloaded." );
				}
				
				// The Last-Modified header becomes the stored cache time, which later feeds
				// If-Modified-Since. When no parseable value exists, a fixed UTC time is stored
				// instead.
				var cacheTime = ParseCacheTime( www );
				if ( !cacheTime.HasValue )
				{
					cacheTime = new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc );
				}
				
				IFileCacheEntry op = this.fileCacher.CacheAsync( this.url, cacheTime.Value, bytesToSave );
				while ( !op.IsDone )
				{
					this.UpdateProgress( this.DownloadProgress, op.Progress, 0f );
					yield return false;
				}
				
				if ( !string.IsNullOrEmpty( op.Error ) )
				{
					ThrowException( "Failed to cache the file for: " + this.url + "\nError: " + op.Error );
				}
				
				// The fresh bytes now live in the file cacher, so the virtual entry is dropped and
				// the path and time below come from the cacher.
				this.recached = true;


				// VIRTUAL
				this.virtualEntry = null;
			}
			
			
			// Get Path
			if ( virtualEntry != null )
			{
				this.FullFilePath = this.virtualEntry.FullFilePath;
				this.CacheTime = this.virtualEntry.CacheTime;
			}
			else
			{
				this.FullFilePath = this.fileCacher.GetElementFilePath( this.url );
				this.CacheTime = this.fileCacher.GetEntryCacheTime( this.url );
			}
			

			
			if ( this.Map.PostDownloadCB != null )
			{
				ISimpleOp postProcessOp;
				try
				{
					// The factory receives this entry and a callback that feeds the post-process
					// stage into the three-way progress average.
					postProcessOp = this.Map.PostDownloadCB( this, delegate( float cb_progress )
					{
						this.UpdateProgress( this.DownloadProgress, this.CacheProgress, cb_progress );
					} );
				}
				catch ( Exception e )
				{
					ThrowException( "Failed to create post process op.", e );
					postProcessOp = null;
				}

				// Drives the post-process op one step per MoveNext of this coroutine. An op that
				// ends with its Exception set, or that throws, is disposed and its error is
				// rethrown through ThrowException.
				while ( postProcessOp != null )
				{
					Exception caughtEx = null;
					try
					{
						if ( !postProcessOp.MoveNext() )
						{
							caughtEx = postProcessOp.Exception;
							if ( caughtEx == null )
							{
								postProcessOp = null;
							}
						}
					}
					catch ( Exception e )
					{
						caughtEx = e;
					}
					
					if ( caughtEx != null )
					{
						try
						{
							postProcessOp.Dispose();
						}
						catch
						{
						}
						postProcessOp = null;

						ThrowException( "Failed to perform post process op.", caughtEx );
					}
					if ( postProcessOp != null )
					{
						yield return false;
					}
				}
			}
			
			// This runs after the path is resolved, so RemoveThisFromFileCacher overwrites
			// FullFilePath and CacheTime with whatever the cacher reports once the entry is gone.
			if ( this.Map.RemoveFromCacheAfterComplete )
			{
				RemoveThisFromFileCacher();
			}
			
			this.curProgress = 1f;
		}
		
		private IDownloadCacheWebBridge CreateAndStartWebBridge( string wURL, PrepareWWWDelegate prepareLogic )
		{
			string rawURL = wURL;
			
			byte[] byteContentAlreadyCached = null;
			Dictionary<string, string> cachedHeaders = this.Map.CustomHeaders;
			
			// An If-Modified-Since header already in the map is left as is. Otherwise one is built
			// from the virtual entry's or the cacher's stored time using the "r" date pattern.
			// When the map has a header dictionary, the header is written into that same
			// dictionary.
			if ( cachedHeaders == null || !cachedHeaders.ContainsKey( "If-Modified-Since" ) )
			{
				DateTime? existingTime = this.virtualEntry != null ? this.virtualEntry.CacheTime : this.fileCacher.GetEntryCacheTime( wURL );
				if ( existingTime != null )
				{
					if ( cachedHeaders == null )
					{
						cachedHeaders = new Dictionary<string, string>();
					}
					cachedHeaders[ "If-Modified-Since" ] = existingTime.Value.ToString( "r" );
				}
			}
			
			
			// The prepare callback may rewrite the URL, supply bytes already held, and replace the
			// headers before the request starts.
			if ( prepareLogic != null )
			{
				prepareLogic( ref rawURL, ref byteContentAlreadyCached, ref cachedHeaders );
			}

			
			
			IDownloadCacheWebBridge bridge = null;
			if ( webBridgeResolver != null )
			{
				// The resolver receives the original URL, not the one the prepare callback may
				// have rewritten.
				bridge = webBridgeResolver( this.url );
			}
			
			if ( bridge == null)
			{
				var bType = fallbackWebBridgeType;
				if ( bType != null )
				{
					try
					{
						bridge = (IDownloadCacheWebBridge) Activator.CreateInstance(bType);
					}
					catch ( Exception e )
					{
						throw new Exception( "Could not create an instance of type: '" + bType + "'. Please ensure it has a parameterless constructor.", e );
					}
				}
			}
			
			if ( bridge == null )
			{
				throw new Exception( "Failed to create a download bridge for: " + this.url );
			}

			
			// Headers and any supplied bytes are passed only when a header dictionary exists;
			// otherwise only the URL is given to Start.
			if ( cachedHeaders != null )
			{
				bridge.Start( rawURL, byteContentAlreadyCached, cachedHeaders );
			}
			else
			{
				bridge.Start( rawURL );
			}
			
			return bridge;
		}
		
		/// <summary>
		/// A bridge error fails the download. A 304 succeeds only if a virtual entry or a cached
		/// file for the URL exists, and then it skips caching. Any other status is accepted and
		/// cached.
		/// </summary>
		private bool DownloadIsValid( IDownloadCacheWebBridge finishedWWW, out string error, out bool shouldCache )
		{
			shouldCache = true;
			error = null;
			
			if ( !string.IsNullOrEmpty( finishedWWW.Error ) )
			{
				error = finishedWWW.Error;
				return false;
			}
			
			var isNotModified = ( finishedWWW.StatusCode == 304 );
			
			if ( isNotModified )
			{
				if ( virtualEntry == null && !this.fileCacher.HasCachedEntry( this.url ) )
				{
					error = "Received 304 response, but could not find cached file.";
					return false;
				}

				shouldCache = false;
			}
			
			
			return true;
		}
		
		private DateTime? ParseCacheTime( IDownloadCacheWebBridge finishedWWW )
		{
			DateTime? cacheTime = null;
			
			Dictionary<string, string> headers = finishedWWW.ResponseHeaders;
			
			string lastModifiedDate;

			// Three spellings of the header name are tried, and the first one present wins.
			if ( TryGetValue( headers, out lastModifiedDate, "Last-Modified", "LAST-MODIFIED", "last-modified" ) )
			{
				DateTime convertedTime;
				// The date is read as UTC when it carries no zone and converted to UTC otherwise.
				// An absent or unparseable value yields null.
				if ( DateTime.TryParse( lastModifiedDate, null, System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal, out convertedTime ) )
				{
					cacheTime = convertedTime;
				}
			}
			
			return cacheTime;
		}
		
		private bool TryGetValue<TKey,TValue>( IDictionary<TKey,TValue> fromDic, out TValue val, params TKey[] keys )
		{
		    if ( fromDic == null )
			{
				val = default( TValue );
				return false;
			}
		    if ( keys == null )
			{
				val = default( TValue );
				return false;
			}
			
			TValue tmp;
		    for ( int i = 0; i < keys.Length; i++ )
		    {
		        if ( fromDic.TryGetValue( keys[i], out tmp ) )
		        {
			        val = tmp;
		            return true;
		        }
		    }
			val = default( TValue );
		    return false;
		}

		/// <summary>
		/// First removes the URL from the cache when the map asks for that on failure, then throws
		/// in both branches, so code after a call does not run.
		/// </summary>
		private void ThrowException( string msg, Exception ex = null )
		{
			if ( this.Map != null && this.Map.RemoveFromCacheIfFail && this.fileCacher != null )
			{
				RemoveThisFromFileCacher();
			}
			
			if ( ex != null )
			{
				throw new Exception( msg, ex );
			}
			else
			{
				throw new Exception( msg );
			}
		}
		
		
		private void RemoveThisFromFileCacher()
		{
			this.fileCacher.RemoveEntry( this.url );
			this.FullFilePath = this.fileCacher.GetElementFilePath( this.url );
			this.CacheTime = this.fileCacher.GetEntryCacheTime( this.url );
		}
		
		private IFileCacheManager fileCacher;
		private string url;
		private bool recached;
		private IFileCacheEntry virtualEntry;


		
		/// <summary>
		/// Uses an ordinal, case-sensitive prefix test. Its result decides which type a resolver
		/// from ResolverForRemoteLocalUrls creates.
		/// </summary>
		public static bool URLIsLocal( string url )
		{
			
			if ( !string.IsNullOrEmpty( url ) )
			{
				if ( url.StartsWith( "file:", StringComparison.Ordinal )
					|| url.StartsWith( "jar:file:", StringComparison.Ordinal ) )
				{
					return true;
				}
			}
			
			return false;
		}
		
		
		
		/// <summary>
		/// Shared by all entries; when it is null, CreateAndStartWebBridge falls back to
		/// fallbackWebBridgeType.
		/// </summary>
		private static WWWBridgeResolver webBridgeResolver;

		public static void ResetWebBridgeResolver()
		{
			SetWebBridgeResolver( null );
		}

		public static bool HasWebBridgeResolver
		{
			get
			{
				return ( webBridgeResolver != null );
			}
		}

		public static void SetWebBridgeResolver( WWWBridgeResolver cb )
		{
			webBridgeResolver = cb;
		}
		
		
		public static WWWBridgeResolver Resolver<T>() where T : IDownloadCacheWebBridge
		{
			return ResolverForRemoteLocalUrls<T,T>();
		}
		
		public static WWWBridgeResolver ResolverForRemoteUrls<TRemoteType>() where TRemoteType : IDownloadCacheWebBridge
		{
			return ResolverForRemoteLocalUrls( typeof( TRemoteType ), null );
		}
		
		public static WWWBridgeResolver ResolverForLocalUrls<TLocalType>() where TLocalType : IDownloadCacheWebBridge
		{
			return ResolverForRemoteLocalUrls( null, typeof( TLocalType ) );
		}
		
		public static WWWBridgeResolver ResolverForRemoteLocalUrls<TRemoteType,TLocalType>() where TRemoteType : IDownloadCacheWebBridge where TLocalType : IDownloadCacheWebBridge
		{
			return ResolverForRemoteLocalUrls( typeof( TRemoteType ), typeof( TLocalType ) );
		}
		
		/// <summary>
		/// The returned delegate picks the local type for file URLs and the remote type for all
		/// others. When the chosen type is null, it returns null so the fallback bridge type is
		/// used; Resolver&lt;T&gt; passes T for both.
		/// </summary>
		public static WWWBridgeResolver ResolverForRemoteLocalUrls( Type remoteType, Type localType )
		{
			Type rType = remoteType;
			Type lType = localType;
			
			return delegate( string url )
			{
				Type tType = URLIsLocal( url ) ? lType : rType; 
							
				if ( tType != null )
				{
					try
					{
						IDownloadCacheWebBridge bridge = (IDownloadCacheWebBridge) Activator.CreateInstance( tType );
						return bridge;
					}
					catch ( Exception e )
					{
						throw new Exception( "Could not create an instance of type: '" + tType + "'. Please ensure it is of the IDownloadCacheWebBridge type and has a parameterless constructor.", e );
					}
				}
				
				return null;
			};
		}
		
		
		/// <summary>
		/// Formats the URL, the rewritten URL, the header count and each header on its own line for
		/// logging.
		/// </summary>
		private static string GetHeadersDebugStr( string url, string rawUrl, Dictionary<string, string> headers )
		{
			System.Text.StringBuilder strb = new System.Text.StringBuilder();
			
			strb.Append( string.Format( "url:\t'{0}'\n", url ) );
			strb.Append( string.Format( "raw:\t'{0}'\n", rawUrl ) );
			strb.Append( string.Format( "hdr:\t'{0}'\n", ( headers != null ) ? headers.Count.ToString() : "null" ) );

			if ( headers != null )
			{
				strb.Append( "--->>>HEADERS<<<---\n" );
				foreach ( KeyValuePair<string, string> kvp in headers )
				{
					strb.Append( kvp.Key ).Append( ":\t'" ).Append( kvp.Value ).Append( "'\n" );
				}
				strb.Append( "--->>><<<---\n" );
			}
			
			return strb.ToString();
		}

		/// <summary>
		/// Calls to this take effect only when UNITY_EDITOR is defined.
		/// </summary>
		[System.Diagnostics.Conditional( "UNITY_EDITOR" )]
		private static void DebugLog( string msg )
		{
			UnityEngine.Debug.Log( msg );
		}
	}
}
