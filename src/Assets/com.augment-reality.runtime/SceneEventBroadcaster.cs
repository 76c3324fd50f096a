/*
 * Relays callbacks from scene objects and shared services into one set of static C# events, so
 * listeners can subscribe without holding a reference to any source object. Awake keeps the first
 * instance in a static field and removes any later copy. RefreshListeners then finds the source
 * objects in the scene, and RegisterListeners attaches each private handler to them. Many handlers
 * pair a start callback with a finish or failure callback through IDTracker instances keyed by id.
 * This lets finish events report elapsed seconds, or -1 when no start was recorded. Every static
 * event is null-checked before it is raised, so a callback with no listeners does nothing.
 */
using System;
using UnityEngine;
using Zenvoro.AR;

namespace Zenvoro.Content.ARP
{

	/// <summary>
	/// Broadcasts channel, scene and app events from a scene
	/// to static listeners at runtime.
	/// </summary>
	public class SceneEventBroadcaster : MonoBehaviour
	{
		/// <summary>
		/// Holds the first instance to reach Awake; any instance that finds it already set removes
		/// itself before registering handlers.
		/// </summary>
		private static SceneEventBroadcaster cachedInstance;

		/// <summary>
		/// Source objects found by RefreshListeners; each refresh replaces them with the results of
		/// a fresh scene search.
		/// </summary>
		private AppSequenceBehaviour[] asbArr;
		private ChannelSequenceBehaviour[] csbArr;
		private ScreenShotBridge ssb;
		private AR.ARModuleManager arm;
		private SetupController sc;

		/// <summary>
		/// Keyed by unlock code rather than channel id, since list requests are reported per unlock
		/// code.
		/// </summary>
		private IDTracker channelListRequest = new IDTracker();
		private IDTracker syncingChannels = new IDTracker();
		private IDTracker dlingChannels = new IDTracker();
		private IDTracker dlingScenes = new IDTracker();
		private IDTracker loadingChannels = new IDTracker();
		private IDTracker unloadingChannels = new IDTracker();
		/// <summary>
		/// A channel id is started here when its load completes and stopped when its unload starts,
		/// so the span read at that point is the time the channel was active.
		/// </summary>
		private IDTracker activeChannels = new IDTracker();
		private IDTracker loadingScenes = new IDTracker();
		/// <summary>
		/// Works like activeChannels but for scene ids: started on ARP load, closed when ARP unload
		/// starts.
		/// </summary>
		private IDTracker activeScenes = new IDTracker();
		private IDTracker unloadingScenes = new IDTracker();
		/// <summary>
		/// Shared by video and pano content; keys are prefixed "video_" or "pano_" so a video and a
		/// pano with the same content name keep separate timings.
		/// </summary>
		private IDTracker contentEvents = new IDTracker();
		/// <summary>
		/// Uses only the fixed keys "loading" and "landing", so at most one download of each page
		/// kind is timed at once.
		/// </summary>
		private IDTracker syncingPages = new IDTracker();

		#region User Delegates

		/// <summary>
		/// Listener signatures put the id first; every float seconds argument is -1 when no
		/// matching start was tracked.
		/// </summary>
		public delegate void BasicIDDelegate(string id);
		public delegate void IDErrorDelegate(string id, string error);
		public delegate void IDMessageDelegate(string id, string message);
		public delegate void IDMessageTimedDelegate(string id, string message, float seconds);
		public delegate void IDProgressDelegate(string id, float progress);
		public delegate void IDTimedDelegate(string id, float seconds);

		public delegate void CustomAnalyticDelegate(string eventName, string message);

		#endregion

		#region User Events - Channels

		/// <summary>
		/// GroupStartedEvent is raised straight after GroupLoadedEvent, and GroupFinishedEvent is
		/// raised when unloading of a loaded channel begins.
		/// </summary>
		public static event BasicIDDelegate GroupStartedEvent;
		public static event IDTimedDelegate GroupFinishedEvent;
		public static event IDTimedDelegate GroupLoadedEvent;

		/// <summary>
		/// Progress values are forwarded exactly as the channel sequencer supplies them; they are
		/// not timed or stored.
		/// </summary>
		public static event BasicIDDelegate GroupLoadStartedEvent;
		public static event IDProgressDelegate GroupLoadProgressEvent;
		public static event IDErrorDelegate GroupLoadFailedEvent;

		public static event IDTimedDelegate GroupUnloadedEvent;
		public static event BasicIDDelegate GroupUnloadStartedEvent;
		public static event IDProgressDelegate GroupUnloadProgressEvent;
		public static event IDErrorDelegate GroupUnloadFailedEvent;

		#endregion

		#region User Events - Scenes

		/// <summary>
		/// Scene events mirror the group events but come from the ARP callbacks of each
		/// ChannelSequenceBehaviour.
		/// </summary>
		public static event BasicIDDelegate SceneStartedEvent;
		public static event IDTimedDelegate SceneFinishedEvent;
		public static event IDTimedDelegate SceneLoadedEvent;

		public static event BasicIDDelegate SceneLoadStartedEvent;
		public static event IDProgressDelegate SceneLoadProgressEvent;
		public static event IDErrorDelegate SceneLoadFailedEvent;

		public static event IDTimedDelegate SceneUnloadedEvent;
		public static event BasicIDDelegate SceneUnloadStartedEvent;
		public static event IDProgressDelegate SceneUnloadProgressEvent;
		public static event IDErrorDelegate SceneUnloadFailedEvent;

		#endregion

		#region User Events - Sync

		/// <summary>
		/// Sync sequence events time a whole channel sync, from its started callback to its
		/// completed callback.
		/// </summary>
		public static event BasicIDDelegate GroupSyncSequenceStartedEvent;
		public static event IDTimedDelegate GroupSyncSequenceFinishedEvent;
		public static event IDErrorDelegate GroupSyncSequenceFailedEvent;

