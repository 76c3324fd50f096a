/*
 * Connects a channel sync manager to a channel content controller and exposes request methods for
 * channel lists, downloads, channel loads and unloads, and ARP scenes. The sync manager is built
 * on first access and gets two dependencies: a download manager that is found on this GameObject
 * or added to it, and a list bridge that must already be attached. When a channel list request
 * starts, a loaded channel is unloaded. When the request completes, the first returned channel is
 * recorded and its download starts. The ID of the last loaded channel is kept in PlayerPrefs so
 * that LoadLastLoadedChannel can load it again later.
 */
using UnityEngine;
using System;
using belmevel.Internal;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
	public class AppSequenceBehaviour : MonoBehaviour 
	{
		/// <summary>
		/// Must be assigned before this component is enabled, because OnEnable subscribes to its
		/// events without a null check.
		/// </summary>
		public ChannelSequenceBehaviour ContentController;
		
		//our reference implementation.
		private SyncManager cachedSyncManager = null;
		private IChannelDownloadManager cachedChannelDownloadMgr = null;
		private IChannelListBridge cachedChannelDownloadConfig = null;
	
		/// <summary>
		/// Filled only by OnChannelListRequestCompletedEvent, keyed by channel ID; lookups that
		/// miss pass null on to the sync manager.
		/// </summary>
		private Dictionary<string, IChannelCacheInfo> channelMap = new Dictionary<string, IChannelCacheInfo>();
		
		#region Properties...
		public IChannelSequenceStatus ChannelSequenceStatus //To monitor state of channel-loading / channel-unloading ops
		{
			get
			{
				return ContentController;				
			}
		}
		
		/// <summary>
		/// Reads ChannelSyncManager, so reading this status also creates the sync manager and
		/// resolves its dependencies.
		/// </summary>
		public ISyncManagerStatus ChannelSyncStatus
		{
			get
			{
				return this.ChannelSyncManager;
			}
		}
		
		public ISyncManager ChannelSyncManager
		{
			get
			{
				// Created once, on first access; the two dependency getters run here and may add a
				// component to the GameObject.
				if (this.cachedSyncManager == null)
				{
					this.cachedSyncManager = new SyncManager();
					this.cachedSyncManager.ChannelDownloadManager = this.ChannelDownloadMgr;
					this.cachedSyncManager.ChannelListBridge = this.ChannelDownloadConfig;
				}
				
				return this.cachedSyncManager;
			}
		}
		
		private IChannelDownloadManager ChannelDownloadMgr
		{
			get
			{
				if (this.cachedChannelDownloadMgr == null)
				{
					// Looking up by interface type matches any attached component that implements
					// it; if none is attached, a ChannelDownloadManager is added.
					this.cachedChannelDownloadMgr = this.GetComponent(typeof(IChannelDownloadManager)) as IChannelDownloadManager;	
					if (this.cachedChannelDownloadMgr == null)
					{
						this.cachedChannelDownloadMgr = this.gameObject.AddComponent<ChannelDownloadManager>();
					}
				}
				
				return this.cachedChannelDownloadMgr;
			}
		}
		
		private IChannelListBridge ChannelDownloadConfig
		{
			get
			{
				if (this.cachedChannelDownloadConfig == null)
				{
					this.cachedChannelDownloadConfig = this.GetComponent(typeof(IChannelListBridge)) as IChannelListBridge;			
					if (this.cachedChannelDownloadConfig == null)
					{
						// Logs the exception without throwing and returns null; the cache stays
						// null, so the next access repeats the lookup.
						Debug.LogException(new System.NullReferenceException("AppSequenceBehaviour.ChannelDownloadConfig could not be found."), this);
					}
					
				}
				
				return this.cachedChannelDownloadConfig;
			}
		}

		public static IChannelDBEntry LastLoadedChannel
		{
			get
			{
				string channelID = LastLoadedChannelID;
				
				if(!string.IsNullOrEmpty(channelID))
				{
					// Resolves the stored ID through the shared channel bridge; the result is null
					// when no ID is stored.
					return BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindEntry(channelID);
				}
				
				return null;
			}
		}
		
		public static string LastLoadedChannelID
		{
			get
			{
				return PlayerPrefs.GetString("AppSequenceBehaviour.LastLoadedID", string.Empty);	
			}
			private set
			{
				// Null or empty deletes the key instead of storing an empty value; Save then
				// writes the change to disk.
				if (!string.IsNullOrEmpty(value))
					PlayerPrefs.SetString("AppSequenceBehaviour.LastLoadedID", value);
				else
					PlayerPrefs.DeleteKey("AppSequenceBehaviour.LastLoadedID");
				
				PlayerPrefs.Save();
			}
		}
		#endregion
		
		void OnEnable()
		{
			// Reading this property creates the sync manager, so enabling the component is enough
			// to build the whole sync chain.
			if (this.ChannelSyncManager != null)
			{
				this.ChannelSyncManager.ChannelListRequestStartedEvent += this.OnChannelListRequestStartedEvent;
				this.ChannelSyncManager.ChannelListRequestCompletedEvent += this.OnChannelListRequestCompletedEvent;
			}
			
			this.ContentController.ChannelLoadedEvent += this.OnChannelLoadedEvent;
			this.ContentController.ChannelLoadFailedEvent += this.OnChannelLoadFailedEvent;
			this.ContentController.ChannelUnloadStartedEvent += this.OnChannelUnloadStartedEvent;
		}
		
		void OnDisable()
		{
			// Removes the same handlers added in OnEnable, so re-enabling the component does not
			// register them twice.
			if (this.ChannelSyncManager != null)
			{
				this.ChannelSyncManager.ChannelListRequestStartedEvent -= this.OnChannelListRequestStartedEvent;
				this.ChannelSyncManager.ChannelListRequestCompletedEvent -= this.OnChannelListRequestCompletedEvent;
			}
			
			this.ContentController.ChannelLoadedEvent -= this.OnChannelLoadedEvent;
			this.ContentController.ChannelLoadFailedEvent -= this.OnChannelLoadFailedEvent;
			this.ContentController.ChannelUnloadStartedEvent -= this.OnChannelUnloadStartedEvent;
		}
		
#region Coherent interface API	
		public void StartChannelListRequest()
		{
			this.ChannelSyncManager.StartChannelListRequest();
		}

		public void StartChannelDownload(string channelID)
		{
			IChannelCacheInfo channelToUse;
			// An ID missing from channelMap, for example before any list request has completed,
			// sends a null channel to StartDownloadingChannel.
			if (!this.channelMap.TryGetValue(channelID, out channelToUse))
				channelToUse = null;
				
			this.ChannelSyncManager.StartDownloadingChannel(channelToUse, BelmevelResources.SharedInstance.SyncUtil);
		}

		public void CancelCurrentChannelDownload(string channelID)
		{
			// A null or empty ID cancels every download; any other ID cancels only that channel's
			// download.
			if (string.IsNullOrEmpty(channelID))
			{
				this.ChannelSyncManager.CancelAllChannelDownloads();
			}
			else
			{
				this.ChannelSyncManager.CancelCurrentChannelDownload(channelID);

			}
		}

		public void LoadLastLoadedChannel()
		{
			IChannelDBEntry whichChannel = AppSequenceBehaviour.LastLoadedChannel;
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnLoadLastLoadedChannelRequest: "+(whichChannel == null? "<NULL>" : whichChannel.ID));			
			this.PerformLoadChannelRequest(whichChannel);
		}
		
		public void LoadChannel(string channelID)
		{
			IChannelDBEntry availableChannel = BelmevelResources.SharedInstance.SyncUtil.ChannelBridge.FindEntry(channelID);
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnLoadChannelRequest: "+channelID+" found channel: "+(!(availableChannel == null)));			
			this.PerformLoadChannelRequest(availableChannel);
		}
		
		public void UnloadChannel(string channelID)
		{
			IChannelCacheInfo availableChannel;
			// The lookup result is only written to the log; the call always unloads the current
			// channel, whatever ID is given.
			if (!this.channelMap.TryGetValue(channelID, out availableChannel))
				availableChannel = null;
			
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnUnloadChannelRequest: "+channelID+ " found channel: "+(!(availableChannel == null)));			
			this.UnloadCurrentChannel();
		}
		
		// Should be called before loading channel for arp
		public void LoadScene(string sceneID)
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnLoadSceneRequestEvent: '"+sceneID+"'");
			this.ContentController.StartLoadingARPContentsRequest(sceneID);
		}
		
		public void UnloadScene()
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey)+ ".OnUnloadSceneRequest");
			this.ContentController.StartUnloadingARPContentsRequest();
		}
		
		public void UnloadCurrentChannel()
		{
			Debug.Log("AppSequenceBehaviour".InRichColor(Color.grey) + ".OnClearCurrentChannelRequestEvent");
			this.ContentController.StartUnloadingChannelRequest();
		}
		
		private void PerformLoadChannelRequest(IChannelDBEntry toLoad)
		{
			// A null entry, meaning no stored ID or an ID the bridge does not know, results in no
			// request at all.
			if (toLoad != null)
			{
				this.ContentController.StartLoadingChannelRequest(toLoad);
			}
		}
