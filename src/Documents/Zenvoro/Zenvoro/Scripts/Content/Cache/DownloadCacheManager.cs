/*
 * Provides a shared download cache whose operations advance once per frame. SharedInstance lazily
 * creates a DownloadCacheManagerImpl over FileCacheManager.SharedInstance, plus a GameObject kept
 * across scene loads whose Update calls PumpOperations. The impl keeps in-flight entries in a list
 * and reuses an entry already downloading for the same URL. Finished entries are not stored; they
 * are built on demand from the file cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UIData;
using UnityEngine;


namespace Zenvoro.Content.Cache
{
	public class DownloadCacheManager : MonoBehaviour
	{
		private static DownloadCacheManager behaviourInstance;
		private static IDownloadCacheManager cachedInstance;
		
		/// <summary>
		/// The two statics are checked independently, so reading the property also recreates the
		/// pump object if it has been destroyed.
		/// </summary>
		public static IDownloadCacheManager SharedInstance
		{
			get
			{
				if ( cachedInstance == null )
				{
					cachedInstance = new DownloadCacheManagerImpl( FileCacheManager.SharedInstance );
				}
				
				if ( behaviourInstance == null )
				{
					behaviourInstance = new GameObject( "DownloadCacheManager" ).AddComponent<DownloadCacheManager>();
					DontDestroyOnLoad( behaviourInstance.gameObject );
				}
				
				return cachedInstance;
			}
		}

		private void Update()
		{
			if ( cachedInstance != null )
			{
				cachedInstance.PumpOperations();
			}
		}
	}
	
	public class DownloadCacheManagerImpl : IDownloadCacheManager
	{
		public DownloadCacheManagerImpl( IFileCacheManager cacheManager )
		{
			this.fileCacher = cacheManager;
		}
		
		/// <summary>
		/// A download in progress only triggers a warning, and the cached file is still removed
		/// when one exists. False means there was no cached entry or the removal failed.
		/// </summary>
		public bool DeleteCachedUrl( string url )
		{
			var curDl = FindCurrentlyDownloadingEntry( url );
			if ( curDl != null )
			{
				UnityEngine.Debug.LogWarning( "Attempting to delete entry for: " + url + ", but url is currently downloading..." );
			}
			
			IDownloadCacheEntry e = FindCompletedDownloadEntry( url );
			return ( e != null && this.fileCacher.RemoveEntry( e.Url ) );
		}
		
		/// <summary>
		/// Tries every cached URL even after a failure, and returns true only if all deletions
		/// succeed.
		/// </summary>
		public bool DeleteAllCachedUrls()
		{
			var urls = GetAllCachedURLs();
			var somethingFails = false;
			foreach ( var url in urls )
			{
				if ( !DeleteCachedUrl( url ) )
				{
					somethingFails = true;
				}
			}
			
			return !somethingFails;
		}
		
		public IDownloadCacheEntry DownloadUrl( string url )
		{
			return DownloadUrl( url, null );
		}
		
		public IDownloadCacheEntry DownloadUrl( string url, PrepareWWWDelegate prepareWWWLogic )
		{
			return AttemptToDownloadUrl( url, prepareWWWLogic, true );
		}
		
		public IDownloadCacheEntry DownloadUrl( IDownloadCacheInstructionMap map )
		{
			return AttemptToDownloadUrl( map, true );
		}
		
		public IDownloadCacheEntry DownloadUrlIfNotCached( string url )
		{
			return DownloadUrlIfNotCached( url, null );
		}
		
		public IDownloadCacheEntry DownloadUrlIfNotCached( string url, PrepareWWWDelegate prepareWWWLogic )
		{
			return AttemptToDownloadUrl( url, prepareWWWLogic, false );
		}
		
		public IDownloadCacheEntry DownloadUrlIfNotCached( IDownloadCacheInstructionMap map )
		{
			return AttemptToDownloadUrl( map, false );
		}
		
		public IDownloadCacheEntry LookupUrl( string url )
		{
			IDownloadCacheEntry existingProcess = FindCurrentlyDownloadingEntry( url );
			
			if ( existingProcess == null )
			{
				existingProcess = FindCompletedDownloadEntry( url );
			}
			
			return existingProcess;
		}
		
		/// <summary>
		/// Advances each unfinished entry one step and drops finished ones. RemoveAt(i--) keeps the
		/// index pointing at the next element after a removal.
		/// </summary>
		public void PumpOperations()
		{
			for ( int i = 0; i < this.currentDownloads.Count; i++ )
			{
				DownloadCacheEntry e = this.currentDownloads[ i ];
				if ( e != null )
				{
					if ( !e.IsDone )
					{
						e.MoveNext();
					}
				}
				if ( e == null || e.IsDone )
				{
					this.currentDownloads.RemoveAt( i-- );
				}
			}
		}
		
		
		
		private IDownloadCacheEntry AttemptToDownloadUrl( string url, PrepareWWWDelegate prepareLogic, bool canRedownload )
		{
			return AttemptToDownloadUrl( new DownloadCacheInstructionMap( url, prepareLogic ), canRedownload );
		}
		
		/// <summary>
		/// A download already running for the URL is returned as is. Otherwise, canRedownload true
		/// always starts a new entry. With false, a completed entry built from the file cache is
		/// returned first if one exists. Only new entries join the pump list.
		/// </summary>
		private IDownloadCacheEntry AttemptToDownloadUrl( IDownloadCacheInstructionMap map, bool canRedownload )
		{
			if ( map == null || string.IsNullOrEmpty( map.URL ) )
			{
				return null;
			}
			
			string wURL = map.URL;
			IDownloadCacheEntry existingProcess = FindCurrentlyDownloadingEntry( wURL );
			
			if ( existingProcess != null )
			{
				return existingProcess;
			}
			else if ( canRedownload || ( existingProcess = FindCompletedDownloadEntry( wURL ) ) == null )
			{
				existingProcess = new DownloadCacheEntry( map, this.fileCacher );
				this.currentDownloads.Add( (DownloadCacheEntry) existingProcess );
			}
			
			return existingProcess;
		}
		
		private IDownloadCacheEntry FindCurrentlyDownloadingEntry( string url )
		{
			return this.currentDownloads.FirstOrDefault( e => e.Url == url );
		}
		
		private IDownloadCacheEntry FindCompletedDownloadEntry( string url )
		{
			if ( HasFileCacher() && this.fileCacher.HasCachedEntry( url ) )
			{
				var entry = this.fileCacher.GetEntry( url );
				return DownloadCacheEntry.CompletedEntry( url, entry.FullFilePath, entry.CacheTime );
			}
			
			return null;
		}
		
		/// <summary>
		/// Only keys containing "://" are treated as downloaded URLs.
		/// </summary>
		private string[] GetAllCachedURLs()
		{
			if ( !HasFileCacher() )
			{
				return new string[ 0 ];
			}
			
			return this.fileCacher.GetAllKeys().Where( k => k.Contains( "://" ) ).ToArray();
		}
		
		private bool HasFileCacher()
		{
			// Equals(null) also catches an object that compares equal to null, as a destroyed
			// Unity object does.
			bool exists = this.fileCacher != null && !this.fileCacher.Equals( null );
			return exists;
		}
		
		private IFileCacheManager fileCacher;
		private List<DownloadCacheEntry> currentDownloads = new List<DownloadCacheEntry>();
	}
}