		/// <summary>
		/// The finish message is "Updated" when the download status equals Available, and
		/// "NotUpdated" otherwise.
		/// </summary>
		public static event BasicIDDelegate GroupDownloadStartedEvent;
		public static event IDMessageTimedDelegate GroupDownloadFinishedEvent;
		public static event IDErrorDelegate GroupDownloadFailedEvent;

		public static event BasicIDDelegate SceneDownloadStartedEvent;
		public static event IDMessageTimedDelegate SceneDownloadFinishedEvent;
		public static event IDErrorDelegate SceneDownloadFailedEvent;

		public static event BasicIDDelegate GroupListRequestStartedEvent;
		public static event IDTimedDelegate GroupListRequestFinishedEvent;
		public static event IDErrorDelegate GroupListRequestFailedEvent;

		/// <summary>
		/// Loading page events come from the pre-landing page callbacks; for both page kinds the id
		/// argument is the cache info Version string.
		/// </summary>
		public static event BasicIDDelegate LoadingPageDownloadStartedEvent;
		public static event IDMessageTimedDelegate LoadingPageDownloadFinishedEvent;
		public static event IDErrorDelegate LoadingPageDownloadFailedEvent;
		public static event BasicIDDelegate LandingPageDownloadStartedEvent;
		public static event IDMessageTimedDelegate LandingPageDownloadFinishedEvent;
		public static event IDErrorDelegate LandingPageDownloadFailedEvent;

		#endregion

		#region User Events - Lifecycle

		/// <summary>
		/// Raised from Unity's OnApplicationPause with no arguments.
		/// </summary>
		public static event Action AppPausedEvent;
		public static event Action AppResumedEvent;

		#endregion

		#region User Events - Webcontent

		public static event Action<string> URLLaunchRequestedEvent;

		#endregion

		#region User Events - Contents

		/// <summary>
		/// Anim events pass the content name followed by the animation name taken from the
		/// interaction parameters.
		/// </summary>
		public static event IDMessageDelegate AnimStartedEvent;
		public static event IDMessageDelegate AnimFinishedEvent;
		public static event BasicIDDelegate VideoStartedEvent;
		public static event IDTimedDelegate VideoFinishedEvent;
		public static event BasicIDDelegate PanoShownEvent;
		public static event IDTimedDelegate PanoHiddenEvent;

		#endregion

		#region User Events - ScreenShot/Sharing

		/// <summary>
		/// PhotoSavedToGalleryEvent carries the gallery item ID; GalleryItemDeletedEvent carries
		/// the removed item id.
		/// </summary>
		public static event BasicIDDelegate PhotoSavedToGalleryEvent;
		public static event BasicIDDelegate GalleryItemDeletedEvent;
		public static event Action PhotoCapturedEvent;
		public static event Action PhotoSavedToCameraRollEvent;
		public static event Action SharePhotoRequestedEvent;
		public static event Action ShareMessageRequestedEvent;
		public static event Action<string> ShareURLRequestedEvent;

		#endregion

		#region User Events - ARM

		/// <summary>
		/// The argument is the target display name, falling back to the trackable name when that is
		/// empty.
		/// </summary>
		public static event BasicIDDelegate MarkerRecognisedEvent;

		#endregion

		#region User Events - Analytics

		/// <summary>
		/// Forwards analytics requests from ARPCoherentControllerManager with eventName and message
		/// unchanged.
		/// </summary>
		public static event CustomAnalyticDelegate CustomAnalyticEvent;

		#endregion

		/// <summary>
		/// Only the first instance registers listeners; without the guard a second instance would
		/// attach its own handlers and listeners would receive each event twice.
		/// </summary>
		void Awake()
		{
			if (cachedInstance != null)
			{
				// DestroyImmediate(this) removes only this component, not its GameObject, and the
				// return skips RefreshListeners for the duplicate.
				DestroyImmediate (this); return;
			}
			cachedInstance = this;

			RefreshListeners ();
		}

		/// <summary>
		/// Unity passes true when the app goes to the background and false when it returns, which
		/// selects the paused or resumed event.
		/// </summary>
		void OnApplicationPause(bool pauseStatus)
		{
			if (pauseStatus)
			{
				if(AppPausedEvent != null)
				{
					AppPausedEvent();
				}
			}
			else
			{
				if (AppResumedEvent != null)
				{
					AppResumedEvent();
				}
			}
		}

		/// <summary>
		/// Public so callers can rerun the scene search after new sequencers or bridges appear.
		/// FindObjectsOfType and FindObjectOfType return only active loaded objects, so sources
		/// that are disabled at call time are not hooked.
		/// </summary>
		public void RefreshListeners()
		{
			asbArr = FindObjectsOfType<AppSequenceBehaviour> ();
			csbArr = FindObjectsOfType<ChannelSequenceBehaviour> ();
			ssb = FindObjectOfType<ScreenShotBridge> ();
			arm = FindObjectOfType<AR.ARModuleManager> ();
			sc = FindObjectOfType<SetupController> ();

			RegisterListeners ();
		}

