/*
 * Turns events raised on the static SceneEventBroadcaster into calls on an AnalyticLogger, letting
 * the config's checklist decide which event kinds are forwarded. Start clears any earlier
 * subscriptions, subscribes again, opens a logger session with the config's API key, server URL
 * and token, and then pushes the current navigation state. Most handlers only null-check the
 * logger and pass the id along, truncating float seconds to int and dropping error strings. A
 * second set of navigation handlers is not gated by the checklist; they keep the current group and
 * scene and report them through SetNavigationState. Stop ends the session and then removes every
 * handler.
 */
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	public class AnalyticListener
	{
		/// <summary>
		/// May be null. Every forwarding handler checks it before use, so a listener built without
		/// a logger can still subscribe to events but records nothing.
		/// </summary>
		private AnalyticLogger logger;
		/// <summary>
		/// When this is null, or its Checklist is null, RegisterListeners subscribes nothing. When
		/// this is null, Start also opens no session.
		/// </summary>
		private IAnalyticsConfig config;

		private string currentApp;
		/// <summary>
		/// Id of the last group reported loaded. It becomes null when any group unloads or fails to
		/// unload. It is sent to the logger together with currentScene by UpdateLoggerApp.
		/// </summary>
		private string currentGroup;
		/// <summary>
		/// Id of the last scene reported loaded. It becomes null when any scene unloads or fails to
		/// unload.
		/// </summary>
		private string currentScene;

		/// <summary>
		/// Only stores the two references. Nothing is subscribed and no session starts until Start
		/// is called.
		/// </summary>
		public AnalyticListener(IAnalyticsConfig config, AnalyticLogger logger)
		{
			this.config = config;
			this.logger = logger;
		}

		public AnalyticLogger Logger {
			get { return logger; }
		}

		public IAnalyticsConfig Config {
			get { return config; }
		}

		/// <summary>
		/// Unsubscribing first means that calling Start twice does not attach each handler twice,
		/// which would log every event twice. Removing a handler that was never added has no
		/// effect. Subscription does not depend on the logger, so with a config but no logger the
		/// handlers are attached but do nothing.
		/// </summary>
		public void Start ()
		{
			UnregisterListeners ();
			RegisterListeners ();

			// The navigation state is pushed only after StartSession, and only when both the
			// logger and the config exist.
			if (logger != null && config != null) {
				logger.StartSession (config.APIKey, config.ServerURL, config.Token);
				UpdateLoggerApp ();
			}
		}

		/// <summary>
		/// The session ends before the handlers are removed. Calling Stop without an earlier Start
		/// still ends the logger's session and removes nothing harmful, because removing absent
		/// handlers is a no-op.
		/// </summary>
		public void Stop ()
		{
			if (logger != null) {
				logger.EndSession ();
			}

			UnregisterListeners ();
		}

		/// <summary>
		/// Each CanTrack key is a plain string. Several keys differ from the event they gate:
		/// "GroupDownloaded" gates GroupDownloadFinishedEvent, "VideoWatched" gates
		/// VideoFinishedEvent, "PanoOpened" and "PanoViewed" gate PanoShownEvent and
		/// PanoHiddenEvent, and "URLLaunched" gates URLLaunchRequestedEvent. Any subscription added
		/// here needs a matching removal in UnregisterListeners.
		/// </summary>
		private void RegisterListeners ()
		{
			if (config == null)
				return;
			if (config.Checklist == null)
				return;

			// The navigation handlers are attached ahead of the checklist-gated ones. C# multicast
			// delegates run in the order they were added, so on SceneLoadedEvent and
			// GroupLoadedEvent the new id is stored and sent to the logger before the tracked
			// "SceneLoaded" or "GroupLoaded" call runs.
			SceneEventBroadcaster.SceneLoadedEvent += On_Nav_SceneLoadedEvent;
			SceneEventBroadcaster.GroupLoadedEvent += On_Nav_GroupLoadedEvent;

			// The checklist is read once here. Changing it later has no effect until Start runs
			// again.
			IAnalyticsTrackChecklist checklist = config.Checklist;

			if (checklist.CanTrack ("GroupStarted"))
				SceneEventBroadcaster.GroupStartedEvent += On_GroupStartedEvent;
			if (checklist.CanTrack ("GroupFinished"))
				SceneEventBroadcaster.GroupFinishedEvent += On_GroupFinishedEvent;

			if (checklist.CanTrack ("SceneStarted"))
				SceneEventBroadcaster.SceneStartedEvent += On_SceneStartedEvent;
			if (checklist.CanTrack ("SceneFinished"))
				SceneEventBroadcaster.SceneFinishedEvent += On_SceneFinishedEvent;

			if (checklist.CanTrack ("GroupListRequestStarted"))
				SceneEventBroadcaster.GroupListRequestStartedEvent += On_GroupListRequestStartedEvent;
			if (checklist.CanTrack ("GroupListRequestFailed"))
				SceneEventBroadcaster.GroupListRequestFailedEvent += On_GroupListRequestFailedEvent;
			if (checklist.CanTrack ("GroupListRequestFinished"))
				SceneEventBroadcaster.GroupListRequestFinishedEvent += On_GroupListRequestFinishedEvent;

			if (checklist.CanTrack ("GroupSyncSeqStarted"))
				SceneEventBroadcaster.GroupSyncSequenceStartedEvent += On_GroupSyncSequenceStartedEvent;
			if (checklist.CanTrack ("GroupSyncSeqFailed"))
				SceneEventBroadcaster.GroupSyncSequenceFailedEvent += On_GroupSyncSequenceFailedEvent;
			if (checklist.CanTrack ("GroupSyncSeqFinished"))
				SceneEventBroadcaster.GroupSyncSequenceFinishedEvent += On_GroupSyncSequenceFinishedEvent;

			if (checklist.CanTrack ("GroupDownloadStarted"))
				SceneEventBroadcaster.GroupDownloadStartedEvent += On_GroupDownloadStartedEvent;
			if (checklist.CanTrack ("GroupDownloaded"))
				SceneEventBroadcaster.GroupDownloadFinishedEvent += On_GroupDownloadFinishedEvent;
			if (checklist.CanTrack ("GroupDownloadFailed"))
				SceneEventBroadcaster.GroupDownloadFailedEvent += On_GroupDownloadFailedEvent;

			if (checklist.CanTrack ("SceneDownloadStarted"))
				SceneEventBroadcaster.SceneDownloadStartedEvent += On_SceneDownloadStartedEvent;
			if (checklist.CanTrack ("SceneDownloaded"))
				SceneEventBroadcaster.SceneDownloadFinishedEvent += On_SceneDownloadFinishedEvent;
			if (checklist.CanTrack ("SceneDownloadFailed"))
				SceneEventBroadcaster.SceneDownloadFailedEvent += On_SceneDownloadFailedEvent;

			// A second subscriber on GroupLoadedEvent, next to the navigation handler added above,
			// so one event can reach two handlers.
			if (checklist.CanTrack ("GroupLoaded"))
				SceneEventBroadcaster.GroupLoadedEvent += On_GroupLoadedEvent;
			if (checklist.CanTrack ("GroupLoadStarted"))
				SceneEventBroadcaster.GroupLoadStartedEvent += On_GroupLoadStartedEvent;
			if (checklist.CanTrack ("GroupLoadFailed"))
				SceneEventBroadcaster.GroupLoadFailedEvent += On_GroupLoadFailedEvent;
			if (checklist.CanTrack ("GroupUnloaded"))
				SceneEventBroadcaster.GroupUnloadedEvent += On_GroupUnloadedEvent;
			if (checklist.CanTrack ("GroupUnloadStarted"))
				SceneEventBroadcaster.GroupUnloadStartedEvent += On_GroupUnloadStartedEvent;
			if (checklist.CanTrack ("GroupUnloadFailed"))
				SceneEventBroadcaster.GroupUnloadFailedEvent += On_GroupUnloadFailedEvent;

			if (checklist.CanTrack ("SceneLoadStarted"))
				SceneEventBroadcaster.SceneLoadStartedEvent += On_SceneLoadStartedEvent;
			// A second subscriber on SceneLoadedEvent. It runs after On_Nav_SceneLoadedEvent
			// because it was added later.
			if (checklist.CanTrack ("SceneLoaded"))
				SceneEventBroadcaster.SceneLoadedEvent += On_SceneLoadedEvent;
			if (checklist.CanTrack ("SceneLoadFailed"))
				SceneEventBroadcaster.SceneLoadFailedEvent += On_SceneLoadFailedEvent;
			if (checklist.CanTrack ("SceneUnloadStarted"))
				SceneEventBroadcaster.SceneUnloadStartedEvent += On_SceneUnloadStartedEvent;
			if (checklist.CanTrack ("SceneUnloaded"))
				SceneEventBroadcaster.SceneUnloadedEvent += On_SceneUnloadedEvent;
			if (checklist.CanTrack ("SceneUnloadFailed"))
				SceneEventBroadcaster.SceneUnloadFailedEvent += On_SceneUnloadFailedEvent;

			if (checklist.CanTrack ("AppResumed"))
				SceneEventBroadcaster.AppResumedEvent += On_AppResumedEvent;
			if (checklist.CanTrack ("AppPaused"))
				SceneEventBroadcaster.AppPausedEvent += On_AppPausedEvent;
			if (checklist.CanTrack ("URLLaunched"))
				SceneEventBroadcaster.URLLaunchRequestedEvent += On_URLLaunchRequestedEvent;

			if (checklist.CanTrack ("AnimStarted"))
				SceneEventBroadcaster.AnimStartedEvent += On_AnimStartedEvent;
			if (checklist.CanTrack ("AnimFinished"))
				SceneEventBroadcaster.AnimFinishedEvent += On_AnimFinishedEvent;
			if (checklist.CanTrack ("VideoStarted"))
				SceneEventBroadcaster.VideoStartedEvent += On_VideoStartedEvent;
			if (checklist.CanTrack ("VideoWatched"))
				SceneEventBroadcaster.VideoFinishedEvent += On_VideoFinishedEvent;
			if (checklist.CanTrack ("PanoOpened"))
				SceneEventBroadcaster.PanoShownEvent += On_PanoShownEvent;
			if (checklist.CanTrack ("PanoViewed"))
				SceneEventBroadcaster.PanoHiddenEvent += On_PanoHiddenEvent;

			if (checklist.CanTrack ("PhotoSavedToGallery"))
				SceneEventBroadcaster.PhotoSavedToGalleryEvent += On_PhotoSavedToGalleryEvent;
			if (checklist.CanTrack ("GalleryItemDeleted"))
				SceneEventBroadcaster.GalleryItemDeletedEvent += On_GalleryItemDeletedEvent;

			if (checklist.CanTrack ("PhotoCaptured"))
				SceneEventBroadcaster.PhotoCapturedEvent += On_PhotoCapturedEvent;
			if (checklist.CanTrack ("PhotoSavedToCameraRoll"))
				SceneEventBroadcaster.PhotoSavedToCameraRollEvent += On_PhotoSavedToCameraRollEvent;

			if (checklist.CanTrack ("SharePhotoRequested"))
				SceneEventBroadcaster.SharePhotoRequestedEvent += On_SharePhotoRequestedEvent;
			if (checklist.CanTrack ("ShareMessageRequested"))
				SceneEventBroadcaster.ShareMessageRequestedEvent += On_ShareMessageRequestedEvent;
			if (checklist.CanTrack ("ShareURLRequested"))
				SceneEventBroadcaster.ShareURLRequestedEvent += On_ShareURLRequestedEvent;

			if (checklist.CanTrack ("MarkerRecognised"))
				SceneEventBroadcaster.MarkerRecognisedEvent += On_MarkerRecognisedEvent;

			if (checklist.CanTrack ("LoadingPageDownloadStarted"))
				SceneEventBroadcaster.LoadingPageDownloadStartedEvent += On_LoadingPageDownloadStartedEvent;
			if (checklist.CanTrack ("LoadingPageDownloadFailed"))
				SceneEventBroadcaster.LoadingPageDownloadFailedEvent += On_LoadingPageDownloadFailedEvent;
			if (checklist.CanTrack ("LoadingPageDownloaded"))
				SceneEventBroadcaster.LoadingPageDownloadFinishedEvent += On_LoadingPageDownloadedEvent;
			if (checklist.CanTrack ("LandingPageDownloadStarted"))
				SceneEventBroadcaster.LandingPageDownloadStartedEvent += On_LandingPageDownloadStartedEvent;
			if (checklist.CanTrack ("LandingPageDownloadFailed"))
				SceneEventBroadcaster.LandingPageDownloadFailedEvent += On_LandingPageDownloadFailedEvent;
			if (checklist.CanTrack ("LandingPageDownloaded"))
				SceneEventBroadcaster.LandingPageDownloadFinishedEvent += On_LandingPageDownloadedEvent;

			// Custom events are forwarded whatever the checklist says. The event name they carry
			// is not looked up in the checklist.
			SceneEventBroadcaster.CustomAnalyticEvent += On_CustomAnalyticEvent;


			// These navigation handlers are attached after the tracked unload handlers. On an
			// unload, the logger therefore records the unload while the old group or scene is
			// still current, and only then is the field cleared and the state sent again.
			SceneEventBroadcaster.GroupUnloadedEvent += On_Nav_GroupUnloadedEvent;
			SceneEventBroadcaster.GroupUnloadFailedEvent += On_Nav_GroupUnloadFailedEvent;
			SceneEventBroadcaster.SceneUnloadedEvent += On_Nav_SceneUnloadedEvent;
			SceneEventBroadcaster.SceneUnloadFailedEvent += On_Nav_SceneUnloadFailedEvent;
		}

		/// <summary>
		/// Removes every handler that RegisterListeners can add, whatever the checklist allows,
		/// because the checklist decides which ones were actually added. Removing a handler that is
		/// not attached does nothing.
		/// </summary>
		private void UnregisterListeners ()
		{
			SceneEventBroadcaster.SceneLoadedEvent -= On_Nav_SceneLoadedEvent;
			SceneEventBroadcaster.GroupLoadedEvent -= On_Nav_GroupLoadedEvent;

			SceneEventBroadcaster.GroupStartedEvent -= On_GroupStartedEvent;
			SceneEventBroadcaster.GroupFinishedEvent -= On_GroupFinishedEvent;

			SceneEventBroadcaster.SceneStartedEvent -= On_SceneStartedEvent;
			SceneEventBroadcaster.SceneFinishedEvent -= On_SceneFinishedEvent;

			SceneEventBroadcaster.GroupListRequestStartedEvent -= On_GroupListRequestStartedEvent;
			SceneEventBroadcaster.GroupListRequestFailedEvent -= On_GroupListRequestFailedEvent;
			SceneEventBroadcaster.GroupListRequestFinishedEvent -= On_GroupListRequestFinishedEvent;

			SceneEventBroadcaster.GroupSyncSequenceStartedEvent -= On_GroupSyncSequenceStartedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFailedEvent -= On_GroupSyncSequenceFailedEvent;
			SceneEventBroadcaster.GroupSyncSequenceFinishedEvent -= On_GroupSyncSequenceFinishedEvent;

			SceneEventBroadcaster.GroupDownloadStartedEvent -= On_GroupDownloadStartedEvent;
			SceneEventBroadcaster.GroupDownloadFinishedEvent -= On_GroupDownloadFinishedEvent;
			SceneEventBroadcaster.GroupDownloadFailedEvent -= On_GroupDownloadFailedEvent;

			SceneEventBroadcaster.SceneDownloadStartedEvent -= On_SceneDownloadStartedEvent;
			SceneEventBroadcaster.SceneDownloadFinishedEvent -= On_SceneDownloadFinishedEvent;
			SceneEventBroadcaster.SceneDownloadFailedEvent -= On_SceneDownloadFailedEvent;

			SceneEventBroadcaster.GroupLoadedEvent -= On_GroupLoadedEvent;
			SceneEventBroadcaster.GroupLoadStartedEvent -= On_GroupLoadStartedEvent;
			SceneEventBroadcaster.GroupLoadFailedEvent -= On_GroupLoadFailedEvent;
			SceneEventBroadcaster.GroupUnloadedEvent -= On_GroupUnloadedEvent;
			SceneEventBroadcaster.GroupUnloadStartedEvent -= On_GroupUnloadStartedEvent;
			SceneEventBroadcaster.GroupUnloadFailedEvent -= On_GroupUnloadFailedEvent;

			SceneEventBroadcaster.SceneLoadStartedEvent -= On_SceneLoadStartedEvent;
			SceneEventBroadcaster.SceneLoadedEvent -= On_SceneLoadedEvent;
			SceneEventBroadcaster.SceneLoadFailedEvent -= On_SceneLoadFailedEvent;
			SceneEventBroadcaster.SceneUnloadStartedEvent -= On_SceneUnloadStartedEvent;
			SceneEventBroadcaster.SceneUnloadedEvent -= On_SceneUnloadedEvent;
			SceneEventBroadcaster.SceneUnloadFailedEvent -= On_SceneUnloadFailedEvent;

			SceneEventBroadcaster.AppResumedEvent -= On_AppResumedEvent;
			SceneEventBroadcaster.AppPausedEvent -= On_AppPausedEvent;
			SceneEventBroadcaster.URLLaunchRequestedEvent -= On_URLLaunchRequestedEvent;

			SceneEventBroadcaster.AnimStartedEvent -= On_AnimStartedEvent;
			SceneEventBroadcaster.AnimFinishedEvent -= On_AnimFinishedEvent;
			SceneEventBroadcaster.VideoStartedEvent -= On_VideoStartedEvent;
			SceneEventBroadcaster.VideoFinishedEvent -= On_VideoFinishedEvent;
			SceneEventBroadcaster.PanoShownEvent -= On_PanoShownEvent;
			SceneEventBroadcaster.PanoHiddenEvent -= On_PanoHiddenEvent;

			SceneEventBroadcaster.PhotoSavedToGalleryEvent -= On_PhotoSavedToGalleryEvent;
			SceneEventBroadcaster.GalleryItemDeletedEvent -= On_GalleryItemDeletedEvent;

			SceneEventBroadcaster.PhotoCapturedEvent -= On_PhotoCapturedEvent;
			SceneEventBroadcaster.PhotoSavedToCameraRollEvent -= On_PhotoSavedToCameraRollEvent;

			SceneEventBroadcaster.SharePhotoRequestedEvent -= On_SharePhotoRequestedEvent;
			SceneEventBroadcaster.ShareMessageRequestedEvent -= On_ShareMessageRequestedEvent;
			SceneEventBroadcaster.ShareURLRequestedEvent -= On_ShareURLRequestedEvent;

			SceneEventBroadcaster.MarkerRecognisedEvent -= On_MarkerRecognisedEvent;

			SceneEventBroadcaster.LoadingPageDownloadStartedEvent -= On_LoadingPageDownloadStartedEvent;
			SceneEventBroadcaster.LoadingPageDownloadFailedEvent -= On_LoadingPageDownloadFailedEvent;
			SceneEventBroadcaster.LoadingPageDownloadFinishedEvent -= On_LoadingPageDownloadedEvent;
			SceneEventBroadcaster.LandingPageDownloadStartedEvent -= On_LandingPageDownloadStartedEvent;
			SceneEventBroadcaster.LandingPageDownloadFailedEvent -= On_LandingPageDownloadFailedEvent;
			SceneEventBroadcaster.LandingPageDownloadFinishedEvent -= On_LandingPageDownloadedEvent;

			SceneEventBroadcaster.CustomAnalyticEvent -= On_CustomAnalyticEvent;



			// These match the navigation subscriptions that RegisterListeners adds last. Keep the
			// two lists in step.
			SceneEventBroadcaster.GroupUnloadedEvent -= On_Nav_GroupUnloadedEvent;
			SceneEventBroadcaster.GroupUnloadFailedEvent -= On_Nav_GroupUnloadFailedEvent;
			SceneEventBroadcaster.SceneUnloadedEvent -= On_Nav_SceneUnloadedEvent;
			SceneEventBroadcaster.SceneUnloadFailedEvent -= On_Nav_SceneUnloadFailedEvent;
		}

		private void On_GroupStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupStarted (id);
		}
		/// <summary>
		/// The cast truncates toward zero, so 2.9 seconds is logged as 2 and 0.7 as 0. The same
		/// truncation applies to every handler that passes seconds.
		/// </summary>
		private void On_GroupFinishedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.GroupFinished (id, (int)seconds);
		}

		private void On_SceneStartedEvent (string id)
		{
			if (logger != null)
				logger.SceneStarted (id);
		}
		private void On_SceneFinishedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.SceneFinished (id, (int)seconds);
		}

		private void On_GroupListRequestStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupListRequestStarted (id);
		}
		/// <summary>
		/// The error text is dropped, and only the id reaches the logger. Every failure handler
		/// below does the same.
		/// </summary>
		private void On_GroupListRequestFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.GroupListRequestFailed (id);
		}
		private void On_GroupListRequestFinishedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.GroupListRequestFinished (id, (int)seconds);
		}

		private void On_GroupSyncSequenceStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupSyncSeqStarted (id);
		}
		private void On_GroupSyncSequenceFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.GroupSyncSeqFailed (id);
		}
		private void On_GroupSyncSequenceFinishedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.GroupSyncSeqFinished (id, (int)seconds);
		}

		private void On_GroupDownloadStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupDownloadStarted (id);
		}
		private void On_GroupDownloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.GroupDownloadFailed (id);
		}
		/// <summary>
		/// The message from the broadcaster passes through unchanged, along with the truncated
		/// duration.
		/// </summary>
		private void On_GroupDownloadFinishedEvent (string id, string message, float seconds)
		{
			if (logger != null)
				logger.GroupDownloaded (id, message, (int)seconds);
		}

		private void On_SceneDownloadStartedEvent (string id)
		{
			if (logger != null)
				logger.SceneDownloadStarted (id);
		}
		private void On_SceneDownloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.SceneDownloadFailed (id);
		}
		private void On_SceneDownloadFinishedEvent (string id, string message, float seconds)
		{
			if (logger != null)
				logger.SceneDownloaded (id, message, (int)seconds);
		}

		/// <summary>
		/// Runs only when "GroupLoaded" is tracked. The navigation update for the same event
		/// happens separately in On_Nav_GroupLoadedEvent.
		/// </summary>
		private void On_GroupLoadedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.GroupLoaded (id, (int)seconds);
		}
		private void On_GroupLoadStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupLoadStarted (id);
		}
		private void On_GroupLoadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.GroupLoadFailed (id);
		}
		/// <summary>
		/// Runs before On_Nav_GroupUnloadedEvent, so the navigation state at the time of this call
		/// still names the group being unloaded.
		/// </summary>
		private void On_GroupUnloadedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.GroupUnloaded (id, (int)seconds);
		}
		private void On_GroupUnloadStartedEvent (string id)
		{
			if (logger != null)
				logger.GroupUnloadStarted (id);
		}
		private void On_GroupUnloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.GroupUnloadFailed (id);
		}

		private void On_SceneLoadStartedEvent (string id)
		{
			if (logger != null)
				logger.SceneLoadStarted (id);
		}
		private void On_SceneLoadedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.SceneLoaded (id, (int)seconds);
		}
		private void On_SceneLoadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.SceneLoadFailed (id);
		}
		private void On_SceneUnloadStartedEvent (string id)
		{
			if (logger != null)
				logger.SceneUnloadStarted (id);
		}
		/// <summary>
		/// Likewise runs before On_Nav_SceneUnloadedEvent, while currentScene still holds the
		/// unloaded scene's id.
		/// </summary>
		private void On_SceneUnloadedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.SceneUnloaded (id, (int)seconds);
		}
		private void On_SceneUnloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.SceneUnloadFailed (id);
		}


		private void On_LoadingPageDownloadStartedEvent (string id)
		{
			if (logger != null)
				logger.LoadingPageDownloadStarted (id);
		}
		private void On_LoadingPageDownloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.LoadingPageDownloadFailed (id);
		}
		/// <summary>
		/// The broadcaster's event is named LoadingPageDownloadFinishedEvent, while the checklist
		/// key and the logger method say "Downloaded".
		/// </summary>
		private void On_LoadingPageDownloadedEvent (string id, string message, float seconds)
		{
			if (logger != null)
				logger.LoadingPageDownloaded (id, message, (int)seconds);
		}
		private void On_LandingPageDownloadStartedEvent (string id)
		{
			if (logger != null)
				logger.LandingPageDownloadStarted (id);
		}
		private void On_LandingPageDownloadFailedEvent (string id, string error)
		{
			if (logger != null)
				logger.LandingPageDownloadFailed (id);
		}
		private void On_LandingPageDownloadedEvent (string id, string message, float seconds)
		{
			if (logger != null)
				logger.LandingPageDownloaded (id, message, (int)seconds);
		}

		/// <summary>
		/// Pause and resume carry no arguments. The logger receives no id or duration for them.
		/// </summary>
		private void On_AppResumedEvent ()
		{
			if (logger != null)
				logger.AppResumed ();
		}
		private void On_AppPausedEvent ()
		{
			if (logger != null)
				logger.AppPaused ();
		}
		/// <summary>
		/// The URL is passed to the logger unchanged.
		/// </summary>
		private void On_URLLaunchRequestedEvent (string url)
		{
			if (logger != null)
				logger.URLLaunched (url);
		}

		private void On_AnimStartedEvent (string id, string message)
		{
			if (logger != null)
				logger.AnimStarted (id, message);
		}
		private void On_AnimFinishedEvent (string id, string message)
		{
			if (logger != null)
				logger.AnimFinished (id, message);
		}
		private void On_VideoStartedEvent (string id)
		{
			if (logger != null)
				logger.VideoStarted (id);
		}
		/// <summary>
		/// A finished video is logged as watched, with the duration truncated to whole seconds.
		/// </summary>
		private void On_VideoFinishedEvent (string id, float seconds)
		{
			if (logger != null)
				logger.VideoWatched (id, (int)seconds);
		}
		private void On_PanoShownEvent (string id)
		{
			if (logger != null)
				logger.PanoOpened (id);
		}
		/// <summary>
		/// Hiding a pano is logged as PanoViewed, with the time truncated to whole seconds.
		/// </summary>
		private void On_PanoHiddenEvent (string id, float seconds)
		{
			if (logger != null)
				logger.PanoViewed (id, (int)seconds);
		}

		/// <summary>
		/// The id argument is not passed on, because the logger call takes no parameters. The same
		/// holds for GalleryItemDeleted.
		/// </summary>
		private void On_PhotoSavedToGalleryEvent (string id)
		{
			if (logger != null)
				logger.PhotoSavedToGallery ();
		}
		private void On_GalleryItemDeletedEvent (string id)
		{
			if (logger != null)
				logger.GalleryItemDeleted ();
		}

		private void On_PhotoCapturedEvent ()
		{
			if (logger != null)
				logger.PhotoCaptured ();
		}
		private void On_PhotoSavedToCameraRollEvent ()
		{
			if (logger != null)
				logger.PhotoSavedToCameraRoll ();
		}

		private void On_SharePhotoRequestedEvent ()
		{
			if (logger != null)
				logger.SharePhotoRequested ();
		}
		private void On_ShareMessageRequestedEvent ()
		{
			if (logger != null)
				logger.ShareMessageRequested ();
		}
		/// <summary>
		/// The shared URL is passed to the logger unchanged.
		/// </summary>
		private void On_ShareURLRequestedEvent (string url)
		{
			if (logger != null)
				logger.ShareURLRequested (url);
		}

		private void On_MarkerRecognisedEvent (string id)
		{
			if (logger != null)
				logger.MarkerRecognised (id);
		}

		/// <summary>
		/// Name and message reach CustomLog exactly as the broadcaster sent them.
		/// </summary>
		private void On_CustomAnalyticEvent (string eventName, string message)
		{
			if (logger != null)
				logger.CustomLog (eventName, message);
		}



		/// <summary>
		/// The navigation handlers ignore the seconds argument. They only update currentGroup or
		/// currentScene and resend both fields together.
		/// </summary>
		private void On_Nav_SceneLoadedEvent (string id, float seconds)
		{
			currentScene = id;
			UpdateLoggerApp ();
		}
		private void On_Nav_GroupLoadedEvent (string id, float seconds)
		{
			currentGroup = id;
			UpdateLoggerApp ();
		}
		/// <summary>
		/// The unloaded id is not compared with currentScene, so unloading any scene clears it. For
		/// example, with "B" current, an unload of "A" still sets the scene to null.
		/// </summary>
		private void On_Nav_SceneUnloadedEvent (string id, float seconds)
		{
			currentScene = null;
			UpdateLoggerApp ();
		}
		/// <summary>
		/// A failed unload clears the scene just as a successful one does, so the logger stops
		/// reporting a scene whose state is uncertain.
		/// </summary>
		private void On_Nav_SceneUnloadFailedEvent (string id, string error)
		{
			currentScene = null;
			UpdateLoggerApp ();
		}
		/// <summary>
		/// As with scenes, any group unload, whether it fails or succeeds, clears currentGroup
		/// whatever id it carries.
		/// </summary>
		private void On_Nav_GroupUnloadFailedEvent (string id, string error)
		{
			currentGroup = null;
			UpdateLoggerApp ();
		}
		private void On_Nav_GroupUnloadedEvent (string id, float seconds)
		{
			currentGroup = null;
			UpdateLoggerApp ();
		}



		/// <summary>
		/// True exactly when a logger was supplied. This is the same test each forwarding handler
		/// performs inline.
		/// </summary>
		private bool CanLog ()
		{
			return logger != null;
		}

		/// <summary>
		/// Both fields go out together, and either may be null. With group "G1" loaded and no scene
		/// yet, the logger receives ("G1", null). After that group unloads it receives (null,
		/// null).
		/// </summary>
		private void UpdateLoggerApp ()
		{
			if (logger != null)
				logger.SetNavigationState (currentGroup, currentScene);
		}
	}
}
