/*
 * Describes what an app can handle: a primary platform, a set of supported platforms, and ARP and
 * Unity version numbers, with -1 marking a value not yet set. CanHandlePlatform reads the
 * supported set in three states: null accepts every platform, an empty array accepts none, and
 * otherwise only listed platforms match. The setters replace the set with a deduplicated copy, so
 * the caller's array is never kept.
 */
using System;
using System.Collections.Generic;


namespace Zenvoro.Content.ARP
{
	public class ARPAppInfo : IARPAppInfo
	{
		/// <summary>
		/// Builds a fresh instance on every read, with primary platform Unknown and no platform
		/// restriction.
		/// </summary>
		public static ARPAppInfo SupportAll
		{
			get
			{
				ARPAppInfo allPlat = new ARPAppInfo();
				allPlat.SetSupportAllPlatforms( ContentPlatform.Unknown );
				return allPlat;
			}
		}
		

		public bool CanHandlePlatform( ContentPlatform platform )
		{
			if ( this.SupportedPlatforms != null )
			{
				for ( int i = 0; i < this.SupportedPlatforms.Length; i++ )
				{
					if ( this.SupportedPlatforms[ i ] == platform )
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return true;
			}
		}

		public IMajMinBuildInfo GetPrimaryARPVersion()
		{
			return this.currentARPVersion;
		}

		public void SetPrimaryARPVersion( int major, int? minor = null )
		{
			this.currentARPVersion.MajorNumber = major;
			this.currentARPVersion.MinorNumber = minor;
		}
		
		public int GetARPBuildNumber()
		{
			return this.currentARPBuildNumber;
		}

		public void SetARPBuildNumber( int buildNumber )
		{
			this.currentARPBuildNumber = buildNumber;
		}

		/// <summary>
		/// The first argument becomes the primary platform and the full list becomes the supported
		/// set. For example, (A, B, A) gives primary A and supported [A, B]. Passing no arguments
		/// leaves the primary as Unknown and supports nothing.
		/// </summary>
		public void SetPrimaryPlatform( params ContentPlatform[] supportedPlatforms )
		{
			if ( supportedPlatforms == null || supportedPlatforms.Length == 0 )
			{
				this.currentPlatform = ContentPlatform.Unknown;
				this.SupportedPlatforms = new ContentPlatform[ 0 ];
			}
			else
			{
				SetSupportedPlatforms( supportedPlatforms[ 0 ], supportedPlatforms );
			}
		}
		
		public void SetSupportedPlatforms( ContentPlatform primaryPlatform, ContentPlatform[] explicitlySupportedPlatforms )
		{
			this.currentPlatform = primaryPlatform;
			this.SupportedPlatforms = explicitlySupportedPlatforms != null ? this.GenDistinctArray( explicitlySupportedPlatforms ) : new ContentPlatform[ 0 ];
		}
		
		public void SetSupportAllPlatforms( ContentPlatform primaryPlatform )
		{
			this.currentPlatform = primaryPlatform;
			this.SupportedPlatforms = null;
		}
		
		public ContentPlatform GetPrimaryPlatform()
		{
			return this.currentPlatform;
		}
		
		public IMajMinBuildInfo GetUnityVersion()
		{
			return this.currentUnityVersion;
		}
		
		public void SetUnityVersion( int major, int? minor = null )
		{
			this.currentUnityVersion.MajorNumber = major;
			this.currentUnityVersion.MinorNumber = minor;
		}
		
		
		/// <summary>
		/// Keeps the first occurrence of each value in its original order. List.Contains makes the
		/// cost grow with the square of the length. Inputs of length zero or one still get a new
		/// array.
		/// </summary>
		private T[] GenDistinctArray<T>( T[] source )
		{
			if (source == null)
			{
				return null;
			}
			else if (source.Length == 0)
			{
				return new T[0];
			}
			else if (source.Length == 1)
			{
				return new T[] { source[0] };
			}
			
			
			var tmpList = new List<T>( source.Length );
			for ( int i = 0; i < source.Length; i++ )
			{
				var now = source[i];
				if ( !tmpList.Contains( now ) )
				{
					tmpList.Add( now );
				}
			}
			
			return tmpList.ToArray();
		}
		
		private ContentPlatform currentPlatform;
		private MajMinBuildInfo currentARPVersion = new MajMinBuildInfo( -1, null );
		private int currentARPBuildNumber = -1;
		private MajMinBuildInfo currentUnityVersion = new MajMinBuildInfo( -1, null );
		/// <summary>
		/// A null value means all platforms are supported, not none; CanHandlePlatform relies on
		/// that distinction.
		/// </summary>
		private ContentPlatform[] SupportedPlatforms = new ContentPlatform[ 0 ];
	}
}
