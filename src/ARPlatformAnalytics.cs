/*
 * Keeps one analytics listener per config, in two groups (client and belmevel), behind a lazily
 * created shared instance. InitLoggers stops and replaces every listener and stores the given
 * configs in PlayerPrefs, so GetPrevious...AnalyticConfigs can return them at the next start; the
 * Default methods build a single "Debug" config for when nothing was stored. StartSession must
 * follow InitLoggers, because it starts only the listeners InitLoggers built and records each
 * logger's fallback user ID. SendLog, SetUserID and SetUserProperty fan out over whatever
 * listeners are current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenvoro.Analytics;

namespace Zenvoro.Content.ARP {
	/// <summary>
	/// The app's analytics: one logger and listener per client and Belmevel config, the configs kept for the next start.
	/// </summary>
	public class ARPlatformAnalytics {
		private const string ClientConfigsKey = "ARPAnalytics.ClientConfigs";
		private const string BelmevelConfigsKey = "ARPAnalytics.BelmevelConfigs";

		/// <summary>
		/// Created on the first SharedInstance read and never replaced afterwards.
		/// </summary>
		private static ARPlatformAnalytics sharedInstance;

		/// <summary>
		/// Filled only by InitLoggers, with the client configs first and the belmevel ones after,
		/// in array order.
		/// </summary>
		private List<AnalyticListener> listeners = new List<AnalyticListener>();

		public static ARPlatformAnalytics SharedInstance {
			get {
				if (sharedInstance == null) {
					sharedInstance = new ARPlatformAnalytics();
				}
				return sharedInstance;
			}
		}

		/// <summary>
		/// Raised at the end of StartSession, once every listener has started and has its fallback
		/// user ID.
		/// </summary>
		public event Action SessionStarted;

		#region configs

		public AnalyticsConfig[] GetPreviousClientAnalyticConfigs() {
			return LoadConfigs(ClientConfigsKey);
		}

		public AnalyticsConfig[] GetPreviousBelmevelAnalyticConfigs() {
			return LoadConfigs(BelmevelConfigsKey);
		}

		/// <summary>
		/// Provider "Debug" is lowercased to "debug" in AddListeners, so these defaults get the
		/// debug translator.
		/// </summary>
		public AnalyticsConfig[] GetDefaultClientAnalyticConfigs(bool withChecklist) {
			return new AnalyticsConfig[] { DefaultConfig("Client", withChecklist ? GetDefaultClientAnalyticChecklist() : null) };
		}

		public AnalyticsConfig[] GetDefaultBelmevelAnalyticConfigs(bool withChecklist) {
			return new AnalyticsConfig[] { DefaultConfig("Belmevel", withChecklist ? GetDefaultBelmevelAnalyticChecklist() : null) };
		}

		/// <summary>
		/// The client checklist allows exactly these event IDs, while the belmevel checklist below
		/// tracks everything through CanTrackAll.
		/// </summary>
		public AnalyticsTrackChecklist GetDefaultClientAnalyticChecklist() {
			AnalyticsTrackChecklist chk = new AnalyticsTrackChecklist();
			chk.SetTrackableIDs(new string[] {
				"GroupStarted", "GroupFinished", "SceneStarted", "SceneFinished", "MarkerRecognised", "URLLaunched",
				"AnimStarted", "AnimFinished", "VideoStarted", "VideoWatched", "PanoOpened", "PanoViewed",
				"PhotoCaptured", "PhotoSavedToCameraRoll", "PhotoSavedToGallery", "GalleryItemDeleted",
				"SharePhotoRequested", "ShareMessageRequested", "ShareURLRequested"
			});
			return chk;
		}

		public AnalyticsTrackChecklist GetDefaultBelmevelAnalyticChecklist() {
			AnalyticsTrackChecklist chk = new AnalyticsTrackChecklist();
			chk.CanTrackAll = true;
			return chk;
		}

		private static AnalyticsConfig DefaultConfig(string name, IAnalyticsTrackChecklist checklist) {
			AnalyticsConfig cfg = new AnalyticsConfig();
			cfg.Provider = "Debug";
			cfg.Name = name;
			cfg.CanUseUserID = true;
			cfg.Checklist = checklist;
			return cfg;
		}

		/// <summary>
		/// Null entries are skipped. A null array, or one holding only nulls, stores an empty JSON
		/// array, which LoadConfigs later reads back as null.
		/// </summary>
		private static void SaveConfigs(string key, IAnalyticsConfig[] cfgs) {
			JSONObject arr = new JSONObject(JSONObject.Type.ARRAY);
			if (cfgs != null) {
				foreach (IAnalyticsConfig cfg in cfgs) {
					if (cfg != null) {
						arr.Add(AnalyticsConfig.ToJSON(cfg));
					}
				}
			}
			PlayerPrefs.SetString(key, arr.ToString());
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Returns null both when the key was never saved and when no entry parses, so callers
		/// cannot tell the two apart. Stored text that is not an array yields no entries.
		/// </summary>
		private static AnalyticsConfig[] LoadConfigs(string key) {
			if (!PlayerPrefs.HasKey(key)) {
				return null;
			}
			JSONObject arr = new JSONObject(PlayerPrefs.GetString(key));
			List<AnalyticsConfig> cfgs = new List<AnalyticsConfig>();
			for (int i = 0; arr.IsArray && i < arr.Count; i++) {
				AnalyticsConfig cfg = AnalyticsConfig.FromJson(arr[i]);
				if (cfg != null) {
					cfgs.Add(cfg);
				}
			}
			return cfgs.Count > 0 ? cfgs.ToArray() : null;
		}

		#endregion

		#region loggers

		/// <summary>
		/// The old listeners are stopped before the list is cleared, so none keeps running
		/// unreferenced. The configs are saved as passed, including ones whose provider has no
		/// translator.
		/// </summary>
		public void InitLoggers(IAnalyticsConfig[] clientCfgs, IAnalyticsConfig[] belmevelCfgs) {
			foreach (AnalyticListener listener in listeners) {
				listener.Stop();
			}
			listeners.Clear();

			AddListeners("client", clientCfgs);
			AddListeners("belmevel", belmevelCfgs);

			SaveConfigs(ClientConfigsKey, clientCfgs);
			SaveConfigs(BelmevelConfigsKey, belmevelCfgs);
		}

		private void AddListeners(string group, IAnalyticsConfig[] cfgs) {
			if (cfgs == null) {
				return;
			}
			for (int i = 0; i < cfgs.Length; i++) {
				IAnalyticsConfig cfg = cfgs[i];
				// A null config or provider becomes "", which matches no translator and is
				// skipped, so cfg.Name below is only read for a non-null config.
				string provider = (cfg == null || cfg.Provider == null) ? string.Empty : cfg.Provider.ToLower();
				// Example: group "client", index 0 and provider "mixpanel" give
				// "client0-mixpanel". The index is the position in the passed array and still
				// counts skipped entries.
				IZenvoroAnalyticTranslator translator = CreateTranslator(provider, string.Format("{0}{1}-{2}", group, i, provider));
				if (translator == null) {
					Debug.LogWarning("Analytics: no translator for provider '" + provider + "'");
					continue;
				}
				listeners.Add(new AnalyticListener(cfg, new AnalyticLogger(cfg.Name, translator)));
			}
		}

		/// <summary>
		/// Expects an already lowercased provider; an unknown one returns null, which the caller
		/// logs as a warning and skips.
		/// </summary>
		private static IZenvoroAnalyticTranslator CreateTranslator(string provider, string bridgeKey) {
			switch (provider) {
			case "mixpanel":
				return new ZenvoroAnalyticTranslator_Mixpanel(bridgeKey);
			case "google":
				return new ZenvoroAnalyticTranslator_Google(bridgeKey);
			case "debug":
				return new ZenvoroAnalyticTranslator_Debug();
			default:
				return null;
			}
		}

		public void StartSession() {
			foreach (AnalyticListener listener in listeners) {
				listener.Start();
				// Captured right after Start, so the ID the logger reports once started becomes
				// the one SetUserID restores when it is given null or empty.
				listener.Logger.FallbackUserID = listener.Logger.GetUserID();
			}

			Action ev = SessionStarted;
			if (ev != null) {
				ev();
			}
		}

		#endregion

		#region logs and user

		public void SendLog(ILog log, string[] toLoggers) {
			if (log == null) {
				return;
			}
			foreach (AnalyticListener listener in listeners) {
				// A null toLoggers sends to every listener; otherwise names are matched against
				// Logger.Name, which AddListeners took from the config's Name.
				if (toLoggers == null || Array.IndexOf(toLoggers, listener.Logger.Name) != -1) {
					// Each matching listener gets its own new Log made from log.
					listener.Logger.CustomLog(new Log(log));
				}
			}
		}

		public void SetUserID(string userID) {
			foreach (AnalyticListener listener in listeners) {
				// Listeners whose config lacks CanUseUserID keep whatever user ID their logger
				// already has.
				if (listener.Config.CanUseUserID == true) {
					listener.Logger.SetUserID(string.IsNullOrEmpty(userID) ? listener.Logger.FallbackUserID : userID);
				}
			}
		}

		public void SetUserProperty(string key, string value, string op) {
			foreach (AnalyticListener listener in listeners) {
				// Unlike SetUserID, this goes to every listener whatever its CanUseUserID.
				listener.Logger.SetUserProperty(key, value, op);
			}
		}

		#endregion
	}
}