		/// <summary>
		/// Every subscription is preceded by removing the same handler, so calling this again
		/// through RefreshListeners leaves one subscription per source instead of doubling each
		/// raised event. Removing a handler that was never added does nothing.
		/// </summary>
		private void RegisterListeners()
		{
			if (asbArr != null) 
			{
				for (int i = 0; i < asbArr.Length; i++) 
				{
					AppSequenceBehaviour asb = asbArr [i];
					if (asb == null) { continue; }

					// Sync and download callbacks come from the ChannelSyncStatus of each
					// AppSequenceBehaviour; entries with a null status are skipped.
					belmevel.Internal.ISyncManagerStatus syncMgrStatus = asb.ChannelSyncStatus;
					if (syncMgrStatus != null) 
					{
						syncMgrStatus.ChannelSyncStartedEvent -= On_ChannelSyncStartedEvent;
						syncMgrStatus.ChannelSyncFailedEvent -= On_ChannelSyncFailedEvent;
						syncMgrStatus.ChannelSyncCompletedEvent -= On_ChannelSyncCompletedEvent;

						syncMgrStatus.ChannelElementDownloadStartedEvent -= On_ChannelElementDownloadStartedEvent;
						syncMgrStatus.ChannelElementDownloadFailedEvent -= On_ChannelElementDownloadFailedEvent;
						syncMgrStatus.ChannelElementDownloadCompletedEvent -= On_ChannelElementDownloadCompletedEvent;

						syncMgrStatus.ChannelObjectDownloadStartedEvent -= On_ChannelObjectDownloadStartedEvent;
						syncMgrStatus.ChannelObjectDownloadFailedEvent -= On_ChannelObjectDownloadFailedEvent;
						syncMgrStatus.ChannelObjectDownloadCompletedEvent -= On_ChannelObjectDownloadCompletedEvent;

						syncMgrStatus.ChannelSyncStartedEvent += On_ChannelSyncStartedEvent;
						syncMgrStatus.ChannelSyncFailedEvent += On_ChannelSyncFailedEvent;
						syncMgrStatus.ChannelSyncCompletedEvent += On_ChannelSyncCompletedEvent;

						syncMgrStatus.ChannelElementDownloadStartedEvent += On_ChannelElementDownloadStartedEvent;
						syncMgrStatus.ChannelElementDownloadFailedEvent += On_ChannelElementDownloadFailedEvent;
						syncMgrStatus.ChannelElementDownloadCompletedEvent += On_ChannelElementDownloadCompletedEvent;

						syncMgrStatus.ChannelObjectDownloadStartedEvent += On_ChannelObjectDownloadStartedEvent;
						syncMgrStatus.ChannelObjectDownloadFailedEvent += On_ChannelObjectDownloadFailedEvent;
						syncMgrStatus.ChannelObjectDownloadCompletedEvent += On_ChannelObjectDownloadCompletedEvent;

						// List request callbacks come from the same status object and use the same
						// remove-then-add pattern.
						syncMgrStatus.ChannelListRequestStartedEvent -= On_ChannelListRequestStartedEvent;
						syncMgrStatus.ChannelListRequestCompletedEvent -= On_ChannelListRequestCompletedEvent;
						syncMgrStatus.ChannelListRequestFailedEvent -= On_ChannelListRequestFailedEvent;

						syncMgrStatus.ChannelListRequestStartedEvent += On_ChannelListRequestStartedEvent;
						syncMgrStatus.ChannelListRequestCompletedEvent += On_ChannelListRequestCompletedEvent;
						syncMgrStatus.ChannelListRequestFailedEvent += On_ChannelListRequestFailedEvent;
					}
				}
			}

			if (csbArr != null) 
			{
				for (int i = 0; i < csbArr.Length; i++) 
				{
					ChannelSequenceBehaviour csb = csbArr [i];
					if (csb == null) { continue; }

					// Each ChannelSequenceBehaviour supplies both channel and ARP scene callbacks;
					// the sixteen handlers are detached first, then reattached.
					csb.ChannelLoadedEvent -= On_ChannelLoadedEvent;
					csb.ChannelLoadStartedEvent -= On_ChannelLoadStartedEvent;
					csb.ChannelLoadProgressEvent -= On_ChannelLoadProgressEvent;
					csb.ChannelLoadFailedEvent -= On_ChannelLoadFailedEvent;
					csb.ChannelUnloadedEvent -= On_ChannelUnloadedEvent;
					csb.ChannelUnloadStartedEvent -= On_ChannelUnloadStartedEvent;
					csb.ChannelUnloadProgressEvent -= On_ChannelUnloadProgressEvent;
					csb.ChannelUnloadFailedEvent -= On_ChannelUnloadFailedEvent;
					csb.ARPLoadStartedEvent -= On_ARPLoadStartedEvent;
					csb.ARPLoadedEvent -= On_ARPLoadedEvent;
					csb.ARPLoadProgressEvent -= On_ARPLoadProgressEvent;
					csb.ARPLoadFailedEvent -= On_ARPLoadFailedEvent;
					csb.ARPUnloadStartedEvent -= On_ARPUnloadStartedEvent;
					csb.ARPUnloadProgressEvent -= On_ARPUnloadProgressEvent;
					csb.ARPUnloadedEvent -= On_ARPUnloadedEvent;
					csb.ARPUnloadFailedEvent -= On_ARPUnloadFailedEvent;

					csb.ChannelLoadedEvent += On_ChannelLoadedEvent;
					csb.ChannelLoadStartedEvent += On_ChannelLoadStartedEvent;
					csb.ChannelLoadProgressEvent += On_ChannelLoadProgressEvent;
					csb.ChannelLoadFailedEvent += On_ChannelLoadFailedEvent;
					csb.ChannelUnloadedEvent += On_ChannelUnloadedEvent;
					csb.ChannelUnloadStartedEvent += On_ChannelUnloadStartedEvent;
					csb.ChannelUnloadProgressEvent += On_ChannelUnloadProgressEvent;
					csb.ChannelUnloadFailedEvent += On_ChannelUnloadFailedEvent;
					csb.ARPLoadStartedEvent += On_ARPLoadStartedEvent;
					csb.ARPLoadProgressEvent += On_ARPLoadProgressEvent;
					csb.ARPLoadedEvent += On_ARPLoadedEvent;
					csb.ARPLoadFailedEvent += On_ARPLoadFailedEvent;
					csb.ARPUnloadStartedEvent += On_ARPUnloadStartedEvent;
					csb.ARPUnloadProgressEvent += On_ARPUnloadProgressEvent;
					csb.ARPUnloadedEvent += On_ARPUnloadedEvent;
					csb.ARPUnloadFailedEvent += On_ARPUnloadFailedEvent;
				}
			}

			// ScreenShot & Share

			if (ssb != null) 
			{
				ssb.PhotoSavedToCameraRollEvent -= On_PhotoSavedToCameraRollEvent;
				ssb.ShareContentRequestedEvent -= this.On_ShareContentRequestedEvent;

				ssb.PhotoSavedToCameraRollEvent += On_PhotoSavedToCameraRollEvent;
				ssb.ShareContentRequestedEvent += this.On_ShareContentRequestedEvent;

				// The screenshot behaviour is reached through the bridge, so it is hooked only
				// when both the bridge and its capture behaviour are present.
				ScreenShotBehaviour ssBhvr = ssb.ScreenShotCaptureBhvr;
				if (ssBhvr != null) 
				{
					ssBhvr.OnDidSaveScreenShotEvent -=  this.On_OnDidSaveScreenShotEvent;
					ssBhvr.OnDidSaveScreenShotEvent +=  this.On_OnDidSaveScreenShotEvent;
				}
			}

			// SetupController reports each page download operation as it starts; the handler then
			// attaches to that operation's own events.
			if (sc != null) 
			{
				sc.PageDownloadOpStartedEvent -= On_PageDownloadOpStartedEvent;
				sc.PageDownloadOpStartedEvent += On_PageDownloadOpStartedEvent;
			}

			// The browser and gallery hooks are made on every call with no null checks, so
			// BelmevelResources.SharedInstance and its Browser and GalleryBridge must exist when
			// this runs.
			belmevel.Internal.BelmevelResources.SharedInstance.Browser.BrowserWillLaunchUrlExternallyEvent -= On_BrowserWillLaunchUrlExternallyEvent;
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.ItemSavedEvent -= On_GalleryItemSavedEvent;
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.ItemRemovedEvent -= On_GalleryItemRemovedEvent;


			belmevel.Internal.BelmevelResources.SharedInstance.Browser.BrowserWillLaunchUrlExternallyEvent += On_BrowserWillLaunchUrlExternallyEvent;
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.ItemSavedEvent += On_GalleryItemSavedEvent;
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.ItemRemovedEvent += On_GalleryItemRemovedEvent;

			if (arm != null) 
			{
				arm.TrackableFoundEvent -= On_TrackableFoundEvent;
				arm.TrackableFoundEvent += On_TrackableFoundEvent;
			}

			// Like the shared-resource hooks, this assumes
			// ARPCoherentControllerManager.SharedInstance is available.
			ARPCoherentControllerManager.SharedInstance.AnalyticsLogRequestEvent -= On_JSAnalyticsLogRequestEvent;
			ARPCoherentControllerManager.SharedInstance.AnalyticsLogRequestEvent += On_JSAnalyticsLogRequestEvent;

		}

