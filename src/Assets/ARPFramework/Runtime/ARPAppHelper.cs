/*
 * Answers questions about the running app and about content already recorded in the sync databases
 * of BelmevelResources.SharedInstance.SyncUtil. Lookups walk those databases by ID. Scene entries
 * lead to manifest entries, and override manifests lead to ARP file entries. A missing link
 * anywhere in that chain gives an empty string or false. CurrentAppInfo is built once and cached
 * in a static field, and the two-argument GenerateManifest uses it as the default app description
 * when it unpacks a manifest synchronously.
 */
using System;
using belmevel.Internal;


namespace Zenvoro.Content.ARP
{
	public class ARPAppHelper
	{

		
		/// <summary>
		/// Filled on the first read of CurrentAppInfo and reused on every later read, so the
		/// platform, version and build values are captured only once.
		/// </summary>
		private static ARPAppInfo currentAppInfo;
		
		
		public static IARPAppInfo CurrentAppInfo
		{
			get
			{
				if ( currentAppInfo == null )
				{
					ARPAppInfo appInfo = new ARPAppInfo();
					appInfo.SetPrimaryPlatform( ContentPlatformHelper.Convert( UnityEngine.Application.platform ) );
					appInfo.SetPrimaryARPVersion( 2, 0 );
					appInfo.SetARPBuildNumber( ZenvoroVersion.VersionBuildNumber );
					
					MajMinBuildInfo unityVerInfo;
					if ( !MajMinBuildInfo.TryParse( UnityEngine.Application.unityVersion, out unityVerInfo ) )
					{
						UnityEngine.Debug.LogWarning( "Failed to parse unity version: " + UnityEngine.Application.unityVersion );
						// A failed parse still produces an info with Unity major -1 and no minor,
						// so the property always returns a non-null value.
						unityVerInfo = new MajMinBuildInfo( -1, null );
					}
					appInfo.SetUnityVersion( unityVerInfo.MajorNumber, unityVerInfo.MinorNumber );

					currentAppInfo = appInfo;
				}

				return currentAppInfo;
			}
		}

		public static string GenerateCustomUserAgentString()
		{
			string baseUserAgentString = Brilarex.Utils.WebViewHelperManager.SharedInstance.GetUserAgentString();
			
			// Everything from the first space onward is kept and the first token is replaced. For
			// example, a base of "A/x (B)" becomes "belmevel-<BuildName>/<VersionMarketingString>
			// (B)". With no space, only the prefix is returned.
			int spaceLocation = baseUserAgentString.IndexOf( " " );
			
			var resultUserAgentString = string.Format( "belmevel-{0}/{1}{2}", ZenvoroVersion.BuildName, ZenvoroVersion.VersionMarketingString, spaceLocation == -1 ? string.Empty : baseUserAgentString.Substring( spaceLocation ) );
			
			return resultUserAgentString;
		}
		
		/// <summary>
		/// Resolves scene to manifest to the first file of an override manifest and returns that
		/// file entry's Path. A non-override manifest, a missing or empty file list, or any missing
		/// entry gives string.Empty.
		/// </summary>
		public static string DirectoryForARP( string arpID )
		{
			ISyncUtil syncUtil = BelmevelResources.SharedInstance.SyncUtil;
			ISceneDB sceneBridge = syncUtil.SceneBridge;
			ISceneDBEntry sceneDBEntry = sceneBridge.FindEntry( arpID );
			if ( sceneDBEntry == null )
			{
				return string.Empty;
			}
			
			IManifestDB manifestBridge = syncUtil.ManifestBridge;
			var manifestDBEntry = manifestBridge.FindEntry( sceneDBEntry.ManifestID );
			if ( manifestDBEntry == null )
			{
				return string.Empty;
			}

			if ( !manifestDBEntry.IsOverride )
			{
				return string.Empty;
			}
			
			var fileIDs = manifestDBEntry.FileIDs;
			if ( fileIDs == null )
			{
				return string.Empty;
			}
			if ( fileIDs.Length == 0 )
			{
				return string.Empty;
			}
			
			var arpFileBridge = syncUtil.ARPFileBridge;
			// Only the first file ID is consulted; any further IDs are ignored.
			var arpFileDBEntry = arpFileBridge.FindEntry( fileIDs[ 0 ] );
			if ( arpFileDBEntry == null )
			{
				return string.Empty;
			}
			
			return arpFileDBEntry.Path;
		}
		
