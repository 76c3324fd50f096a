/*
 * Relays events from a channel-list bridge and a channel download manager to its own subscribers,
 * and passes start and cancel requests on to them. Setting either property moves its handlers from
 * the old object to the new one, so events follow whichever instance is current. Start methods
 * give false without calling anything when the matching collaborator or an argument is null;
 * otherwise their return comes from the collaborator, and outcomes arrive later through the
 * events. Channel-list responses are sorted into completed or failed, with an empty result counted
 * as a failure.
 */
using System;

using Zenvoro.Content.ARP;

using UnityEngine;

namespace belmevel.Internal {
	public class SyncManager : ISyncManagerStatus, ISyncManager {

		// ISyncManagerStatus Events

		public event SyncManagerChannelListRequestStartedDelegate ChannelListRequestStartedEvent;
		/// <summary>
		/// The channel-list events fire only while a bridge is assigned, each relayed from the
		/// bridge's matching event by a private handler below.
		/// </summary>
		public event SyncManagerChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
		public event SyncManagerChannelListRequestCompletedDelegate ChannelListRequestCompletedEvent;
		public event SyncManagerChannelListRequestFailedDelegate ChannelListRequestFailedEvent;

		/// <summary>
		/// The sync and download events fire only while a download manager is assigned, each
		/// relayed with its arguments unchanged.
		/// </summary>
		public event SyncManagerChannelSyncStartedDelegate ChannelSyncStartedEvent;
		public event SyncManagerChannelSyncProgressDelegate	ChannelSyncProgressEvent;
		public event SyncManagerChannelSyncCompletedDelegate ChannelSyncCompletedEvent;
		public event SyncManagerChannelSyncFailedDelegate ChannelSyncFailedEvent;
		public event SyncManagerChannelSyncCancelledDelegate ChannelSyncCancelledEvent;
		public event SyncManagerChannelObjectDownloadStartedDelegate ChannelObjectDownloadStartedEvent;
		public event SyncManagerChannelObjectDownloadCompletedDelegate ChannelObjectDownloadCompletedEvent;
		public event SyncManagerChannelObjectDownloadFailedDelegate ChannelObjectDownloadFailedEvent;
		public event SyncManagerChannelElementDownloadStartedDelegate ChannelElementDownloadStartedEvent;
		public event SyncManagerChannelElementDownloadCompletedDelegate ChannelElementDownloadCompletedEvent;
		public event SyncManagerChannelElementDownloadFailedDelegate ChannelElementDownloadFailedEvent;

		// Privates

		private Zenvoro.Content.ARP.IChannelListBridge				channelListBridge;
		/// <summary>
		/// Both fields are changed only through their properties, which keep event subscriptions
		/// matched to the current instance.
		/// </summary>
		private Zenvoro.Content.ARP.IChannelDownloadManager			channelDownloadManager;

		// Properties

		public Zenvoro.Content.ARP.IChannelListBridge ChannelListBridge {
			get {
				return channelListBridge;
			}
			set {
				// Reassigning the instance already held does nothing, so its subscriptions stay as
				// they are.
				if (channelListBridge != value) {
					if (channelListBridge != null) {
						// Detach from the outgoing bridge before replacing it, so a bridge that is
						// no longer held cannot keep raising this manager's events.
						channelListBridge.ChannelListRequestStartedEvent -= OnChannelListRequestStartedEvent;
						channelListBridge.ChannelListRequestProgressEvent -= OnChannelListRequestProgressEvent;
						channelListBridge.ChannelListResponseEvent -= OnChannelListResponseEvent;
					}
					channelListBridge = value;
					// Assigning null leaves no bridge subscribed, after which
					// StartChannelListRequest returns false.
					if (channelListBridge != null) {
						channelListBridge.ChannelListRequestStartedEvent += OnChannelListRequestStartedEvent;
						channelListBridge.ChannelListRequestProgressEvent += OnChannelListRequestProgressEvent;
						channelListBridge.ChannelListResponseEvent += OnChannelListResponseEvent;
					}
				}
			}
		}
		