#endregion
		
#region internal impl
		private void OnChannelListRequestStartedEvent(string unlockCode)
		{
			// The unlock code is not used; any channel that is not fully Unloaded is unloaded
			// before the new list arrives.
			if (this.ContentController.CurrentState != ChannelState.Unloaded)
			{
				this.ContentController.StartUnloadingChannelRequest();
			}
		}
		
		private void OnChannelListRequestCompletedEvent(string unlockCode, IChannelCacheInfo[] channels)
		{
			// Only the first channel is used: with three channels returned, only channels[0] is
			// mapped and downloaded.
			if (channels == null || channels.Length == 0) return;
			
			// Stored before the download starts because StartChannelDownload looks the channel up
			// in channelMap.
			this.channelMap[channels[0].ID] = channels[0];
			this.StartChannelDownload(channels[0].ID);
		}
		
		private void OnChannelLoadedEvent(ILoadedChannel loadedChannel)
		{
			// A null loaded channel clears the stored ID, just as a load failure does.
			AppSequenceBehaviour.LastLoadedChannelID = loadedChannel == null? null : loadedChannel.ChannelEntry.ID;
		}
		
		private void OnChannelLoadFailedEvent(IChannelDBEntry channel, string error)
		{
			AppSequenceBehaviour.LastLoadedChannelID = null;
		}
		
		private void OnChannelUnloadStartedEvent(IChannelDBEntry channel)
		{
			// Runs when any unload starts, including unloads triggered by a new channel list
			// request.
			ARPCoherentControllerManager.SharedInstance.RequestReturnToLandingPage();
		}

#endregion
	}
}