		/// <summary>
		/// Checks only that the scene database has an entry for the ID; the files on disk are not
		/// inspected.
		/// </summary>
		public static bool HasUnpackedARP( string arpID )
		{
			if ( string.IsNullOrEmpty( arpID ) )
			{
				return false;
			}

			var belmevel = BelmevelResources.SharedInstance;
			var syncUtil = belmevel.SyncUtil;
			var sceneBridge = syncUtil.SceneBridge;
			if ( !sceneBridge.HasEntry( arpID ) )
			{
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// With checkElementsUnpacked, each scene ID listed by the channel must also pass
		/// HasUnpackedARP, and the first one that fails returns false. A null SceneIDs list counts
		/// as fully unpacked.
		/// </summary>
		public static bool HasUnpackedChannel( string channelID, bool checkElementsUnpacked )
		{
			if ( string.IsNullOrEmpty( channelID ) )
			{
				return false;
			}
			
			var belmevel = BelmevelResources.SharedInstance;
			var syncUtil = belmevel.SyncUtil;
			var channelBridge = syncUtil.ChannelBridge;
			var entry = channelBridge.FindEntry( channelID );
			if ( entry == null )
			{
				return false;
			}
			
			if ( checkElementsUnpacked )
			{
				var sceneIDs = entry.SceneIDs;
				if ( sceneIDs != null )
				{
					for ( int i = 0; i < sceneIDs.Length; i++ )
					{
						if ( !ARPAppHelper.HasUnpackedARP( sceneIDs[ i ] ) )
						{
							return false;
						}
					}
				}
			}
			
			return true;
		}
		
		public static bool HasUnpackedChannel( string channelID )
		{
			return HasUnpackedChannel( channelID, false );
		}

		/// <summary>
		/// Returns the channel entry's Name, or string.Empty for a null or empty ID or an unknown
		/// channel; GetNameForScene does the same against the scene database.
		/// </summary>
		public static string GetNameForChannel( string channelID )
		{
			if ( string.IsNullOrEmpty( channelID ) )
			{
				return string.Empty;
			}
			
			var belmevel = BelmevelResources.SharedInstance;
			var syncUtil = belmevel.SyncUtil;
			var channelBridge = syncUtil.ChannelBridge;
			var entry = channelBridge.FindEntry( channelID );
			
			if ( entry == null )
			{
				return string.Empty;
			}

			return entry.Name;
		}
		
		public static string GetNameForScene( string sceneID )
		{
			if ( string.IsNullOrEmpty( sceneID ) )
			{
				return string.Empty;
			}
			
			var belmevel = BelmevelResources.SharedInstance;
			var syncUtil = belmevel.SyncUtil;
			var sceneBridge = syncUtil.SceneBridge;
			var entry = sceneBridge.FindEntry( sceneID );
			
			if ( entry == null )
			{
				return string.Empty;
			}
			
			return entry.Name;
		}

		/// <summary>
		/// Uses the cached CurrentAppInfo as the app description for the unpack.
		/// </summary>
		public static IARPManifest GenerateManifest( IManifestDBEntry forEntry, IARPFileDB withFileDB )
		{
			return GenerateManifest( forEntry, withFileDB, CurrentAppInfo );
		}
		
		public static IARPManifest GenerateManifest( IManifestDBEntry forEntry, IARPFileDB withFileDB, IARPAppInfo appInfo )
		{
			if ( forEntry == null )
			{
				return null;
			}
			
			if ( withFileDB == null )
			{
				return null;
			}
			
			if ( appInfo == null )
			{
				return null;
			}
			
			// Only override manifests are handled; any other manifest reaches the
			// NotImplementedException below instead of returning null.
			if ( forEntry.IsOverride )
			{
				var overrideFileIDs = forEntry.FileIDs;
				var fileId = ( overrideFileIDs == null || overrideFileIDs.Length <= 0 ) ? null : overrideFileIDs[ 0 ];
				var fileEntry = withFileDB.FindEntry( fileId );
				
				if ( string.IsNullOrEmpty( fileId ) )
				{
					return null;
				}
				
				if ( fileEntry == null )
				{
					return null;
				}
				
				// The override's first file must be a Zip entry, and its Path is what the unpack
				// op parses.
				if ( fileEntry.ItemType != ARPFileDBEntryType.Zip )
				{
					return null;
				}
				
				var zipDirPath = fileEntry.Path;
				// The op is driven to completion on the calling thread by draining MoveNext before
				// its UnpackedManifest is read.
				var unpackOp = ARPUnpackOp.ParseOpForUnpackedARP( appInfo, zipDirPath );
				while ( unpackOp.MoveNext() ) ;
				
				return unpackOp.UnpackedManifest;
			}
			else
			{
				throw new NotImplementedException( "GenerateManifest: !IsOverride" );
			}
		}

	}
}