		#region Page Download Callbacks

		/// <summary>
		/// Each started operation gets the six page handlers attached directly with +=, so their
		/// callbacks flow into the tracking methods below.
		/// </summary>
		private void On_PageDownloadOpStartedEvent(belmevel.Internal.ILandingPageDLOp op)
		{
			Debug.LogError ("On_PageDownloadOpStartedEvent");
			op.PreLandingPageDownloadStartedEvent += On_PreLandingPageDownloadStartedEvent;
			op.PreLandingPageDownloadFailedEvent += On_PreLandingPageDownloadFailedEvent;
			op.PreLandingPageDownloadCompletedEvent += On_PreLandingPageDownloadCompletedEvent;

			op.LandingPageDownloadStartedEvent += On_LandingPageDownloadStartedEvent;
			op.LandingPageDownloadFailedEvent += On_LandingPageDownloadFailedEvent;
			op.LandingPageDownloadCompletedEvent += On_LandingPageDownloadCompletedEvent;
		}

		/// <summary>
		/// Detaches the same six handlers from an operation, reversing
		/// On_PageDownloadOpStartedEvent.
		/// </summary>
		private void On_PageDownloadOpFinishedEvent(belmevel.Internal.ILandingPageDLOp op)
		{
			op.PreLandingPageDownloadStartedEvent -= On_PreLandingPageDownloadStartedEvent;
			op.PreLandingPageDownloadFailedEvent -= On_PreLandingPageDownloadFailedEvent;
			op.PreLandingPageDownloadCompletedEvent -= On_PreLandingPageDownloadCompletedEvent;

			op.LandingPageDownloadStartedEvent -= On_LandingPageDownloadStartedEvent;
			op.LandingPageDownloadFailedEvent -= On_LandingPageDownloadFailedEvent;
			op.LandingPageDownloadCompletedEvent -= On_LandingPageDownloadCompletedEvent;
		}

		/// <summary>
		/// Pre-landing page downloads are timed under the key "loading" and reported through the
		/// LoadingPage events.
		/// </summary>
		private void On_PreLandingPageDownloadStartedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo)
		{
			string trackerID = "loading";

			this.syncingPages.StartTracking(trackerID);

			if (LoadingPageDownloadStartedEvent != null) 
			{
				LoadingPageDownloadStartedEvent(cacheInfo.Version);
			}
		}