		public Zenvoro.Content.ARP.IChannelDownloadManager ChannelDownloadManager {
			get {
				return channelDownloadManager;
			}
			set {
				if (channelDownloadManager != value) {
					// Same swap as ChannelListBridge: all eleven handlers are removed from the old
					// manager before the new one gets them, and the two lists must stay in step or
					// an old manager keeps relaying.
					if (channelDownloadManager != null) {
						channelDownloadManager.ChannelSyncStartedEvent -= OnChannelSyncStartedEvent;
						channelDownloadManager.ChannelSyncProgressEvent -= OnChannelSyncProgressEvent;
						channelDownloadManager.ChannelSyncCompletedEvent -= OnChannelSyncCompletedEvent;
						channelDownloadManager.ChannelSyncFailedEvent -= OnChannelSyncFailedEvent;
						channelDownloadManager.ChannelSyncCancelledEvent -= OnChannelSyncCancelledEvent;
						channelDownloadManager.ChannelObjectDownloadStartedEvent -= OnChannelObjectDownloadStartedEvent;
						channelDownloadManager.ChannelObjectDownloadCompletedEvent -= OnChannelObjectDownloadCompletedEvent;
						channelDownloadManager.ChannelObjectDownloadFailedEvent -= OnChannelObjectDownloadFailedEvent;
						channelDownloadManager.ChannelElementDownloadStartedEvent -= OnChannelElementDownloadStartedEvent;
						channelDownloadManager.ChannelElementDownloadCompletedEvent -= OnChannelElementDownloadCompletedEvent;
						channelDownloadManager.ChannelElementDownloadFailedEvent -= OnChannelElementDownloadFailedEvent;
					}
					channelDownloadManager = value;
					if (channelDownloadManager != null) {
						channelDownloadManager.ChannelSyncStartedEvent += OnChannelSyncStartedEvent;
						channelDownloadManager.ChannelSyncProgressEvent += OnChannelSyncProgressEvent;
						channelDownloadManager.ChannelSyncCompletedEvent += OnChannelSyncCompletedEvent;
						channelDownloadManager.ChannelSyncFailedEvent += OnChannelSyncFailedEvent;
						channelDownloadManager.ChannelSyncCancelledEvent += OnChannelSyncCancelledEvent;
						channelDownloadManager.ChannelObjectDownloadStartedEvent += OnChannelObjectDownloadStartedEvent;
						channelDownloadManager.ChannelObjectDownloadCompletedEvent += OnChannelObjectDownloadCompletedEvent;
						channelDownloadManager.ChannelObjectDownloadFailedEvent += OnChannelObjectDownloadFailedEvent;
						channelDownloadManager.ChannelElementDownloadStartedEvent += OnChannelElementDownloadStartedEvent;
						channelDownloadManager.ChannelElementDownloadCompletedEvent += OnChannelElementDownloadCompletedEvent;
						channelDownloadManager.ChannelElementDownloadFailedEvent += OnChannelElementDownloadFailedEvent;
					}
				}
			}
		}

		/// <summary>
		/// Returns the same download manager, typed as its status interface.
		/// </summary>
		public Zenvoro.Content.ARP.IChannelDownloadManagerStatus ChannelDownloader {
			get {
				return ChannelDownloadManager;
			}
		}

		/// <summary>
		/// Returns the same bridge, typed as its status interface.
		/// </summary>
		public Zenvoro.Content.ARP.IChannelListBridgeStatus ChannelListReceiver {
			get {
				return ChannelListBridge;
			}
		}

		/// <summary>
		/// Starts the channel list request.
		/// </summary>
		public bool StartChannelListRequest() {
			// Without a bridge nothing is requested and no event fires.
			if (ChannelListBridge == null) {
				return false;
			}
			return PerformStartChannelListQueryRequest();
		}

		/// <summary>
		/// Begins the channel download.
		/// </summary>
		public bool StartDownloadingChannel(IChannelCacheInfo channel, ISyncUtil syncUtil) {
			// Any null among manager, channel and sync utility returns false before the manager is
			// contacted.
			if (ChannelDownloadManager == null) {
				return false;
			}
			if (channel == null) {
				return false;
			}
			if (syncUtil == null) {
				return false;
			}
			return PerformStartChannelDownloadRequest(channel, syncUtil);
		}

		/// <summary>
		/// Cancels the channel download with the given identifier
		/// </summary>
		/// <param name="withID">channel identifier; null or empty cancels nothing</param>
		/// <returns>true if cancel was requested, false otherwise</returns>
		public bool CancelCurrentChannelDownload(string withID) {
			// Rejecting null and empty here matters because the shared cancel routine treats an
			// empty ID as cancel-all.
			if (String.IsNullOrEmpty(withID)) {
				return false;
			}
			return PerformCancelChannelDownload(withID);
		}

		public bool CancelAllChannelDownloads() {
			// Null routes into the cancel-all branch of PerformCancelChannelDownload.
			return PerformCancelChannelDownload(null);
		}

		/// <summary>
		/// Each handler below re-raises its source event under this class's matching event, and
		/// skips the call when no one has subscribed.
		/// </summary>
		private void OnChannelListRequestStartedEvent(string unlockCode) {
			if (ChannelListRequestStartedEvent != null) {
				ChannelListRequestStartedEvent(unlockCode);
			}
		}

		private void OnChannelListRequestProgressEvent(string unlockCode, float progress) {
			if (ChannelListRequestProgressEvent != null) {
				ChannelListRequestProgressEvent(unlockCode,progress);
			}
		}

