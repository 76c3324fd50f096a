/*
 * Connects the game to a Coherent HTML view in both directions. It registers C# handlers for
 * messages that the page's JavaScript sends, and re-raises each one as a C# event. Its Notify, Set
 * and Load methods push state changes back to the page through TriggerEvent. SetCoherentBridge
 * must run first: until then coherent is null, every outbound call is dropped and no page message
 * can arrive. Two page calls, the unlock code and the gallery listing, are answered synchronously
 * through settable callback delegates rather than events. The fields loadStatus and documentState
 * record page load progress and whether the page has announced it is ready.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Zenvoro.Coherent;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// One instance holds one bridge at a time, and its WebBridge object is pointed at the same
	/// bridge whenever SetCoherentBridge runs.
	/// </summary>
	public class ARPCoherentController : IARPCoherentController
	{
		/// <summary>
		/// Each event below is fired by a Raise helper after the matching JavaScript message
		/// arrives; the helper checks for null first, so a message with no subscribers is simply
		/// dropped.
		/// </summary>
		public event DocumentReadyDelegate DocumentReadyEvent;
		public event PreloadPageLoadedDelegate PreloadPageLoadedEvent;
		public event HideInitialSplashDelegate HideInitialSplashEvent;
		public event PreloadPageLockRequestDelegate PreloadPageLockRequestEvent;
		public event PreloadPageUnlockRequestDelegate PreloadPageUnlockRequestEvent;
		public event PageDataDownloadCancelRequestDelegate PageDataDownloadCancelRequestEvent;
		public event LandingPageLoadedDelegate LandingPageLoadedEvent;
		public event ReturnToLandingPageRequestDelegate ReturnToLandingPageRequestEvent;
		public event UnlockCodeUpdateRequestDelegate UnlockCodeUpdateRequestEvent;
		/// <summary>
		/// Fired only with -1 from the page path, because the JavaScript "ActivateChannel" message
		/// carries no id.
		/// </summary>
		public event ActivateChannelDelegate ActivateChannelRequestEvent;
		public event ChannelListRequestDelegate ChannelListRequestedEvent;
		public event ChannelListSkipDelegate ChannelListSkipEvent;
		public event ChannelStartDLRequestDelegate ChannelStartDLRequestEvent;
		public event ChannelCancelDLRequestDelegate ChannelCancelDLRequestEvent;
		public event LoadLastLoadedChannelRequestDelegate LoadLastLoadedChannelRequestEvent;
		public event GetLastLoadedChannelIDRequestDelegate GetLastLoadedChannelIDRequestEvent;
		/// <summary>
		/// Fired from the page's "ShutdownChannel" message with an empty channel id, since that
		/// message has no argument.
		/// </summary>
		public event ChannelUnloadRequestDelegate UnloadChannelRequestEvent;
		public event SceneLoadRequestDelegate LoadSceneRequestEvent;
		public event SceneUnloadRequestDelegate UnloadSceneRequestEvent;
		/// <summary>
		/// Fired with a null error when the page sends "SceneUIReady"; no caller in this class
		/// passes an error.
		/// </summary>
		public event SceneUILoadedDelegate SceneUILoadedEvent;
		public event DiagnosticsReportRequestDelegate DiagnosticsReportRequestEvent;
		public event CaptureScreenShotRequestDelegate CaptureScreenShotRequestEvent;
		public event SaveScreenShotToCameraRollRequestDelegate SaveScreenShotToCameraRollRequestEvent;
		public event CompositeScreenShotRequestDelegate CompositeScreenShotRequestEvent;
		public event ShareContentRequestDelegate ShareContentRequestEvent;
		public event RemoveGalleryItemsDelegate RemoveGalleryItemsEvent;
		public event RemoveGalleryItemDelegate RemoveGalleryItemEvent;
		public event SavePhotoToGalleryDelegate SavePhotoToGalleryEvent;
		public event SystemAlertRequestDelegate SystemAlertRequestEvent;
		public event SystemChoiceDialogRequestDelegate SystemChoiceDialogRequestEvent;
        public event OpenUrlRequestDelegate OpenUrlRequestEvent;
		public event AnalyticsLogRequestDelegate AnalyticsLogRequestEvent;
		
		/// <summary>
		/// Answer source for the page's synchronous "GetCurrentUnlockCode" call. It is reachable
		/// both as a public field and through Callback_GetUnlockCode, which read and write the same
		/// storage. If it is null or throws, the page receives an empty string.
		/// </summary>
		public GetUnlockCodeDelegate cachedCallback_GetUnlockCode;
		/// <summary>
		/// Same pattern for "Gallery_GetAllItems": it is invoked with the page's collection name
		/// and its returned string goes back to the page. Null or a thrown exception yields an
		/// empty string.
		/// </summary>
		private GetGalleryItemsJSONDelegate cachedCallback_GetGalleryItems;
		public GetUnlockCodeDelegate Callback_GetUnlockCode { get { return this.cachedCallback_GetUnlockCode; } set { this.cachedCallback_GetUnlockCode = value; } }
		public GetGalleryItemsJSONDelegate Callback_GetGalleryItems { get { return this.cachedCallback_GetGalleryItems; } set { this.cachedCallback_GetGalleryItems = value; } }
		
		/// <summary>
		/// Null until SetCoherentBridge runs; TriggerEvent and PrimaryViewVisible treat null as "no
		/// view" instead of failing.
		/// </summary>
		private ICoherentBridge coherent;
		/// <summary>
		/// Created lazily by either SetCoherentBridge or the WebBridge getter, then handed the same
		/// bridge so both objects drive one view.
		/// </summary>
		private ARPCoherentBridge webBridge;
		/// <summary>
		/// Holds the url exactly as passed to LoadPage, so IsLoadingPage compares against that
		/// text.
		/// </summary>
		private string lastRequestedPage;
		/// <summary>
		/// Page load state: 0 means nothing requested yet, 1 is set by LoadPage, 2 when the bridge
		/// reports a finished load, and 3 when it reports a failure. IsLoading and HasLoadedPage
		/// each test one value.
		/// </summary>
		private int loadStatus = 0;
		/// <summary>
		/// Becomes 1 when the page sends "DocumentReady"; nothing in this class sets it back to 0.
		/// </summary>
		private int documentState = 0;
		
		/// <summary>
		/// With a non-null bridge, this subscribes to load results and registers every
		/// JavaScript-facing name. RegisterEvent entries are one-way messages; RegisterCall entries
		/// are names the page calls as functions, including the two that return strings. With null,
		/// nothing is registered and outbound calls become no-ops, but the web bridge is still
		/// created and given null.
		/// </summary>
		public void SetCoherentBridge(ICoherentBridge toBridge)
		{
			this.coherent = toBridge;
			if(this.coherent != null)
			{
		       // These two handlers move loadStatus from 1 to 2 or 3; without them IsLoading would
		       // stay true after LoadPage.
		       this.coherent.PathLoadFinishedEvent += this.OnPathLoadFinishedEvent;
		       this.coherent.PathLoadFailedEvent += this.OnPathLoadFailedEvent;
			//register events from javascript
				coherent.RegisterEvent("SetUnlockCode", new
	                Action<string>(OnSetUnlockCodeRequest));
	            // The page needs a string back, so this uses RegisterCall with a Func instead of
	            // RegisterEvent.
	            coherent.RegisterCall("GetCurrentUnlockCode",new
	                Func<string>(OnGetUnlockCodeRequest));
	            coherent.RegisterEvent("ActivateChannel", new
	                Action(OnActivateChannelRequest));
	            coherent.RegisterEvent("ShutdownChannel", new
	                Action(OnShutdownChannelRequest));
	            coherent.RegisterEvent("ShutdownScene", new
	                Action(OnShutdownSceneRequest));
	            coherent.RegisterEvent("DocumentReady", new
	                Action(OnDocumentReady));
				coherent.RegisterEvent("RequestChannelList", new
	                Action(OnChannelListRequested));
				coherent.RegisterEvent("SkipChannelListDownload", new
	                Action(OnChannelListSkip));
				coherent.RegisterEvent("ChannelDownloadStart", new
	                Action<string>(OnChannelDownloadStartRequest));
				coherent.RegisterEvent("ChannelDownloadCancel", new
	                Action<string>(OnChannelDownloadCancelRequest));
				coherent.RegisterCall("LoadLastLoadedChannel", new
	                Action(OnLoadLastLoadedChannelRequest));
				coherent.RegisterCall("RequestLastLoadedChannelID", new
	                Action(OnGetLastLoadedChannelIDRequest));
				coherent.RegisterEvent("DiagnosticsRequest", new
	                Action(OnDiagnosticsRequest));
				coherent.RegisterEvent("DebugLog", new
	                Action<string>(OnDebugLog));
	            coherent.RegisterEvent("RequestLoadScene", new
	                Action<string>(OnLoadSceneRequest));
	            coherent.RegisterEvent("SceneUIReady", new
	                Action(OnSceneUIReady));
	            coherent.RegisterEvent("NotifyPreloaderLoaded", new
	                Action(OnPreloadPageReady));
				coherent.RegisterEvent("NotifyLandingPageLoaded", new
	                Action(OnLandingPageReady));
	            coherent.RegisterEvent("ReturnToLandingPage", new
	                Action(OnReturnToLandingPage));
	            coherent.RegisterEvent("CaptureScreenshot", new
	                Action(OnCaptureScreenshotRequest));
	            coherent.RegisterEvent("SaveToCameraRoll", new
	                Action<string>(OnSaveScreenshotToCameraRoll));
	            coherent.RegisterEvent("CompositeFrame", new
	                Action<string, string, string>(OnCompositeScreenShotRequest));
				// Answered synchronously: the page's collection name goes to
				// OnGetGalleryItemsRequest and the returned text goes straight back.
				coherent.RegisterCall("Gallery_GetAllItems", new
	                Func<string, string>(OnGetGalleryItemsRequest));
	            coherent.RegisterEvent("Gallery_RemoveItem", new
	                Action<string>(OnRemoveItemFromGallery));
	            coherent.RegisterEvent("Gallery_RemoveAllItems", new
	                Action<string>(OnRemoveAllItemsFromGallery));
	            coherent.RegisterEvent("Gallery_SavePhoto", new
	                Action<string, string>(OnSavePhotoToGalleryRequest));
	            // The fourth argument, the tag, arrives as text and is parsed to an int in
	            // OnAlertRequest.
	            coherent.RegisterEvent("System_Alert", new
	                Action<string, string, string, string>(OnAlertRequest));
	            // This handler takes five string arguments and is wrapped in CustomAction, unlike
	            // the Action wrappers used everywhere else.
	            coherent.RegisterEvent("System_Choice", new
	                CustomAction<string, string, string, string, string>(OnChoiceDialogRequest));
				coherent.RegisterCall("HideStartupSplashScreen", new
	                Action(OnHideInitialSplashRequest));
	            coherent.RegisterEvent("RequestLockPreloadingScreen", new
	                Action(OnLockPreloadPageRequest));
	            coherent.RegisterEvent("RequestUnlockPreloadingScreen", new
	                Action(OnUnlockPreloadPageRequest));
	            coherent.RegisterEvent("ShareContentRequest", new
	                Action<string, string, string>(OnShareContentRequest));
	            coherent.RegisterCall("OpenURL", new
	                Action<string, string>(OnOpenUrlRequest));
				coherent.RegisterEvent("Analytics_Log", new
	                Action<string, string>(OnAnalyticsLog));
			}
			
			// An existing web bridge is reused, so anyone who already read WebBridge keeps the
			// same object, now pointed at the new view.
			if(this.webBridge == null)
			{ this.webBridge = new ARPCoherentBridge(); }
			this.webBridge.SetCoherentBridge(this.coherent);
		}
		
		/// <summary>
		/// Reads false while no bridge is set; writes are ignored in that case.
		/// </summary>
		public bool PrimaryViewVisible
		{
			get
			{
				if(coherent == null)
				{ return false; }
				return coherent.IsVisible ? true : false;
			}
			set
			{
				if(coherent == null)
				{ return; }
				coherent.IsVisible = value;
				// When showing the view, ViewX is shifted by one and immediately restored. The
				// final position is unchanged, but the bridge receives two ViewX assignments, so
				// any work it does on a position change still runs. Hiding skips this step.
				if(value)
				{
					int modified = coherent.ViewX;
					coherent.ViewX = modified + 1;
					coherent.ViewX = modified;
				}
			}
		}
		
		/// <summary>
		/// If read before SetCoherentBridge, the returned object has no view yet; it gets one when
		/// SetCoherentBridge later runs.
		/// </summary>
		public IARPCoherentBridge WebBridge
		{
			get
			{
				if(this.webBridge == null)
				{ this.webBridge = new ARPCoherentBridge(); }
				return this.webBridge;
			}
		}
		
		public string LastRequestedPage
		{
			get { return this.lastRequestedPage; }
		}
		
		/// <summary>
		/// Null or empty urls are ignored entirely, leaving lastRequestedPage and loadStatus
		/// untouched. Otherwise the url is recorded, the state moves to loading, and "LoadPage" is
		/// sent to the page. The bridge's finished or failed event later turns the state into 2 or
		/// 3.
		/// </summary>
		public void LoadPage(string url)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".LoadPage: " + url);
			if(!string.IsNullOrEmpty(url))
			{
				lastRequestedPage = url;
				// Set before the event is triggered, so IsLoadingPage(url) is already true while
				// the request is in flight, even if the load result arrives immediately.
				loadStatus = 1;
				this.TriggerEvent("LoadPage", url);
			}
		}
		
		public void UnloadPage()
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".UnloadPage");
			// Routed through the shared manager instance rather than this object's own LoadPage,
			// so the manager decides which controller loads the blank page.
			ARPCoherentControllerManager.SharedInstance.LoadPage("about:blank");
		}
		
		/// <summary>
		/// The page receives name, then url, then the exclusive flag, in that order. An empty url
		/// sends nothing, but an empty name is passed through.
		/// </summary>
		public void LoadARPUI(string url, string name, bool exclusive)
		{
            Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".LoadARPUI: " + url + "\nName: " + name + "\nExclusive: " + exclusive);
			if (!string.IsNullOrEmpty(url))
			{
				this.TriggerEvent("LoadSceneUI", name, url, exclusive);
			}
		}
		
		public void UnloadARPUI()
		{
            Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".UnloadARPUI");
			this.TriggerEvent("UnloadSceneUI");
		}
		
		public void LoadChannelUI(string url)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".LoadChannelUI");
            if (!string.IsNullOrEmpty(url))
			{
				this.TriggerEvent("LoadChannelUI", url);
			}
		}
		
		public void UnloadChannelUI()
		{
            Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".UnloadChannelUI");
			this.TriggerEvent("UnloadChannelUI");
		}
		
		/// <summary>
		/// True only in state 1; a failed load (3) reads as neither loading nor loaded.
		/// </summary>
		public bool IsLoading
		{
			get { return loadStatus == 1 ? true : false; }
		}
		
		public bool HasLoadedPage
		{
			get { return loadStatus == 2 ? true : false; }
		}
		
		/// <summary>
		/// Requires both an exact string match with the last LoadPage url and state 1. For example,
		/// after LoadPage("a.html") this is true for "a.html" until the bridge reports the load
		/// finished, and false for any other url.
		/// </summary>
		public bool IsLoadingPage(string url)
		{
			return (lastRequestedPage == url && loadStatus == 1);
		}

		public void NotifyUnlockCodeChanged(string unlockCode)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyUnlockCodeChanged", unlockCode);
			this.TriggerEvent("OnUnlockCodeChanged", unlockCode);
		}
		
		/// <summary>
		/// The url is cache-busted before sending, so setting the same preloader address twice
		/// still gives the page a different string each time.
		/// </summary>
		public void SetPreloaderPageURL(string url)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "SetPreloaderPageURL", url);
            this.CacheBustUrl(ref url);
			this.TriggerEvent("OnSetPreloaderURL", url);
		}

		public void NotifyChannelListRequestStarted()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyChannelListRequestStarted");
            this.TriggerEvent("OnChannelListRequestStart");
		}
		
		public void NotifyChannelListRequestProgress(float percentage)
		{
			// Converts a 0..1 fraction to a whole percent and clamps it: 0.456 becomes 45
			// (truncated, not rounded), 1.2 becomes 100 and -0.1 becomes 0.
			int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
			this.TriggerEvent("OnChannelListRequestProgress", percentageInt);
		}
		
		public void NotifyChannelListRequestCompleted()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyChannelListRequestCompleted");
            this.TriggerEvent("OnChannelListRequestSuccess");
		}
		
		public void NotifyChannelListRequestFailure(belmevel.Internal.ChannelListRequestErrorType errorCode)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyChannelListRequestFailure", errorCode);
			this.TriggerEvent("OnChannelListRequestError", (int)errorCode);
		}
		
		public void NotifyPageRequestProcessStarted()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageRequestProcessStarted");
            this.TriggerEvent("OnPageDataRequestStarted");
		}
		
		public void NotifyPageRequestProcessProgress(float progress)
		{
			// Unlike the channel progress methods, the float is forwarded unscaled and unclamped,
			// so the page receives whatever range the caller uses.
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageRequestProcessProgress", progress);
			this.TriggerEvent("OnPageDataRequestProgress", progress);
		}
		
		public void NotifyPageRequestProcessSuccess(bool downloadRequired)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageRequestProcessSuccess", downloadRequired);
			// The bool is boxed and sent as the event's only argument.
			this.TriggerEvent("OnPageDataRequestCompleted", downloadRequired);
		}
		
		public void NotifyPageRequestProcessFailed(string error)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageRequestProcessFailed", error);
			this.TriggerEvent("OnPageDataRequestFailed", error);
		}
		
		public void NotifyPageDownloadProcessStarted()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageDownloadProcessStarted");
            // The page-facing names in this group are the "OnLandingPage..." events, not the
            // "OnPageData..." events used by the request methods above.
            this.TriggerEvent("OnLandingPageDownloadStarted");
		}
		
		public void NotifyPageDownloadProcessProgress(float progress)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageDownloadProcessProgress", progress);
			this.TriggerEvent("OnLandingPageDownloadProgress", progress);
		}
		
		public void NotifyPageDownloadProcessSuccess()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageDownloadProcessSuccess");
            this.TriggerEvent("OnLandingPageDownloadSuccess");
		}
		
		public void NotifyPageDownloadProcessFailed(string error)
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "NotifyPageDownloadProcessFailed", error);
			this.TriggerEvent("OnLandingPageDownloadError", error);
		}
		
		public void SetLandingPageURL(string url)
		{
            this.DebugLog("ARPCoherentBridge", Color.magenta, "SetLandingPageURL", url);
            // Cache-busted like the preloader url; the cb parameter is appended after any existing
            // query string.
            this.CacheBustUrl(ref url);
            this.TriggerEvent("OnSetLandingPageURL", url);
		}
		
		public void RequestReturnToLandingPage()
		{
			this.DebugLog("ARPCoherentBridge", Color.magenta, "RequestReturnToLandingPage");
            this.TriggerEvent("OnReturnToLandingPage");
		}
		
		public void NotifyChannelDownloadStarted(string channelID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelDownloadStarted");
			this.TriggerEvent("OnChannelDownloadStart", channelID);
		}
		
		public void NotifyChannelDownloadCompleted(string channelID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelDownloadCompleted");
			this.TriggerEvent("OnChannelDownloadComplete", channelID);
		}
		
		public void NotifyChannelDownloadProgress(string channelID, float percentage, int byteSize)
		{
			int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
			// Passing an object[] directly binds it as the params array itself. The page therefore
			// receives three separate arguments: the id, the clamped percent, and the byte size
			// unchanged.
			TriggerEvent("OnChannelDownloadProgress", new object[] { channelID, percentageInt, byteSize });
		}
		
		public void NotifyChannelDownloadFailure(string channelID, string error)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelDownloadFailure: " + error);
			this.TriggerEvent("OnChannelDownloadError", channelID, error);
		}

		public void NotifyCanSkipChannelDownload(string channelID, int skipState)
		{
			// The skip state is sent as its decimal text (2 becomes "2"), so both arguments reach
			// the page as strings.
			string skipStateStr = skipState.ToString();
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyCanSkipChannelDownload: " + channelID + " skip:" + skipStateStr);
			this.TriggerEvent("OnCanSkipChannelDownload", channelID, skipStateStr);
		}
		
			public void NotifyChannelLoadStarted(string channelID)
			{
				Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelLoadStarted: " + channelID);
				this.TriggerEvent("OnChannelLoadStarted", channelID);
			}
			
			public void NotifyChannelLoadProgress(string channelID, float percentage)
			{
				// Same truncate-and-clamp as the list progress: 0.999 still reports 99, and only
				// 1.0 or more reaches 100.
				int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
				TriggerEvent("OnChannelLoadProgress", new object[] { channelID, percentageInt });
			}
			
			public void NotifyChannelLoadCompleted(string channelID)
			{
				Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelLoadCompleted: " + channelID);
				this.TriggerEvent("OnChannelLoadCompleted", channelID);
			}
			
			public void NotifyChannelLoadFailed(string channelID, string error)
			{
				Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelLoadFailed: " + channelID + "\nError: " + error);
				this.TriggerEvent("OnChannelLoadFailed", channelID, error);
			}
		
		public void NotifyChannelUnloadStarted(string channelID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelUnloadStarted: " + channelID);
			this.TriggerEvent("OnChannelUnloadStarted", channelID);
		}
		
		public void NotifyChannelUnloadProgress(string channelID, float percentage)
		{
			int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
			TriggerEvent("OnChannelUnloadProgress", new object[] { channelID, percentageInt });
		}
		
		public void NotifyChannelUnloadCompleted(string channelID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelUnloadCompleted: " + channelID);
			this.TriggerEvent("OnChannelUnloadCompleted", channelID);
		}
		
		public void NotifyChannelUnloadFailed(string channelID, string error)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyChannelUnloadFailed: " + channelID + "\nError: " + error);
			this.TriggerEvent("OnChannelUnloadFailed", channelID, error);
		}
		
		public void NotifyLastLoadedChannelID(string channelID)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyLastLoadedChannelID", channelID);
			this.TriggerEvent("OnLastLoadedChannelID", channelID);
		}
		
		/// <summary>
		/// The ARP methods from here down report to the page under "Scene" event names, passing the
		/// caller's ID unchanged.
		/// </summary>
		public void NotifyARPLoadStarted(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPLoadStarted: " + ID);
			this.TriggerEvent("OnSceneLoadStarted", ID);
		}
		
		public void NotifyARPLoadProgress(string ID, float percentage)
		{
			int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
			TriggerEvent("OnSceneLoadProgress", new object[] { ID, percentageInt });
		}
		
		public void NotifyARPLoadCompleted(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPLoadCompleted: " + ID);
			this.TriggerEvent("OnSceneLoadCompleted", ID);
		}
		
		public void NotifyARPLoadCancelled(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPLoadCancelled: " + ID);
			this.TriggerEvent("OnSceneLoadCancelled", ID);
		}
		
		public void NotifyARPLoadFailed(string ID, string error)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPLoadFailed: " + ID + "\nError: " + error);
			// An explicit object[] here is equivalent to passing the two values separately; the
			// page receives two arguments.
			TriggerEvent("OnSceneLoadFailed", new object[] { ID, error });
		}
		
		public void NotifyARPUnloadStarted(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPUnloadStarted: " + ID);
			TriggerEvent("OnSceneUnloadStarted", new object[] { ID });
		}
		
		public void NotifyARPUnloadProgress(string ID, float percentage)
		{
			int percentageInt = Mathf.Clamp((int)(percentage * 100f), 0, 100);
			TriggerEvent("OnSceneUnloadProgress", new object[] { ID, percentageInt });
		}
		
		public void NotifyARPUnloadCompleted(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPUnloadCompleted: " + ID);
			TriggerEvent("OnSceneUnloadCompleted", new object[] { ID});
		}
		
		public void NotifyARPUnloadFailed(string ID, string error)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPUnloadFailed: " + ID + "\nError: " + error);
			TriggerEvent("OnSceneUnloadFailed", new object[] { ID, error });
		}
		
		public void NotifyARPReady(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPReady: " + ID);
			// Unlike its neighbours, this page event name has no "On" prefix.
			this.TriggerEvent("SceneReady", ID);
		}
		
		public void NotifyARPShown(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPShown: " + ID);
            this.TriggerEvent("OnSceneShown", ID);
		}
		
		public void NotifyARPHidden(string ID)
		{
			Debug.Log("ARPCoherentBridge".InRichColor(Color.magenta) + ".NotifyARPHidden: " + ID);
			this.TriggerEvent("OnSceneHidden", ID);
		}
		
		public void NotifySplashTexURL(string url)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifySplashTexURL", url);
            this.TriggerEvent("OnSplashURLReceived", url);
		}
		
		public void NotifyScreenshotCaptured(string url)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyScreenshotCaptured", url);
			this.TriggerEvent("OnNotifyScreenshotCaptured", url);
		}

        public void NotifyScreenshotFailed(string error)
        {
            DebugLog("ARPCoherentBridge", Color.magenta, "NotifyScreenshotFailed", error);
            this.TriggerEvent("OnNotifyScreenshotFailed", error);
        }
		
		public void NotifyScreenshotSavedToCameraRoll(string url)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyScreenshotSavedToCameraRoll", url);
			this.TriggerEvent("OnNotifyScreenshotSavedToCameraRoll", url);
		}

        public void NotifyScreenshotSaveToCameraRollFailed(string url, string error)
        {
            DebugLog("ARPCoherentBridge", Color.magenta, "NotifyScreenshotSaveToCameraRollFailed", url, error);
            // The url is written only to the log; the page event carries just the error text.
            this.TriggerEvent("OnNotifyScreenshotSavedToCameraRollFailed", error);
        }
		
		public void NotifyTextureCompositeSuccess(string origTex, string newTexPath)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyTextureCompositeSuccess", origTex, newTexPath);
			this.TriggerEvent("OnTextureCompositeSuccess", origTex, newTexPath);
		}
		
		public void NotifyTextureCompositeFailure(string origTex, string error)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyTextureCompositeFailure", origTex, error);
			this.TriggerEvent("OnTextureCompositeFailure", origTex, error);
		}
		
		public void NotifyGallerySaveSuccess(string itemJSON)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyGallerySaveSuccess", itemJSON);
			this.TriggerEvent("OnGallerySaveSuccess", itemJSON);
		}

		public void NotifyGallerySaveFailed(string itemPath, string error)
		{
			DebugLog("ARPCoherentBridge", Color.magenta, "NotifyGallerySaveFailed", itemPath, error);
			this.TriggerEvent("OnGallerySaveFailed", itemPath, error);
		}

        public void NotifySystemAlertResponse(int tag, string responseMsg)
        {
            DebugLog("ARPCoherentBridge", Color.magenta, "NotifySystemAlertResponse", tag, responseMsg);
            // The int tag is sent back alongside the response text. It is the same kind of tag
            // that OnAlertRequest and OnChoiceDialogRequest parse from the page, so the page can
            // pair a response with its dialog.
            this.TriggerEvent("OnSystemDialogResponse", tag, responseMsg);
        }

        public void ConsoleLog(string msg)
        {
            // Sends without writing to the Unity log.
            this.TriggerEvent("ConsoleLog", msg);
        }
		
		//properties
		public bool DocumentReady
		{
			// True from the first "DocumentReady" message onward.
			get { return documentState > 0 ? true : false; }
		}
		
		//callbacks to handle events from javascript
		private void OnPathLoadFinishedEvent(string validatedPath, int statusCode)
		{
			// The path and status code are ignored, so any finished load counts as loaded,
			// whatever its status code.
			loadStatus = 2; // completed
		}
		
		private void OnPathLoadFailedEvent(string validatedPath, string error)
		{
			// The error text is discarded here; only the state changes.
			loadStatus = 3; // failed
		}
		
		private void OnSetUnlockCodeRequest(string toCode)
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnSetUnlockCodeRequest", toCode);
			this.RaiseUnlockCodeUpdateRequestEvent(toCode);
		}
		
		/// <summary>
		/// Runs synchronously inside the page's call. Any exception from the callback is caught, so
		/// the page always gets a string, which is empty when no callback is set or when it throws.
		/// </summary>
		private string OnGetUnlockCodeRequest()
		{
			this.DebugLog("ARPCoherentBridge", Color.cyan, "OnGetUnlockCodeRequest");
            string result;
            if (Callback_GetUnlockCode != null)
            {
                try { result = Callback_GetUnlockCode.Invoke(); }
                catch { result = string.Empty; }
            }
            else
            { result = string.Empty; }
			return result;
		}

		private void OnActivateChannelRequest()
		{
			// The page message names no channel, so -1 is raised and subscribers decide which
			// channel it means.
			RaiseActivateChannelRequestEvent(-1);
		}

        private void OnShutdownChannelRequest()
        {
            // The JavaScript message has no argument, so this unload request always carries an
            // empty id.
            string channelID = string.Empty;
			Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnShutdownChannelRequest: " + channelID);
            RaiseUnloadChannelRequestEvent(channelID);
        }

        private void OnLoadSceneRequest(string sceneID)
        {
            RaiseLoadSceneRequestEvent(sceneID);
        }

        private void OnShutdownSceneRequest()
        {
            Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnShutdownSceneRequest: ");
            RaiseUnloadSceneRequestEvent();
        }

        /// <summary>
        /// The order matters. documentState is set first, then "DocumentReadyReceived" is echoed
        /// back to the page, and only then do C# subscribers run, so they already see DocumentReady
        /// as true.
        /// </summary>
        private void OnDocumentReady()
        {
            Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnDocumentReady");
			documentState = 1;
            this.TriggerEvent("DocumentReadyReceived");
            RaiseDocumentReadyEvent();
        }
		
		private void OnPreloadPageReady()
		{
			this.DebugLog("ARPCoherentBridge", Color.cyan, "OnPreloadPageReady");
            RaisePreloadPageLoadedEvent();
		}
		
		private void OnLandingPageReady()
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnLandingPageReady");
			RaiseLandingPageLoadedEvent();
		}
		
		private void OnReturnToLandingPage()
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnReturnToLandingPage");
			RaiseReturnToLandingPageRequestEvent();
		}
		
		private void OnCaptureScreenshotRequest()
		{
			this.DebugLog("ARPCoherentBridge", Color.cyan, "OnCaptureScreenshotRequest");
			RaiseCaptureScreenShotRequestEvent();
		}
		
		private void OnSaveScreenshotToCameraRoll(string photoPath)
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnSaveScreenshotToCameraRoll", photoPath);
			// Raised with an empty album name; only the photo path comes from the page.
			RaiseSaveScreenShotToCameraRollRequestEvent(photoPath, string.Empty);
		}

		private void OnCompositeScreenShotRequest(string photoPath, string framePath, string useFrameDimensions)
		{
            // The flag arrives as text and is converted with false as the default passed to the
            // converter.
            bool useFrameDimensionsBool = Misc.StringConverter.GetBool(useFrameDimensions, false);
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnCompositeScreenShotRequest", photoPath, framePath, useFrameDimensions, useFrameDimensionsBool);
            RaiseCompositeScreenShotRequestEvent(photoPath, framePath, useFrameDimensionsBool);
		}
		
		/// <summary>
		/// Like the unlock code call, this answers synchronously and falls back to an empty string
		/// when no callback is set or the callback throws.
		/// </summary>
		private string OnGetGalleryItemsRequest(string forCollection)
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnGetGalleryItemsRequest", forCollection);
			string result;
            if (Callback_GetGalleryItems != null)
            {
                try { result = Callback_GetGalleryItems.Invoke(forCollection); }
                catch { result = string.Empty; }
            }
            else
            { result = string.Empty; }
            return result;
		}
        #region ARP INIT
	
		/// <summary>
		/// Registered as a call, but it returns nothing to the page; it only forwards to
		/// HideInitialSplashEvent.
		/// </summary>
		private void OnHideInitialSplashRequest()
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnHideInitialSplashRequest");
            this.RaiseHideInitialSplashEvent();
		}
		
		/// <summary>
		/// Lock and unlock are relayed as separate events with no counting here, so any pairing of
		/// the two is left to subscribers.
		/// </summary>
		private void OnLockPreloadPageRequest()
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnLockPreloadPageRequest");
			this.RaisePreloadPageLockRequestEvent();
		}

		private void OnUnlockPreloadPageRequest()
		{
            this.DebugLog("ARPCoherentBridge", Color.cyan, "OnUnlockPreloadPageRequest");
			this.RaisePreloadPageUnlockRequestEvent();
		}

	
        #endregion ARP INIT

            private void OnSceneUIReady()
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnSceneUIReady");
                // No error is passed, so subscribers receive null.
                this.RaiseSceneUILoadedEvent();
            }

            private void OnChannelListRequested()
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnChannelListRequested");
                RaiseChannelListRequestedEvent();
            }

            private void OnChannelListSkip()
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnChannelListSkip");
                RaiseChannelListSkipEvent();
            }

            private void OnChannelDownloadStartRequest(string channelID)
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnChannelDownloadStartRequest: " + channelID);
                RaiseChannelListStartDLRequestEvent(channelID);
            }

            private void OnChannelDownloadCancelRequest(string channelID)
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnChannelDownloadCancelRequest: " + channelID);
                RaiseChannelListCancelDLRequestEvent(channelID);
            }

            private void OnLoadLastLoadedChannelRequest()
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnLoadLastLoadedChannelRequest");
                RaiseLoadLastLoadedChannelRequestEvent();
            }
			/// <summary>
			/// This call returns nothing to the page. The route shown here for sending an id back
			/// is NotifyLastLoadedChannelID, which triggers "OnLastLoadedChannelID".
			/// </summary>
			private void OnGetLastLoadedChannelIDRequest()
			{
                DebugLog("ARPCoherentBridge", Color.cyan, "OnGetLastLoadedChannelIDRequest");
				RaiseGetLastLoadedChannelIDRequestEvent();
            }

            private void OnShareContentRequest(string msg, string url, string photoPath)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnShareRequest", msg, url, photoPath);
                RaiseShareContentRequestEvent(msg, url, photoPath);
            }
			
			private void OnDiagnosticsRequest()
			{
				Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnDiagnosticsRequest");
				RaiseDiagnosticsReportRequestEvent();
			}

            /// <summary>
            /// Page log text goes only to the Unity log and raises no event.
            /// </summary>
            private void OnDebugLog(string message)
            {
                Debug.Log("ARPCoherentBridge".InRichColor(Color.cyan) + ".OnDebugLog: " + message);
            }

            private void OnOpenUrlRequest(string url, string external)
            {
                // The external flag also arrives as text and is converted with false as the
                // default.
                bool externalBool = Misc.StringConverter.GetBool(external, false);
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnOpenUrlRequest", url, external, externalBool);
                RaiseOpenUrlRequestEvent(url, externalBool);
            }

            private void OnAnalyticsLog(string eventName, string message)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnAnalyticsLog", eventName, message);
                RaiseAnalyticsLogRequestEvent(eventName, message);
            }

            private void OnRemoveItemFromGallery(string itemID)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnRemoveItemFromGallery", itemID);
                RaiseRemoveGalleryItemEvent(itemID);
            }

            private void OnRemoveAllItemsFromGallery(string forCollection)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnRemoveAllItemsFromGallery", forCollection);
                RaiseRemoveGalleryItemsEvent(forCollection);
            }
		
			private void OnSavePhotoToGalleryRequest(string photoPath, string collection)
			{
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnSavePhotoToGalleryRequest", photoPath, collection);
				RaiseSavePhotoToGalleryEvent(photoPath, collection);
			}

            private void OnAlertRequest(string title, string msg, string cancelButtonTitle, string tag)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnAlertRequest", title, msg, cancelButtonTitle, tag);
                int tagInt;
                // A tag that does not parse as an int becomes -1, including null or empty text:
                // "7" gives 7 and "abc" gives -1.
                if (int.TryParse(tag, out tagInt) == false)
                    tagInt = -1;
				RaiseSystemAlertRequestEvent(title, msg, cancelButtonTitle, tagInt);
            }

            private void OnChoiceDialogRequest(string title, string msg, string yesButtonTitle, string noButtonTitle, string tag)
            {
                this.DebugLog("ARPCoherentBridge", Color.cyan, "OnChoiceDialogRequest", title, msg, yesButtonTitle, noButtonTitle, tag);
                int tagInt;
                // Same parsing as the alert: an unparseable tag becomes -1.
                if (int.TryParse(tag, out tagInt) == false)
                    tagInt = -1;
				RaiseSystemChoiceDialogRequestEvent(title, msg, yesButtonTitle, noButtonTitle, tagInt);
            }

            //event raising helpers
		private void RaiseUnlockCodeUpdateRequestEvent(string toCode)
		{
			if(UnlockCodeUpdateRequestEvent != null)
				UnlockCodeUpdateRequestEvent(toCode);
		}
		private void RaiseActivateChannelRequestEvent(int id)
		{
			if(ActivateChannelRequestEvent != null)
				ActivateChannelRequestEvent(id);
		}
		
		private void RaiseDocumentReadyEvent()
		{ if(DocumentReadyEvent != null) DocumentReadyEvent(); }
		
		private void RaisePreloadPageLoadedEvent()
		{ if(PreloadPageLoadedEvent != null) PreloadPageLoadedEvent(); }

        private void RaiseHideInitialSplashEvent()
        {
            if (this.HideInitialSplashEvent != null)
                this.HideInitialSplashEvent();
        }
		
		private void RaisePreloadPageLockRequestEvent()
		{
			if(this.PreloadPageLockRequestEvent != null)
			{ this.PreloadPageLockRequestEvent(); }
		}

		private void RaisePreloadPageUnlockRequestEvent()
		{
			if(this.PreloadPageUnlockRequestEvent != null)
			{ this.PreloadPageUnlockRequestEvent(); }
		}
		
		private void RaisePageDataDownloadCancelRequestEvent()
		{
			if(this.PageDataDownloadCancelRequestEvent != null)
			{ this.PageDataDownloadCancelRequestEvent(); }
		}
		
		private void RaiseLandingPageLoadedEvent()
		{
			if(this.LandingPageLoadedEvent != null)
			{ this.LandingPageLoadedEvent(); }
		}
		
		private void RaiseReturnToLandingPageRequestEvent()
		{
			if(this.ReturnToLandingPageRequestEvent != null)
			{ this.ReturnToLandingPageRequestEvent(); }
		}
		
		private void RaiseCaptureScreenShotRequestEvent()
		{
			if(this.CaptureScreenShotRequestEvent != null)
			{ this.CaptureScreenShotRequestEvent(); }
		}
		
		private void RaiseSaveScreenShotToCameraRollRequestEvent(string atPath, string albumName)
		{
			if(this.SaveScreenShotToCameraRollRequestEvent != null)
			{ this.SaveScreenShotToCameraRollRequestEvent(atPath, albumName); }
		}
		
		private void RaiseCompositeScreenShotRequestEvent(string atPath, string framePath, bool useFrameDimensions)
		{
			if(this.CompositeScreenShotRequestEvent != null)
			{ this.CompositeScreenShotRequestEvent(atPath, framePath, useFrameDimensions); }
		}
		
		private void RaiseChannelListRequestedEvent()
		{
			if(ChannelListRequestedEvent != null)
				ChannelListRequestedEvent();
		}			

		private void RaiseChannelListSkipEvent()
		{
			if(ChannelListSkipEvent != null)
				ChannelListSkipEvent();
		}
		
		private void RaiseChannelListStartDLRequestEvent(string channelID)
		{
			if(ChannelStartDLRequestEvent != null)
				ChannelStartDLRequestEvent(channelID);
		}
		
		private void RaiseChannelListCancelDLRequestEvent(string channelID)
		{
			if(ChannelCancelDLRequestEvent != null)
				ChannelCancelDLRequestEvent(channelID);
		}
		
		private void RaiseUnloadChannelRequestEvent(string channelID)
		{
			if(UnloadChannelRequestEvent != null)
				UnloadChannelRequestEvent(channelID);
		}
		
		private void RaiseLoadLastLoadedChannelRequestEvent()
		{
			if(LoadLastLoadedChannelRequestEvent != null)
				LoadLastLoadedChannelRequestEvent();
		}

		private void RaiseGetLastLoadedChannelIDRequestEvent()
		{
			if(GetLastLoadedChannelIDRequestEvent != null)
				GetLastLoadedChannelIDRequestEvent();
		}

        private void RaiseLoadSceneRequestEvent(string sceneID)
        {
            if (LoadSceneRequestEvent != null)
                LoadSceneRequestEvent(sceneID);
        }

        private void RaiseUnloadSceneRequestEvent()
        {
            if (UnloadSceneRequestEvent != null)
                UnloadSceneRequestEvent();
        }

        /// <summary>
        /// The optional error defaults to null, and that is what OnSceneUIReady passes.
        /// </summary>
        private void RaiseSceneUILoadedEvent(string error = null)
        {
            if (SceneUILoadedEvent != null)
                SceneUILoadedEvent(error);
        }

        private void RaiseShareContentRequestEvent(string msg, string url, string photoPath)
        {
            if (ShareContentRequestEvent != null)
                ShareContentRequestEvent(msg, url, photoPath);
        }

        private void RaiseSystemAlertRequestEvent(string title, string msg, string cancelButtonTitle, int tag)
        {
            if (this.SystemAlertRequestEvent != null)
                this.SystemAlertRequestEvent(title, msg, cancelButtonTitle, tag);
        }

        private void RaiseSystemChoiceDialogRequestEvent(string title, string msg, string yesButtonTitle, string noButtonTitle, int tag)
        {
            if (this.SystemChoiceDialogRequestEvent != null)
                this.SystemChoiceDialogRequestEvent(title, msg, yesButtonTitle, noButtonTitle, tag);
        }
		
		private void RaiseDiagnosticsReportRequestEvent()
		{
			if(DiagnosticsReportRequestEvent != null)
				DiagnosticsReportRequestEvent();
		}
		
		private void RaiseRemoveGalleryItemsEvent(string forCollection)
		{
			if(RemoveGalleryItemsEvent != null)
				RemoveGalleryItemsEvent(forCollection);
		}

        private void RaiseRemoveGalleryItemEvent(string itemID)
        {
            if (RemoveGalleryItemEvent != null)
                RemoveGalleryItemEvent(itemID);
        }
		
		private void RaiseSavePhotoToGalleryEvent(string photoPath, string forCollection)
		{
			if(this.SavePhotoToGalleryEvent != null)
			{ this.SavePhotoToGalleryEvent(photoPath, forCollection); }
		}
		
		private void RaiseOpenUrlRequestEvent(string url, bool external)
        {
            if (this.OpenUrlRequestEvent != null)
            { this.OpenUrlRequestEvent(url, external); }
        }
		
		private void RaiseAnalyticsLogRequestEvent(string eventName, string message)
        {
            if (this.AnalyticsLogRequestEvent != null)
            { this.AnalyticsLogRequestEvent(eventName, message); }
        }
		//	android device has a weird concept of when files are loaded from an event that has the same url
		//	this function just makes that better
		private void CacheBustUrl(ref string url)
		{
			if (!string.IsNullOrEmpty(url))
                url += string.Format( (url.Contains("?") ? "&" : "?") + "cb={0}", Time.realtimeSinceStartup);
		}
		
		//	helper that triggers an event in a safe way -- use it to bypass runtime errors on coherent events
		private void TriggerEvent(string eventName, params object[] vals)
        {
			if(this.coherent == null)
			{ return; }
			if(vals == null)
			{ this.coherent.TriggerEvent(eventName); }
			else
			{ this.coherent.TriggerEvent(eventName, vals); }
        }
		
		//	safe debug logging (helpful for tracking down inconsistencies and errors)
		//	msg, desc, color parameters are all mandatory
		//	parameter flow into the log in-order
		private void DebugLog(string coreMsg, Color col, string desc, params object[] parameters)
		{
			// Builds "coreMsg.desc" and, when parameters are given, appends ": " and their quoted
			// list. For example, ("ARPCoherentBridge", col, "SetLandingPageURL", "a.html") logs
			// "ARPCoherentBridge.SetLandingPageURL: 'a.html'".
			string outputMsg = string.Format("{0}.{1}",coreMsg, desc);
			if(parameters != null && parameters.Length > 0)
			{
				// The ": " separator is skipped only when desc already ends with a newline.
				if(outputMsg.EndsWith("\n") == false) // no scaffolding, make it look nice if not already formatted
				{ outputMsg += ": "; }
				outputMsg += GenParamsString(parameters);
			}
			UnityEngine.Debug.Log(outputMsg);
		}
		
		//	used to colorize strings and is eliminated in built releases
		[System.Diagnostics.Conditional("UNITY_EDITOR")]
		private void WrapStringColor(ref string str, Color col)
		{ str = str.InRichColor(col); }
		
		//	it returns a string of the flow of parameters, nested arrays between [ ] delineators
		private string GenParamsString(IEnumerable ps)
		{
			// Quotes each item and separates items with single spaces, recursing into arrays
			// inside brackets. For example, {"a", null, new int[]{1,2}} gives "'a' '<NULL>' ['1'
			// '2']". A null sequence gives an empty string.
			if(ps == null)
			{ return string.Empty; }
			string singleFmt = "'{0}'";
			string result = string.Empty;
			foreach(object obj in ps)
			{
				if(result.Length > 0)
				{ result += " ";}
				// Strings are not arrays, so they are quoted whole; only real arrays are expanded
				// element by element.
				if(typeof(Array).IsInstanceOfType(obj))
				{ result += string.Format("[{0}]", GenParamsString(obj as IEnumerable)); }
				else
				{ result += string.Format(singleFmt, obj == null ? "<NULL>" : obj.ToString()); }
			}
			return result;
		}
	}
}
