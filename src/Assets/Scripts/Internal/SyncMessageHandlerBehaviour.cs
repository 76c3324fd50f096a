/*
 * Bridges a web UI controller and the app sequence manager. UI requests to list, download, cancel,
 * load or unload channels and scenes, or to change the unlock code, are forwarded to
 * AppSequenceBehaviour or the auth helper. Channel sync and channel-list events from the sequence
 * manager are reported back to the controller. A syncState holding the current cache-status JSON
 * and the last loaded channel ID is pushed through the web bridge whenever either part changes.
 * Awake locates the sequence manager, listeners attach on OnEnable and Start, and the
 * document-ready event triggers the first full state push.
 */
using belmevel.Internal;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	public class SyncMessageHandlerBehaviour : MonoBehaviour
	{
		/// <summary>
		/// If this is left unassigned, Awake looks one up in the scene. The request handlers below
		/// call it directly, so it must be resolved before they fire.
		/// </summary>
		public AppSequenceBehaviour AppSequenceMgr;
		/// <summary>
		/// Each update writes one field and then pushes the whole state, so the UI always receives
		/// both values together.
		/// </summary>
		private SyncState syncState;
		
		void Update()
		{
		}
		
		void Awake()
		{
			if ( AppSequenceMgr == null )
			{
				AppSequenceMgr = FindObjectOfType<AppSequenceBehaviour>();
			}
			
		}
		
		void Start()
		{
			// Registering again here is harmless because RegisterListeners removes handlers first.
			RegisterListeners();
			
			// If the document became ready before the subscription existed, the ready handler is
			// called directly so the initial state is still sent.
			if ( ARPCoherentControllerManager.SharedInstance.DocumentReady )
			{
				OnDocumentReadyEvent();
			}
		}
		
		void OnEnable()
		{
			RegisterListeners();
		}
		
		void OnDisable()
		{
			UnregisterListeners();
		}
		
		private void RegisterListeners()
		{
			// Removing first makes registration idempotent. OnEnable and Start both call this, yet
			// each handler stays attached once.
			UnregisterListeners();
			
			ARPCoherentControllerManager.SharedInstance.UnlockCodeUpdateRequestEvent += OnUnlockCodeUpdateRequestEvent;
			
			ARPCoherentControllerManager.SharedInstance.ChannelStartDLRequestEvent += OnChannelDownloadStartRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ChannelCancelDLRequestEvent += OnChannelDownloadCancelRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ChannelListRequestedEvent += OnChannelListRequestedEvent;
			ARPCoherentControllerManager.SharedInstance.GetLastLoadedChannelIDRequestEvent += OnGetLastLoadedChannelIDRequestEvent;
			ARPCoherentControllerManager.SharedInstance.LoadLastLoadedChannelRequestEvent += OnLoadLastKnownChannelRequest;
			ARPCoherentControllerManager.SharedInstance.UnloadChannelRequestEvent += OnUnloadChannelRequestEvent;
			ARPCoherentControllerManager.SharedInstance.UnloadSceneRequestEvent += OnUnloadSceneRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ReturnToLandingPageRequestEvent += OnReturnToLandingPageRequestEvent;
			ARPCoherentControllerManager.SharedInstance.LoadSceneRequestEvent += OnLoadSceneRequestEvent;
			
			ARPCoherentControllerManager.SharedInstance.DocumentReadyEvent += OnDocumentReadyEvent;
			
			// The controller pulls the current unlock code through this callback.
			// UnregisterListeners clears it again.
			ARPCoherentControllerManager.SharedInstance.Callback_GetUnlockCode = () =>
			{
				return ARPAuthHelper.GetUnlockCode();
			};
			
			// The sync and sequence status events come from the sequence manager, so they are
			// subscribed only when it and its interfaces exist.
			ISyncManagerStatus statusInterface = ( AppSequenceMgr != null ) ? AppSequenceMgr.ChannelSyncStatus : null;
			if ( statusInterface != null )
			{
				statusInterface.ChannelSyncCancelledEvent += OnChannelDownloadCancelled;
				statusInterface.ChannelSyncProgressEvent += OnChannelDownloadProgress;
				statusInterface.ChannelSyncStartedEvent += OnChannelDownloadStarted;
				statusInterface.ChannelSyncFailedEvent += OnChannelDownloadFailed;
				statusInterface.ChannelSyncCompletedEvent += OnChannelDownloadComplete;
				
				statusInterface.ChannelListRequestStartedEvent += OnChannelListRequestStartedEvent;
				statusInterface.ChannelListRequestProgressEvent += OnChannelListRequestProgressEvent;
				statusInterface.ChannelListRequestCompletedEvent += OnChannelListRequestCompletedEvent;
				statusInterface.ChannelListRequestFailedEvent += OnChannelListRequestFailedEvent;
			}
			IChannelSequenceStatus chanSeqStatus = ( AppSequenceMgr != null ) ? AppSequenceMgr.ChannelSequenceStatus : null;
			if ( chanSeqStatus != null )
			{
				chanSeqStatus.ChannelLoadedEvent += OnChannelLoadedEvent;
			}
			
			// Listen for unlock code changed
			ARPAuthHelper.AuthPrefs.UnlockCodeChangedEvent += OnUnlockCodeChangedEvent;
		}
		
		private void UnregisterListeners()
		{
			ARPCoherentControllerManager.SharedInstance.UnlockCodeUpdateRequestEvent -= OnUnlockCodeUpdateRequestEvent;
			
			ARPCoherentControllerManager.SharedInstance.ChannelStartDLRequestEvent -= OnChannelDownloadStartRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ChannelCancelDLRequestEvent -= OnChannelDownloadCancelRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ChannelListRequestedEvent -= OnChannelListRequestedEvent;
			ARPCoherentControllerManager.SharedInstance.GetLastLoadedChannelIDRequestEvent -= OnGetLastLoadedChannelIDRequestEvent;
			ARPCoherentControllerManager.SharedInstance.LoadLastLoadedChannelRequestEvent -= OnLoadLastKnownChannelRequest;
			ARPCoherentControllerManager.SharedInstance.UnloadChannelRequestEvent -= OnUnloadChannelRequestEvent;
			ARPCoherentControllerManager.SharedInstance.UnloadSceneRequestEvent -= OnUnloadSceneRequestEvent;
			ARPCoherentControllerManager.SharedInstance.ReturnToLandingPageRequestEvent -= OnReturnToLandingPageRequestEvent;
			ARPCoherentControllerManager.SharedInstance.LoadSceneRequestEvent -= OnLoadSceneRequestEvent;
			
			ARPCoherentControllerManager.SharedInstance.DocumentReadyEvent -= OnDocumentReadyEvent;
			
			ARPCoherentControllerManager.SharedInstance.Callback_GetUnlockCode = null;
			
			ISyncManagerStatus statusInterface = ( AppSequenceMgr != null ) ? AppSequenceMgr.ChannelSyncStatus : null;
			if ( statusInterface != null )
			{
				statusInterface.ChannelSyncCancelledEvent -= OnChannelDownloadCancelled;
				statusInterface.ChannelSyncProgressEvent -= OnChannelDownloadProgress;
				statusInterface.ChannelSyncStartedEvent -= OnChannelDownloadStarted;
				statusInterface.ChannelSyncFailedEvent -= OnChannelDownloadFailed;
				statusInterface.ChannelSyncCompletedEvent -= OnChannelDownloadComplete;
				
				statusInterface.ChannelListRequestStartedEvent -= OnChannelListRequestStartedEvent;
				statusInterface.ChannelListRequestProgressEvent -= OnChannelListRequestProgressEvent;
				statusInterface.ChannelListRequestCompletedEvent -= OnChannelListRequestCompletedEvent;
				statusInterface.ChannelListRequestFailedEvent -= OnChannelListRequestFailedEvent;
			}
			IChannelSequenceStatus chanSeqStatus = ( AppSequenceMgr != null ) ? AppSequenceMgr.ChannelSequenceStatus : null;
			if ( chanSeqStatus != null )
			{
				chanSeqStatus.ChannelLoadedEvent -= OnChannelLoadedEvent;
			}
			
			// Stop listening for unlock code changed
			ARPAuthHelper.AuthPrefs.UnlockCodeChangedEvent -= OnUnlockCodeChangedEvent;
		}
		
		private void OnUnlockCodeUpdateRequestEvent( string toCode )
		{
			ARPAuthHelper.SetUnlockCode( toCode );
		}
		
		private void OnUnlockCodeChangedEvent( IServerAuth auth )
		{
			// Reports any unlock code change to the UI, including ones that the UI itself
			// requested through OnUnlockCodeUpdateRequestEvent.
			ARPCoherentControllerManager.SharedInstance.NotifyUnlockCodeChanged( auth.UnlockCode );
		}
		
		private void OnGetLastLoadedChannelIDRequestEvent()
		{
			IChannelDBEntry chan = AppSequenceBehaviour.LastLoadedChannel;
			// When no channel has been loaded yet, an empty ID is sent.
			ARPCoherentControllerManager.SharedInstance.NotifyLastLoadedChannelID( ( chan == null ? string.Empty : chan.ID ) );
		}
		
		private void OnChannelListRequestedEvent()
		{
			// request channel list
			AppSequenceMgr.StartChannelListRequest();
			
			// check if last loaded channel has unpacked content
			IChannelDBEntry chan = AppSequenceBehaviour.LastLoadedChannel;
			if(chan != null)
			{
				// The flag is sent as 1 when the last channel's content is already unpacked
				// locally, and 0 otherwise.
				ARPCoherentControllerManager.SharedInstance.NotifyCanSkipChannelDownload( chan.ID,
					(ARPAppHelper.HasUnpackedChannel(chan.ID, true) ? 1 : 0) );
			}
		}
		
		private void OnLoadLastKnownChannelRequest()
		{
			AppSequenceMgr.LoadLastLoadedChannel();
		}
		
		private void OnChannelDownloadStartRequestEvent( string channelID )
		{
			AppSequenceMgr.StartChannelDownload( channelID );
		}
		
		private void OnChannelDownloadCancelRequestEvent( string channelID )
		{
			AppSequenceMgr.CancelCurrentChannelDownload( channelID );
		}
		
		private void OnUnloadChannelRequestEvent( string channelID )
		{
			AppSequenceMgr.UnloadChannel( channelID );
		}
		
		private void OnReturnToLandingPageRequestEvent()
		{
			AppSequenceMgr.UnloadCurrentChannel();
		}
		
		private void OnLoadSceneRequestEvent( string sceneID )
		{
			AppSequenceMgr.LoadScene( sceneID );
		}
		
		private void OnUnloadSceneRequestEvent()
		{
			AppSequenceMgr.UnloadScene();
		}
		
		private void OnDocumentReadyEvent()
		{
			// Both fields are set with refresh off and then pushed once, so the UI gets a single
			// consistent state.
			UpdateCurrentCacheState( false );
			UpdateLastLoadedChannelID( AppSequenceBehaviour.LastLoadedChannelID, false );
			
			RefreshSyncState();
		}
		
		private void OnChannelListRequestStartedEvent( string unlockCode )
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestStarted();
		}
		
		private void OnChannelListRequestProgressEvent( string unlockCode, float progress )
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestProgress( progress );
		}
		
		private void OnChannelListRequestCompletedEvent( string unlockCode, IChannelCacheInfo[] channels )
		{
			if ( channels.Length > 0 )
			{
				IChannelDB chanDB = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge;
				for ( int i = 0; i < channels.Length; i++ )
				{
					// The third argument is true only for the first channel in the list.
					chanDB.UpdateUnlockCode( channels[i].ID, channels[i].UnlockCode, ( i == 0 ) );
				}
				
				// The cache state is refreshed only when the list is non-empty, but completion is
				// always reported.
				UpdateCurrentCacheState();
			}
			
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestCompleted();
		}
		
		private void OnChannelListRequestFailedEvent( string unlockCode, string error, ChannelListRequestErrorType errCode )
		{
			// Only a NoData failure removes the unlock code from the channel DB and republishes
			// the cache state. Other errors are just reported.
			if ( errCode == ChannelListRequestErrorType.NoData )
			{
				IChannelDB chanDB = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge;
				chanDB.RemoveUnlockCode( unlockCode );
				UpdateCurrentCacheState();
			}
			
			ARPCoherentControllerManager.SharedInstance.NotifyChannelListRequestFailure( errCode );
		}
		
		private void OnChannelDownloadStarted( IChannelCacheInfo channel )
		{
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadStarted( channel.ID );
			ARPCoherentControllerManager.SharedInstance.NotifyCanSkipChannelDownload( channel.ID,
				(ARPAppHelper.HasUnpackedChannel(channel.ID, true) ? 1 : 0) );
		}
		
		private void OnChannelDownloadProgress( IChannelCacheInfo channel, float progress )
		{
			// The third argument is always 0 here.
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadProgress( channel.ID, progress, 0 );
		}
		
		private void OnChannelDownloadComplete( IChannelCacheInfo channel )
		{
			// The cache state is pushed before the completion notice, and loading then starts at
			// once.
			UpdateCurrentCacheState();
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadCompleted( channel.ID );
			
			// begin loading the downloaded channel immediately
			AppSequenceMgr.LoadChannel(channel.ID);
		}
		
		private void OnChannelDownloadFailed( IChannelCacheInfo channel, string error )
		{
			UpdateCurrentCacheState();
			ARPCoherentControllerManager.SharedInstance.NotifyChannelDownloadFailure( channel.ID, error );
		}
		
		private void OnChannelDownloadCancelled( IChannelCacheInfo channel )
		{
			// A cancel still refreshes the cache state. If the channel is already unpacked, it is
			// loaded anyway.
			UpdateCurrentCacheState();
			
			// Allow cancel -> load for already complete downloads
			if(ARPAppHelper.HasUnpackedChannel(channel.ID, true))
			{
				AppSequenceMgr.LoadChannel(channel.ID);
			}
		}
		
		private void OnChannelLoadedEvent( ILoadedChannel loadedChannel )
		{
			// A null loaded channel or entry records a null ID.
			string s = ( loadedChannel == null || loadedChannel.ChannelEntry == null ) ? null : loadedChannel.ChannelEntry.ID;
			UpdateLastLoadedChannelID( s );
		}
		
		/// <summary>
		/// Pass refresh false to batch several updates before one RefreshSyncState call.
		/// </summary>
		private void UpdateLastLoadedChannelID( string id, bool refresh = true )
		{
			syncState.LastLoadedChannelID = id;
			if ( refresh )
			{
				RefreshSyncState();
			}
		}
		
		private void UpdateCurrentCacheState( bool refresh = true )
		{
			// The cache-status JSON is regenerated in full on each call rather than patched.
			syncState.CurrentCacheStateJSON = BelmevelResources.SharedInstance.SyncUtil.GenerateCurrentCacheStatusJSON( new string[0] );
			if ( refresh )
			{
				RefreshSyncState();
			}
		}
		
		private void RefreshSyncState()
		{
			// Sends the whole state object; the only callers are the update helpers and the
			// document-ready handler.
			ARPCoherentControllerManager.SharedInstance.WebBridge.NotifySyncState( syncState );
		}
	}
}