		/// <summary>
		/// Decides between the failed and completed events: a non-empty error always means failure,
		/// and with no error a null or zero-length channel array is rewritten into a NoData
		/// failure.
		/// </summary>
		private void OnChannelListResponseEvent(string unlockCode, IChannelCacheInfo[] channels, string error, ChannelListRequestErrorType errCode) {

			// Example: error "" with channels of length 0 sets error to "No channels were found"
			// and errCode to NoData, so Failed fires instead of Completed; Completed therefore
			// only ever carries at least one channel.
			if (String.IsNullOrEmpty(error)) {
				if (channels == null || channels.Length == 0) {
					error = "No channels were found";
					errCode = ChannelListRequestErrorType.NoData;
				}
			}

			// A bridge-reported error is passed on with its own message and code.
			if (!String.IsNullOrEmpty(error)) {
				if (ChannelListRequestFailedEvent != null) {
					ChannelListRequestFailedEvent(unlockCode, error, errCode);
				}
			} else {
				if (ChannelListRequestCompletedEvent != null) {
					ChannelListRequestCompletedEvent(unlockCode,channels);
				}
			}
		}

		private void OnChannelSyncStartedEvent(IChannelCacheInfo channel) {
			if (ChannelSyncStartedEvent != null) {
				ChannelSyncStartedEvent(channel);
			}
		}

		private void OnChannelSyncProgressEvent(IChannelCacheInfo channel, float progress) {
			if (ChannelSyncProgressEvent != null) {
				ChannelSyncProgressEvent(channel,progress);
			}
		}

		private void OnChannelSyncCompletedEvent(IChannelCacheInfo channel) {
			if (ChannelSyncCompletedEvent != null) {
				ChannelSyncCompletedEvent(channel);
			}
		}

		private void OnChannelSyncFailedEvent(IChannelCacheInfo channel, string error) {
			if (ChannelSyncFailedEvent != null) {
				ChannelSyncFailedEvent(channel, error);
			}
		}

		private void OnChannelSyncCancelledEvent(IChannelCacheInfo channel) {
			if (ChannelSyncCancelledEvent != null) {
				ChannelSyncCancelledEvent(channel);
			}
		}

		private void OnChannelObjectDownloadStartedEvent(IChannelCacheInfo channel) {
			if (ChannelObjectDownloadStartedEvent != null) {
				ChannelObjectDownloadStartedEvent(channel);
			}
		}

		private void OnChannelObjectDownloadFailedEvent(IChannelCacheInfo channel, string error) {
			if (ChannelObjectDownloadFailedEvent != null) {
				ChannelObjectDownloadFailedEvent(channel, error);
			}
		}

		/// <summary>
		/// dlStatus is passed through exactly as the download manager supplied it.
		/// </summary>
		private void OnChannelObjectDownloadCompletedEvent(IChannelCacheInfo channel, int dlStatus) {
			if (ChannelObjectDownloadCompletedEvent != null) {
				ChannelObjectDownloadCompletedEvent(channel, dlStatus);
			}
		}

		private void OnChannelElementDownloadStartedEvent(IChannelCacheInfo channel, ISceneCacheInfo element) {
			if (ChannelElementDownloadStartedEvent != null) {
				ChannelElementDownloadStartedEvent(channel, element);
			}
		}

		private void OnChannelElementDownloadFailedEvent(IChannelCacheInfo channel, ISceneCacheInfo element, string error) {
			if (ChannelElementDownloadFailedEvent != null) {
				ChannelElementDownloadFailedEvent(channel, element, error);
			}
		}

		private void OnChannelElementDownloadCompletedEvent(IChannelCacheInfo channel, ISceneCacheInfo element, int dlStatus) {
			if (ChannelElementDownloadCompletedEvent != null) {
				ChannelElementDownloadCompletedEvent(channel, element, dlStatus);
			}
		}

		//  Request Actions
		
		private bool PerformStartChannelListQueryRequest() {
			// Returns true once the request is made; whether the list arrives is reported later
			// through the relayed events.
			ChannelListBridge.RequestChannelList();
			return true;
		}

		private bool PerformStartChannelDownloadRequest(IChannelCacheInfo channel,ISyncUtil syncUtil) {
			bool startRequested = false;
			if (channel != null) {
				// The result is the manager's own answer to whether the download was started.
				startRequested = ChannelDownloadManager.StartDownloadingChannelRequest(channel,syncUtil);
			}
			return startRequested;
		}

		private bool PerformCancelChannelDownload(string channelID) {

			// Every cancel request, single or all, is logged at error level with the channel ID,
			// which is blank for cancel-all.
			Debug.LogError("AppSequenceBehaviour".InRichColor(Color.grey)+".OnCancelChannelDownloadRequest: "+channelID);
			// Null or empty ID cancels every download; any other value targets that one channel.
			if (String.IsNullOrEmpty(channelID)) {
				// Cancel all downloads
				return ChannelDownloadManager.CancelAllChannelDownloads();
			}
			return ChannelDownloadManager.CancelChannelDownload(channelID);

		}	

	}

}