		/// <summary>
		/// A failure stops the timer without reporting its span, so the failure event carries no
		/// seconds.
		/// </summary>
		private void On_PreLandingPageDownloadFailedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo, string error)
		{
			string trackerID = "loading";

			this.syncingPages.StopTracking(trackerID);

			if (LoadingPageDownloadFailedEvent != null)
			{
				LoadingPageDownloadFailedEvent(cacheInfo.Version, error);
			}
		}

		/// <summary>
		/// The out TimeSpan from StopTracking is null when no start was tracked, which becomes -1.
		/// For example, a download started 1.75 s earlier and not skipped raises (Version,
		/// "Updated", 1.75).
		/// </summary>
		private void On_PreLandingPageDownloadCompletedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo, bool skipped)
		{
			string trackerID = "loading";

			TimeSpan? ts;
			this.syncingPages.StopTracking(trackerID, out ts);

			string message = skipped ? "NotUpdated" : "Updated";

			if (LoadingPageDownloadFinishedEvent != null)
			{
				LoadingPageDownloadFinishedEvent(cacheInfo.Version, message, ts == null ? -1 : (float)ts.Value.TotalSeconds);
			}
		}

		/// <summary>
		/// Landing page downloads are timed under the key "landing", kept apart from the
		/// pre-landing "loading" key.
		/// </summary>
		private void On_LandingPageDownloadStartedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo)
		{
			string trackerID = "landing";

			this.syncingPages.StartTracking(trackerID);

			if (LandingPageDownloadStartedEvent != null) 
			{
				LandingPageDownloadStartedEvent(cacheInfo.Version);
			}
		}

		private void On_LandingPageDownloadFailedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo, string error)
		{
			string trackerID = "landing";

			this.syncingPages.StopTracking(trackerID);

			if (LandingPageDownloadFailedEvent != null)
			{
				LandingPageDownloadFailedEvent (cacheInfo.Version, error);
			}
		}

		/// <summary>
		/// Same as the pre-landing completion: a skipped download reports "NotUpdated", and the
		/// time is -1 if the timer was never started.
		/// </summary>
		private void On_LandingPageDownloadCompletedEvent(belmevel.Internal.IBelmevelPageCacheInfo cacheInfo, bool skipped)
		{
			string trackerID = "landing";

			TimeSpan? ts;
			this.syncingPages.StopTracking(trackerID, out ts);

			string message = skipped ? "NotUpdated" : "Updated";

			if (LandingPageDownloadFinishedEvent != null)
			{
				LandingPageDownloadFinishedEvent (cacheInfo.Version, message, ts == null ? -1 : (float)ts.Value.TotalSeconds);
			}
		}

		#endregion

		#region ChannelListRequest Callbacks

		/// <summary>
		/// Timing is keyed by unlock code so the completion callback can find it later.
		/// </summary>
		private void On_ChannelListRequestStartedEvent(string unlockCode)
		{
			this.channelListRequest.StartTracking(unlockCode);

			if (GroupListRequestStartedEvent != null) 
			{
				GroupListRequestStartedEvent(unlockCode);
			}
		}

		/// <summary>
		/// Failure and completion both go through On_ChannelListResponseEvent; failure passes null
		/// channels, and the error code is not forwarded to listeners.
		/// </summary>
		private void On_ChannelListRequestFailedEvent(string unlockCode, string error, belmevel.Internal.ChannelListRequestErrorType errCode)
		{
			On_ChannelListResponseEvent(unlockCode, null, error, errCode);
		}

		/// <summary>
		/// Completion passes a null error, which sends On_ChannelListResponseEvent down its
		/// finished path.
		/// </summary>
		private void On_ChannelListRequestCompletedEvent(string unlockCode, belmevel.Internal.IChannelCacheInfo[] channels)
		{
			On_ChannelListResponseEvent(unlockCode, channels, null, belmevel.Internal.ChannelListRequestErrorType.None);
		}

		/// <summary>
		/// The outcome is chosen by whether error is null or empty, not by errCode. The channels
		/// array is not passed on to listeners.
		/// </summary>
		private void On_ChannelListResponseEvent(string unlockCode, belmevel.Internal.IChannelCacheInfo[] channels, string error, belmevel.Internal.ChannelListRequestErrorType errCode)
		{
			if (!String.IsNullOrEmpty (error)) 
			{
				if (GroupListRequestFailedEvent != null) 
				{
					GroupListRequestFailedEvent (unlockCode, error);
				}
			} 
			else 
			{
				string id = unlockCode;

				float secs = -1.0f;

				// The span is read only for a tracked code; otherwise secs stays -1. For example,
				// a request started 0.4 s earlier raises (unlockCode, 0.4).
				if (this.channelListRequest.IsTracking(id))
				{
					secs = (float)this.channelListRequest.GetTimeSpan(id).TotalSeconds;
					this.channelListRequest.StopTracking(id);
				}

				if (GroupListRequestFinishedEvent != null) 
				{
					GroupListRequestFinishedEvent (id, secs);
				} 
			}
		}

		#endregion

		#region ChannelSync Callbacks

		/// <summary>
		/// Channel sync is timed per channel ID from this start callback.
		/// </summary>
		private void On_ChannelSyncStartedEvent(belmevel.Internal.IChannelCacheInfo channel)
		{
			string id = channel.ID;

			this.syncingChannels.StartTracking(id);

			// Raise event
			if (GroupSyncSequenceStartedEvent != null) 
			{
				GroupSyncSequenceStartedEvent(id);
			}
		}

		/// <summary>
		/// Failure stops the sync timer and reports only the error, with no elapsed time.
		/// </summary>
		private void On_ChannelSyncFailedEvent(belmevel.Internal.IChannelCacheInfo channel, string error)
		{
			string id = channel.ID;

			this.syncingChannels.StopTracking(id);

			// Raise event
			if (GroupSyncSequenceFailedEvent != null) 
			{
				GroupSyncSequenceFailedEvent(id, error);
			}
		}

		/// <summary>
		/// If the sync started 12 s earlier, listeners get (id, 12); a completion with no tracked
		/// start gives -1.
		/// </summary>
		private void On_ChannelSyncCompletedEvent(belmevel.Internal.IChannelCacheInfo channel)
		{
				string id = channel.ID;

				float secs = -1.0f;

				if (this.syncingChannels.IsTracking(id) == true)
				{
					secs = (float)this.syncingChannels.GetTimeSpan(id).TotalSeconds;
					this.syncingChannels.StopTracking(id);
				}
				
				// Raise event
				if (GroupSyncSequenceFinishedEvent != null) 
				{
					GroupSyncSequenceFinishedEvent(id, secs);
				}
		}

		#endregion

		#region ChannelObjectDownload Callbacks

		/// <summary>
		/// Channel object download timing is kept separate from the sync timing, so both spans can
		/// run for the same channel id.
		/// </summary>
		private void On_ChannelObjectDownloadStartedEvent(belmevel.Internal.IChannelCacheInfo channel)
		{
				string id = channel.ID;

				this.dlingChannels.StartTracking(id);

				// Raise event
				if (GroupDownloadStartedEvent != null) 
				{
					GroupDownloadStartedEvent(id);
				}
		}

		private void On_ChannelObjectDownloadFailedEvent(belmevel.Internal.IChannelCacheInfo channel, string error)
		{
				string id = channel.ID;

				this.dlingChannels.StopTracking(id);

				// Raise event
				if (GroupDownloadFailedEvent != null) 
				{
					GroupDownloadFailedEvent(id, error);
				}
		}

		/// <summary>
		/// Uses the out overload of StopTracking, so one call both ends the timer and returns its
		/// span, or null when none was running.
		/// </summary>
		private void On_ChannelObjectDownloadCompletedEvent(belmevel.Internal.IChannelCacheInfo channel, int dlStatus)
		{
				string id = channel.ID;

				TimeSpan? ts;
				this.dlingChannels.StopTracking(id, out ts);
				
				string msg = dlStatus == (int)belmevel.Internal.BelmevelDownloadStatus.Available ? "Updated" : "NotUpdated";
				
				// Raise event
				if (GroupDownloadFinishedEvent != null) 
				{
					GroupDownloadFinishedEvent(id, msg, ts == null ? -1 : (float)ts.Value.TotalSeconds);
				}
		}

		#endregion

		#region ChannelElementDownload Callbacks

		/// <summary>
		/// Scene downloads are keyed by the element ID; the channel argument is not used.
		/// </summary>
		private void On_ChannelElementDownloadStartedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element)
		{
					string id = element.ID;
					this.dlingScenes.StartTracking(id);

					// Raise event
					if (SceneDownloadStartedEvent != null) 
					{
						SceneDownloadStartedEvent(id);
					}
		}

		private void On_ChannelElementDownloadFailedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, string error)
		{
			string id = element.ID;

			this.dlingScenes.StopTracking(id);

			// Raise event
			if (SceneDownloadFailedEvent != null) 
			{
				SceneDownloadFailedEvent(id, error);
			}
		}

		/// <summary>
		/// Status Available maps to "Updated", and any other status maps to "NotUpdated", matching
		/// the channel object download mapping.
		/// </summary>
		private void On_ChannelElementDownloadCompletedEvent(belmevel.Internal.IChannelCacheInfo channel, belmevel.Internal.ISceneCacheInfo element, int dlStatus)
		{
					string id = element.ID;

					TimeSpan? ts;
					this.dlingScenes.StopTracking(id, out ts);

					string msg = dlStatus == (int)belmevel.Internal.BelmevelDownloadStatus.Available ? "Updated" : "NotUpdated";

					// Raise event
					if (SceneDownloadFinishedEvent != null) 
					{
						SceneDownloadFinishedEvent(id, msg, ts == null ? -1 : (float)ts.Value.TotalSeconds);
					}
		}

		#endregion

		#region Channel

		/// <summary>
		/// Starts the load timer that On_ChannelLoadedEvent reads to compute load seconds.
		/// </summary>
		private void On_ChannelLoadStartedEvent(belmevel.Internal.IChannelDBEntry channel)
		{
			string id = channel.ID;

			this.loadingChannels.StartTracking(id);

			// Raise event
			if (GroupLoadStartedEvent != null) 
			{
				GroupLoadStartedEvent(id);
			}
		}

		private void On_ChannelLoadProgressEvent(belmevel.Internal.IChannelDBEntry channel, float progress)
		{
			// Raise event
			if (GroupLoadProgressEvent != null) 
			{
				GroupLoadProgressEvent(channel.ID, progress);
			}
		}

		/// <summary>
		/// A failed load stops its timer without reporting a span.
		/// </summary>
		private void On_ChannelLoadFailedEvent(belmevel.Internal.IChannelDBEntry channel, string error)
		{
			this.loadingChannels.StopTracking(channel.ID);

			// Raise event
			if (GroupLoadFailedEvent != null) 
			{
				GroupLoadFailedEvent(channel.ID, error);
			}
		}

		/// <summary>
		/// The id comes from the loaded channel's entry. The active timer starts before the load
		/// span is read, and GroupLoadedEvent is raised before GroupStartedEvent. For example, a
		/// load started 3 s earlier raises (id, 3), then (id).
		/// </summary>
		private void On_ChannelLoadedEvent(ILoadedChannel loadedChannel)
		{
				string id = loadedChannel.ChannelEntry.ID;

				this.activeChannels.StartTracking(id);
			
				float secs = -1.0f;

				if (this.loadingChannels.IsTracking(id) == true)
				{
					secs = (float)this.loadingChannels.GetTimeSpan(id).TotalSeconds;
					this.loadingChannels.StopTracking(id);
				}

				if (GroupLoadedEvent != null) 
				{
					GroupLoadedEvent(id, secs);
				}

				// Raise event
				if (GroupStartedEvent != null) 
				{
					GroupStartedEvent(id);
				}
		}

		/// <summary>
		/// GroupFinishedEvent is raised only if the channel was active. For example, a channel
		/// active for 30 s reports (id, 30) just before GroupUnloadStartedEvent. The unload timer
		/// then starts.
		/// </summary>
		private void On_ChannelUnloadStartedEvent(belmevel.Internal.IChannelDBEntry channel)
		{
				string id = channel.ID;

				// Mark group as inactive. May have been unloaded before Finished Event.
				float secsToFinish = -1.0f;

				if (this.activeChannels.IsTracking(id))
				{
					secsToFinish = (float)this.activeChannels.GetTimeSpan(id).TotalSeconds;
					this.activeChannels.StopTracking(id);

					if (GroupFinishedEvent != null)
					{
						GroupFinishedEvent(id, secsToFinish);
					}
				}

				this.unloadingChannels.StartTracking(id);

				// Raise event
				if (GroupUnloadStartedEvent != null) 
				{
					GroupUnloadStartedEvent(id);
				}
		}

		private void On_ChannelUnloadProgressEvent(belmevel.Internal.IChannelDBEntry channel, float progress)
		{
			// Raise event
			if (GroupUnloadProgressEvent != null) 
			{
				GroupUnloadProgressEvent(channel.ID, progress);
			}
		}

		/// <summary>
		/// Stops the unload timer; the GroupFinishedEvent already raised when unloading started is
		/// not undone.
		/// </summary>
		private void On_ChannelUnloadFailedEvent(belmevel.Internal.IChannelDBEntry channel, string error)
		{
			// stop tracking
			this.unloadingChannels.StopTracking(channel.ID);

			// Raise event
			if (GroupUnloadFailedEvent != null) 
			{
				GroupUnloadFailedEvent(channel.ID, error);
			}
		}

		/// <summary>
		/// Reports unload duration from the timer started in On_ChannelUnloadStartedEvent, or -1 if
		/// it was not running.
		/// </summary>
		private void On_ChannelUnloadedEvent(belmevel.Internal.IChannelDBEntry channel)
		{
				float secs = -1.0f;

				string id = channel.ID;

				if (this.unloadingChannels.IsTracking(id))
				{
					secs = (float)this.unloadingChannels.GetTimeSpan(id).TotalSeconds;
					this.unloadingChannels.StopTracking(id);
				}

				// Raise event
				if (GroupUnloadedEvent != null) 
				{
					GroupUnloadedEvent(id, secs);
				}
		}

		#endregion

		#region ARP Loading

		/// <summary>
		/// ARP callbacks are the scene counterparts of the channel callbacks, keyed by the string
		/// id supplied.
		/// </summary>
		private void On_ARPLoadStartedEvent(string id)
		{
			this.loadingScenes.StartTracking(id);

			// Raise event
			if (SceneLoadStartedEvent != null) 
			{
				SceneLoadStartedEvent(id);
			}
		}

		private void On_ARPLoadProgressEvent(string id, float progress)
		{
			// Raise event
			if (SceneLoadProgressEvent != null) 
			{
				SceneLoadProgressEvent(id, progress);
			}
		}

		/// <summary>
		/// Subscribes to the loaded controller's player interaction events so content events can be
		/// relayed; loadedController and its Player must be non-null. Timing then follows the
		/// channel pattern: the active timer starts, the load span is read, and SceneLoadedEvent is
		/// raised before SceneStartedEvent.
		/// </summary>
		private void On_ARPLoadedEvent(string id, IARPSceneController loadedController)
		{
				loadedController.Player.SceneContentInteractionEvent += this.On_SceneContentInteractionEvent;

				this.activeScenes.StartTracking(id);
			
				float secs = -1.0f;

				if (this.loadingScenes.IsTracking(id))
				{
					secs = (float)this.loadingScenes.GetTimeSpan(id).TotalSeconds;
					this.loadingScenes.StopTracking(id);
				}
				
				if (SceneLoadedEvent != null) 
				{
					SceneLoadedEvent(id, secs);
				}

				// Raise user event
				if (SceneStartedEvent != null) 
				{
					SceneStartedEvent(id);
				}
		}

		/// <summary>
		/// The load timer is always stopped, but a cancelled load raises no failure event.
		/// </summary>
		private void On_ARPLoadFailedEvent(string id, bool cancelled, string error)
		{
			this.loadingScenes.StopTracking(id);

			// Raise user event
			if (cancelled == false) 
			{
				if (SceneLoadFailedEvent != null) 
				{
					SceneLoadFailedEvent(id, error);
				}
			}
		}

		/// <summary>
		/// Like the channel unload start: if the scene was active, its active span is reported
		/// through SceneFinishedEvent before the unload timer starts.
		/// </summary>
		private void On_ARPUnloadStartedEvent(string id)
		{
				float secs = -1.0f;

				if (this.activeScenes.IsTracking(id))
				{
					secs = (float)this.activeScenes.GetTimeSpan(id).TotalSeconds;
					this.activeScenes.StopTracking(id);

					if (SceneFinishedEvent != null)
					{
						SceneFinishedEvent(id, secs);
					}
				}
				
				this.unloadingScenes.StartTracking(id);
				
				// Raise event
				if (SceneUnloadStartedEvent != null) 
				{
					SceneUnloadStartedEvent(id);
				}
		}

		private void On_ARPUnloadProgressEvent(string id, float progress)
		{
			// Raise event
			if (SceneUnloadProgressEvent != null) 
			{
				SceneUnloadProgressEvent(id, progress);
			}
		}

		/// <summary>
		/// Reads the unload span only when it was tracked, so an unload with no recorded start
		/// reports -1.
		/// </summary>
		private void On_ARPUnloadedEvent(string id)
		{
				float secs = -1.0f;

				if (this.unloadingScenes.IsTracking(id))
				{
					secs = (float)this.unloadingScenes.GetTimeSpan(id).TotalSeconds;
					this.unloadingScenes.StopTracking(id);
				}

				// Raise event
				if (SceneUnloadedEvent != null) 
				{
					SceneUnloadedEvent(id, secs);
				}
		}

		private void On_ARPUnloadFailedEvent(string id, string error)
		{
			this.unloadingScenes.StopTracking(id);

			// Raise event
			if (SceneUnloadFailedEvent != null) 
			{
				SceneUnloadFailedEvent(id, error);
			}
		}

		#endregion

		#region Scene Content

		/// <summary>
		/// Dispatches by category and event name. Any category other than "Anim", "Video" or
		/// "Pano", or any event name not listed for that category, is ignored.
		/// </summary>
		private void On_SceneContentInteractionEvent(ISceneContent content, string category, string eventName, object [] parameters)
		{
				switch(category)
				{
				case "Anim":

						string name;

						// The animation name is the string form of the first parameter, or an
						// empty string when the parameters are missing, empty or null.
						if(parameters != null && parameters.Length > 0 && parameters[0] != null)
						{
								name = parameters[0].ToString();
						}
						else
						{
								name = String.Empty;
						}
						
						if(eventName == "Started")
						{
							if(AnimStartedEvent != null)
							{
								AnimStartedEvent(content.Name, name);
							}
						}
						else if(eventName == "Finished")
						{
							if(AnimFinishedEvent != null)
							{
								AnimFinishedEvent(content.Name, name);
							}
						}

							break;

				case "Video":
					
					if(eventName == "Started")
					{
						// Video timing is keyed by "video_" plus the content name, so two videos
						// with the same content name share one timer.
						this.contentEvents.StartTracking("video_" + content.Name);
						
						if(VideoStartedEvent != null)
						{
							VideoStartedEvent(content.Name);
						}
					}
					else if(eventName == "Finished")
					{
						string id = "video_" + content.Name;

						float secs = -1.0f;
						
						// If "Finished" arrives with no tracked start, listeners get -1 seconds.
						if(this.contentEvents.IsTracking(id))
						{
							secs = (float)this.contentEvents.GetTimeSpan(id).TotalSeconds;
							
							this.contentEvents.StopTracking(id);
						}

						if(VideoFinishedEvent != null)
						{
							VideoFinishedEvent(content.Name, secs);
						}
					}

						break;

				case "Pano":
					
					// Pano visibility is timed from "Shown" to "Hidden" under a "pano_" key.
					if(eventName == "Shown")
					{
						this.contentEvents.StartTracking("pano_" + content.Name);

						if(PanoShownEvent != null)
						{
							PanoShownEvent(content.Name);
						}
					}
					else if(eventName == "Hidden")
					{
						string id = "pano_" + content.Name;

						float secs = -1.0f;

						if(this.contentEvents.IsTracking(id))
						{
							secs = (float)this.contentEvents.GetTimeSpan(id).TotalSeconds;

							this.contentEvents.StopTracking(id);
						}

						if(PanoHiddenEvent != null)
						{
							PanoHiddenEvent(content.Name, secs);
						}
					}

					break;
		        }
		}

		#endregion

		#region Sharing / ScreenShots

		/// <summary>
		/// A non-empty url takes priority, then a non-empty photoPath, and only then a plain
		/// message. A request carrying both url and photoPath therefore raises only
		/// ShareURLRequestedEvent, and the photo event does not pass the path.
		/// </summary>
		private void On_ShareContentRequestedEvent(string msg, string url, string photoPath)
		{
				if(!String.IsNullOrEmpty(url))
				{
					if(ShareURLRequestedEvent != null)
					{
						ShareURLRequestedEvent(url);
					}
				}
				else if(!String.IsNullOrEmpty(photoPath))
				{
					if(SharePhotoRequestedEvent != null)
					{
						SharePhotoRequestedEvent();
					}
				}
				else if(ShareMessageRequestedEvent != null)
				{
					ShareMessageRequestedEvent();
				}

		}

		private void On_PhotoSavedToCameraRollEvent()
		{
				if(PhotoSavedToCameraRollEvent != null)
				{
					PhotoSavedToCameraRollEvent();
				}
		}

		/// <summary>
		/// The texture, file path and error are not forwarded; listeners receive only the signal
		/// that the save callback fired.
		/// </summary>
		private void On_OnDidSaveScreenShotEvent(Texture2D texture, string filePath, string error)
		{
				if(PhotoCapturedEvent != null)
				{
						PhotoCapturedEvent();
				}
		}

		/// <summary>
		/// Only the item ID reaches listeners.
		/// </summary>
		private void On_GalleryItemSavedEvent(belmevel.Internal.IGalleryItem item)
		{
				if(PhotoSavedToGalleryEvent != null)
				{
					PhotoSavedToGalleryEvent(item.ID);
				}
		}

		private void On_GalleryItemRemovedEvent(string itemId)
		{
				if(GalleryItemDeletedEvent != null)
				{
					GalleryItemDeletedEvent(itemId);
				}
		}

		#endregion

		#region Browser

		/// <summary>
		/// Only the url is forwarded; the browser argument is dropped.
		/// </summary>
		private void On_BrowserWillLaunchUrlExternallyEvent(
			belmevel.Internal.IBelmevelBrowser BelmevelBrowser, string url)
		{
				if(URLLaunchRequestedEvent != null)
				{
					URLLaunchRequestedEvent(url);
				}
		}

		#endregion

		#region ARM

		private void On_TrackableFoundEvent(AR.IARTrackable trackable)
		{
			string name = string.Empty;

			// Looks up the target registered for this trackable; a missing target leaves the name
			// empty.
			ITarget target = ARPQCARBridge.SharedInstance.TargetForTrackable(trackable);

			if (target != null) {
				name = target.DisplayName;
			}

			// Falls back to the trackable's own name when the target is missing or its display
			// name is empty.
			if (string.IsNullOrEmpty(name)) {
				name = trackable.Name;
			}

			if (MarkerRecognisedEvent != null) {
				MarkerRecognisedEvent (name);
			}
		}

		/// <summary>
		/// Forwards analytics log requests unchanged to CustomAnalyticEvent.
		/// </summary>
		private void On_JSAnalyticsLogRequestEvent(string eventName, string message)
		{
				if(CustomAnalyticEvent != null)
				{
						CustomAnalyticEvent(eventName, message);
				}
		}

		#endregion
	}
}
