/*
 * Declares the contract between the app and its HTML UI: a delegate type for each request the page
 * can make, events of those types that the app handles, and Notify methods the app calls to report
 * state back to the page. Long operations (channel list, page request, page download, channel
 * download, load and unload, ARP load and unload) each have their own set of Started, Progress and
 * Completed or Success and Failed or Failure notifications. The two Callback_ properties are the
 * only members here through which a value is returned directly.
 */
using Zenvoro.Coherent;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A void delegate taking five generic arguments, declared alongside the page request
	/// delegates.
	/// </summary>
	public delegate void CustomAction<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);

	#region Page requests

	/// <summary>
	/// The parameterless delegates are plain signals; the others carry the request's data as
	/// strings, ints or bools.
	/// </summary>
	public delegate void DocumentReadyDelegate();
	public delegate void PreloadPageLoadedDelegate();
	public delegate void HideInitialSplashDelegate();
	public delegate void PreloadPageLockRequestDelegate();
	public delegate void PreloadPageUnlockRequestDelegate();
	public delegate void PageDataDownloadCancelRequestDelegate();
	public delegate void LandingPageLoadedDelegate();
	public delegate void ReturnToLandingPageRequestDelegate();
	/// <summary>
	/// The current code can be read through Callback_GetUnlockCode, and NotifyUnlockCodeChanged
	/// reports a change to the page.
	/// </summary>
	public delegate void UnlockCodeUpdateRequestDelegate(string toCode);
	public delegate void ActivateChannelDelegate(int id);
	public delegate void ChannelListRequestDelegate();
	public delegate void ChannelListSkipDelegate();
	/// <summary>
	/// The channel download start and cancel requests name the channel by a string ID, whereas
	/// ActivateChannelDelegate takes an int.
	/// </summary>
	public delegate void ChannelStartDLRequestDelegate(string channelID);
	public delegate void ChannelCancelDLRequestDelegate(string channelID);
	public delegate void LoadLastLoadedChannelRequestDelegate();
	public delegate void GetLastLoadedChannelIDRequestDelegate();
	public delegate void ChannelUnloadRequestDelegate(string channelID);
	public delegate void SceneLoadRequestDelegate(string sceneID);
	public delegate void SceneUnloadRequestDelegate();
	public delegate void SceneUILoadedDelegate(string error);
	public delegate void DiagnosticsReportRequestDelegate();
	public delegate void CaptureScreenShotRequestDelegate();
	public delegate void SaveScreenShotToCameraRollRequestDelegate(string atPath, string albumName);
	public delegate void CompositeScreenShotRequestDelegate(string atPath, string framePath, bool useFrameDimensions);
	public delegate void RemoveGalleryItemsDelegate(string forCollection);
	public delegate void RemoveGalleryItemDelegate(string itemID);
	public delegate void ShareContentRequestDelegate(string msg, string url, string imgPath);
	public delegate void SavePhotoToGalleryDelegate(string photoPath, string forCollection);
	/// <summary>
	/// The alert and the choice dialog both carry an int tag; NotifySystemAlertResponse takes a tag
	/// of the same type together with the response text.
	/// </summary>
	public delegate void SystemAlertRequestDelegate(string title, string msg, string cancelButtonTitle, int tag);
	public delegate void SystemChoiceDialogRequestDelegate(string title, string msg, string yesButtonTitle, string noButtonTitle, int tag);
	public delegate void OpenUrlRequestDelegate(string url, bool external);
	public delegate void AnalyticsLogRequestDelegate(string eventName, string message);

	/// <summary>
	/// The only two delegates that return a value; they type the Callback_ properties rather than
	/// any event.
	/// </summary>
	public delegate string GetUnlockCodeDelegate();
	public delegate string GetGalleryItemsJSONDelegate(string forCollection);

	#endregion

	/// <summary>The app's side of the HTML UI: requests from the page as events, notifications to the page as calls.</summary>
	public interface IARPCoherentController
	{
		#region Events

		/// <summary>
		/// Some event names differ from their delegate's name: ChannelListRequestedEvent,
		/// UnloadChannelRequestEvent, LoadSceneRequestEvent and UnloadSceneRequestEvent use
		/// ChannelListRequestDelegate, ChannelUnloadRequestDelegate, SceneLoadRequestDelegate and
		/// SceneUnloadRequestDelegate.
		/// </summary>
		event DocumentReadyDelegate DocumentReadyEvent;
		event PreloadPageLoadedDelegate PreloadPageLoadedEvent;
		event HideInitialSplashDelegate HideInitialSplashEvent;
		event PreloadPageLockRequestDelegate PreloadPageLockRequestEvent;
		event PreloadPageUnlockRequestDelegate PreloadPageUnlockRequestEvent;
		event LandingPageLoadedDelegate LandingPageLoadedEvent;
		event ReturnToLandingPageRequestDelegate ReturnToLandingPageRequestEvent;
		event UnlockCodeUpdateRequestDelegate UnlockCodeUpdateRequestEvent;
		event ChannelListRequestDelegate ChannelListRequestedEvent;
		event ChannelStartDLRequestDelegate ChannelStartDLRequestEvent;
		event ChannelCancelDLRequestDelegate ChannelCancelDLRequestEvent;
		event LoadLastLoadedChannelRequestDelegate LoadLastLoadedChannelRequestEvent;
		event GetLastLoadedChannelIDRequestDelegate GetLastLoadedChannelIDRequestEvent;
		event ChannelUnloadRequestDelegate UnloadChannelRequestEvent;
		event SceneLoadRequestDelegate LoadSceneRequestEvent;
		event SceneUnloadRequestDelegate UnloadSceneRequestEvent;
		event DiagnosticsReportRequestDelegate DiagnosticsReportRequestEvent;
		event CaptureScreenShotRequestDelegate CaptureScreenShotRequestEvent;
		event SaveScreenShotToCameraRollRequestDelegate SaveScreenShotToCameraRollRequestEvent;
		event CompositeScreenShotRequestDelegate CompositeScreenShotRequestEvent;
		event ShareContentRequestDelegate ShareContentRequestEvent;
		event RemoveGalleryItemsDelegate RemoveGalleryItemsEvent;
		event RemoveGalleryItemDelegate RemoveGalleryItemEvent;
		event SavePhotoToGalleryDelegate SavePhotoToGalleryEvent;
		event SystemAlertRequestDelegate SystemAlertRequestEvent;
		event SystemChoiceDialogRequestDelegate SystemChoiceDialogRequestEvent;
		event OpenUrlRequestDelegate OpenUrlRequestEvent;
		event AnalyticsLogRequestDelegate AnalyticsLogRequestEvent;

		#endregion

		#region Properties

		/// <summary>
		/// Settable delegates that return the unlock code and, as a JSON string, the gallery items
		/// of a named collection.
		/// </summary>
		GetUnlockCodeDelegate Callback_GetUnlockCode { get; set; }
		GetGalleryItemsJSONDelegate Callback_GetGalleryItems { get; set; }

		/// <summary>
		/// The only settable property besides the two callbacks; IsLoading and DocumentReady are
		/// read-only state.
		/// </summary>
		bool PrimaryViewVisible { get; set; }
		/// <summary>
		/// SceneContent_WebPage shows and hides its overlay through a WebBridge member reached via
		/// ARPCoherentControllerManager.SharedInstance.
		/// </summary>
		IARPCoherentBridge WebBridge { get; }
		bool IsLoading { get; }
		bool DocumentReady { get; }

		#endregion

		#region Pages

		/// <summary>
		/// Takes an ICoherentBridge, while the WebBridge property exposes an IARPCoherentBridge.
		/// </summary>
		void SetCoherentBridge(ICoherentBridge toBridge);
		void LoadPage(string url);
		/// <summary>
		/// SceneContent_SceneUI calls a LoadARPUI of this shape with its config's Url and Name and
		/// exclusive true, and SceneContent_ChannelUI uses LoadChannelUI and UnloadChannelUI the
		/// same way.
		/// </summary>
		void LoadARPUI(string url, string name, bool exclusive);
		void UnloadARPUI();
		void LoadChannelUI(string url);
		void UnloadChannelUI();
		void SetPreloaderPageURL(string url);
		void SetLandingPageURL(string url);
		void RequestReturnToLandingPage();
		void ConsoleLog(string msg);

		#endregion

		#region Notifications

		void NotifyUnlockCodeChanged(string unlockCode);
		void NotifyChannelListRequestStarted();
		/// <summary>
		/// Progress values are floats, named percentage in some methods and progress in others; the
		/// interface fixes no range for them.
		/// </summary>
		void NotifyChannelListRequestProgress(float percentage);
		void NotifyChannelListRequestCompleted();
		/// <summary>
		/// The only failure notification that takes a typed error code; all the others take a
		/// string error.
		/// </summary>
		void NotifyChannelListRequestFailure(belmevel.Internal.ChannelListRequestErrorType errorCode);
		void NotifyPageRequestProcessStarted();
		void NotifyPageRequestProcessProgress(float progress);
		/// <summary>
		/// Success carries a downloadRequired flag, and the page download has its own Started,
		/// Progress, Success and Failed set just below.
		/// </summary>
		void NotifyPageRequestProcessSuccess(bool downloadRequired);
		void NotifyPageRequestProcessFailed(string error);
		void NotifyPageDownloadProcessStarted();
		void NotifyPageDownloadProcessProgress(float progress);
		void NotifyPageDownloadProcessSuccess();
		void NotifyPageDownloadProcessFailed(string error);
		void NotifyChannelDownloadStarted(string channelID);
		void NotifyChannelDownloadCompleted(string channelID);
		/// <summary>
		/// Adds an int byte size alongside the progress value.
		/// </summary>
		void NotifyChannelDownloadProgress(string channelID, float percentage, int byteSize);
		void NotifyChannelDownloadFailure(string channelID, string error);
		/// <summary>
		/// skipState is an int passed on as given.
		/// </summary>
		void NotifyCanSkipChannelDownload(string channelID, int skipState);
		void NotifyChannelLoadStarted(string channelID);
		void NotifyChannelLoadProgress(string channelID, float percentage);
		void NotifyChannelLoadCompleted(string channelID);
		void NotifyChannelLoadFailed(string channelID, string error);
		void NotifyChannelUnloadStarted(string channelID);
		void NotifyChannelUnloadProgress(string channelID, float percentage);
		void NotifyChannelUnloadCompleted(string channelID);
		void NotifyLastLoadedChannelID(string channelID);
		/// <summary>
		/// ARP notifications identify the item by an ID string; load and unload each have Started,
		/// Progress, Completed and Failed, followed by Ready, Shown and Hidden.
		/// </summary>
		void NotifyARPLoadStarted(string ID);
		void NotifyARPLoadProgress(string ID, float percentage);
		void NotifyARPLoadCompleted(string ID);
		void NotifyARPLoadFailed(string ID, string error);
		void NotifyARPUnloadStarted(string ID);
		void NotifyARPUnloadProgress(string ID, float percentage);
		void NotifyARPUnloadCompleted(string ID);
		void NotifyARPUnloadFailed(string ID, string error);
		void NotifyARPReady(string ID);
		void NotifyARPShown(string ID);
		void NotifyARPHidden(string ID);
		void NotifySplashTexURL(string url);
		void NotifyScreenshotCaptured(string url);
		void NotifyScreenshotFailed(string error);
		void NotifyScreenshotSavedToCameraRoll(string url);
		/// <summary>
		/// The camera roll failure reports the url together with the error; composite results name
		/// origTex and, on success, newTexPath.
		/// </summary>
		void NotifyScreenshotSaveToCameraRollFailed(string url, string error);
		void NotifyTextureCompositeSuccess(string origTex, string newTexPath);
		void NotifyTextureCompositeFailure(string origTex, string error);
		void NotifyGallerySaveSuccess(string itemJSON);
		void NotifyGallerySaveFailed(string itemPath, string error);
		/// <summary>
		/// Carries the tag of the dialog request and the response text back to the page.
		/// </summary>
		void NotifySystemAlertResponse(int tag, string responseMsg);

		#endregion
	}
}
