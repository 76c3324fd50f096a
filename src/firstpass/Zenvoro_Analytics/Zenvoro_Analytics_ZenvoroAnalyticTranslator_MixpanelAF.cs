using eldalio.Operations;
using Zenvoro.Content.Cache;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Class that handles the communication between Analytics code and Zenvoro Analytics
	/// </summary>
	public class ZenvoroAnalyticTranslator_Mixpanel : IZenvoroAnalyticTranslator {
		/// <summary>
		/// The default key "mixpanel" also names the bridge GameObject and its cache directory.
		/// </summary>
		public ZenvoroAnalyticTranslator_Mixpanel() : this("mixpanel") {

		}

		public ZenvoroAnalyticTranslator_Mixpanel(string bridgeKey) {
			BridgeKey = bridgeKey;
			this.analytics = new MixpanelAnalytics();
			// This is set here because ApplyDefaultProperties(true) reads the field directly.
			defaultSuperProperties = new Dictionary<string, object>();
		}

		#region IZenvoroAnalyticTranslator Properties
		public string BridgeKey {
			get;
			private set;
		}

		/// <summary>
		/// Not really used, but good to have
		/// </summary>
		public bool SessionStarted {
			get;
			private set;
		}

		/// <summary>
		/// Currently not needed, mixpanel api url is defined in source.
		/// </summary>
		public string ServerURL {
			get;
			private set;
		}

		public string APIKey {
			get {
				return analytics.APIKey;
			}
		}

		/// <summary>
		/// Not used.
		/// </summary>
		public string Token {
			get {
				return analytics.MixpanelToken;
			}
		}

		/// <summary>
		/// Utilized mixpanel 'distinct_id' to correlate a user's logs.
		/// Documentation: <a href="https://mixpanel.com/help/questions/articles/how-do-i-distinguish-users">How do I distinguish users?</a>
		/// </summary>
		public string UserID {
			get {
				return analytics.DistinctID;
			}
		}

		/// <summary>
		/// A function that, when invoked, provides a WebBridge to communicate with caching html requests.
		/// </summary>
		private WebBridgeFactoryDelegate WebFactoryFunc {
			get {
				if(cachedWebFactoryFunc == null) {
					cachedWebFactoryFunc = () => new WWWBridge();
				}
				return cachedWebFactoryFunc;
			}
			set {
				cachedWebFactoryFunc = value;
			}
		}
		private WebBridgeFactoryDelegate cachedWebFactoryFunc;

		/// <summary>
		/// Set when SetCustomUserAgentString is called. Used when attempting to upload a Mixpanel log.
		/// </summary>
		private string CustomUserAgentString {
			get {
				if(cachedCustomUserAgentString == null) {
					cachedCustomUserAgentString = string.Empty;
				}
				return cachedCustomUserAgentString;
			}
			set {
				cachedCustomUserAgentString = value;
			}
		}
		private string cachedCustomUserAgentString;
		#endregion

		/// <summary>
		/// Internal number naming scheme for new logs having no ID.
		/// If not given log id set's it to current log number.
		/// </summary>
		private int logNumber = 0;

		/// <summary>
		/// The zenvoro bridge that handles this translator's logs.
		/// </summary>
		private IAnalyticBridge LogBridge {
			get {
				if(cachedLogBridge == null) {
					cachedLogBridge = AnalyticBridgeManager.SharedInstance.GetOrNewBridge(BridgeKey);
					cachedLogBridge.UploadingEnabled = true;
					cachedLogBridge.UploadOpFactoryFunc = GetUploadOp;
					// Only one Mixpanel upload runs at a time. This overrides the serialized cap
					// on the shared bridge.
					cachedLogBridge.ConcurrentUploadCap = 1;
				}
				return cachedLogBridge;
			}
		}
		private IAnalyticBridge cachedLogBridge;

		/// <summary>
		/// The dictionary containing the default super properties, applied by ApplyDefaultProperties.
		/// </summary>
		public Dictionary<string, object> DefaultSuperProperties {
			get {
				if(defaultSuperProperties == null) {
					defaultSuperProperties = new Dictionary<string, object>();
				}
				return defaultSuperProperties;
			}
			set {
				defaultSuperProperties = value;
			}
		}
		private Dictionary<string, object> defaultSuperProperties;

		/// <summary>
		/// The reference to the Mixpanel logic wrapper.
		/// </summary>
		private MixpanelAnalytics analytics;

		#region IZenvoroAnalyticTranslator Methods
		/// <summary>
		/// Start a session for Mixpanel. It marks the session as started and initializes the Mixpanel wrapper with the api key and project token.
		/// Documentation for how Mixpanel works for finding users: <a href="https://mixpanel.com/help/questions/articles/how-do-i-distinguish-users">How do I distinguish users?</a>
		/// Token Correlation: $mixpanel_token
		/// </summary>
		/// <param name="apiKey">The api key passed to the Mixpanel wrapper.</param>
		/// <param name="serverUrl">This parameter is not utilized for the Mixpanel session.</param>
		/// <param name="token">Used for the project token of the specific Mixpanel instance</param>
		public void StartSession(string apiKey, string serverUrl, string token) {
			SessionStarted = true;
			ServerURL = serverUrl;
			// serverUrl is only kept in ServerURL and is not passed to the wrapper.
			analytics.Init(apiKey, token);			//sets the project token
		}

		/// <summary>
		/// Log a mixpanel event with no attached parameters. See LogEvent(ILog log) for more information on calling mixpanel events.
		/// </summary>
		public void LogEvent(string eventName) {
			LogEvent(new Log("id", eventName));
		}

		/// <summary>
		/// Logs a mixpanel event with a "m" parameter attached. See LogEvent(ILog log).
		/// </summary>
		public void LogEvent(string eventName, string message) {
			LogEvent(new Log("id", eventName, message));
		}

		/// <summary>
		/// Log a mixpanel event with the given parameters. See LogEvent(ILog log).
		/// Documentation: <a href="https://mixpanel.com/help/reference/http#tracking-events">Tracking Events</a>
		/// </summary>
		public void LogEvent(string eventName, Dictionary<string, string> withParameters) {
			string message = null;

			if(withParameters != null && withParameters.ContainsKey("m")) {
				message = withParameters["m"];
				withParameters.Remove("m");
			}

			var log = new Log("id", eventName, message);
			log.Params = withParameters;
			LogEvent(log);
		}

		/// <summary>
		/// Log a mixpanel event using the given log. Parameters are placed into the 'properties' object of the final anlaytics url. 
		/// Documentation: <a href="https://mixpanel.com/help/reference/http#tracking-events">here</a> 
		/// </summary>
		public void LogEvent(ILog log) {
			ParseLog(ref log);
			LogBridge.Log(log);
		}

        /// <summary>
        /// Correlates to the Mixpanel distinct id.
        /// Documentation: <a href="https://mixpanel.com/help/questions/articles/how-do-i-distinguish-users">How do I distinguish users?</a>
        /// </summary>
        public void SetUserID(string toID) {
			analytics.SetDistinctID(toID);
		}

		/// <summary>
		/// Mixpanel logic doesn't really need an "EndSession", all it does is set the SessionStarted variable to false.
		/// </summary>
		public void EndSession() {
			SessionStarted = false;
		}

		/// <summary>
		/// Set the custom user agent string that will be provided when uploading logs..
		/// Token Correlation: $browser
		/// </summary>
		/// <param name="str">User agent string</param>
		public void SetCustomUserAgentString(string str) {
			CustomUserAgentString = str;
		}

		/// <summary>
		/// Sets the function that will be called when attempting to instanciate a web bridge. For Zenvoro the WWW Bridge is default.
		/// </summary>
		/// <param name="factoryFunc">Factory function that returns an ICachedWebBridge</param> 
		public void SetWebFactoryFunc(WebBridgeFactoryDelegate factoryFunc) {
			WebFactoryFunc = factoryFunc;
		}

		#region - Special mixpanel methods
		public void LogProfileUpdate(IMixpanelUpdateInstructions instructions) {
			if(instructions != null) {
				string url = analytics.GenUpdateURL(instructions);
				if(!string.IsNullOrEmpty(url)) {
					// Nothing is logged when instructions is null or the generated URL is empty.
					Log updateLog = new Log();
					updateLog.EventName = "UpdateLog:" + instructions.Operation;
					// Profile updates skip ParseLog, so they get no generated ID and no super
					// properties. MixpanelUploadOp sends this pre-built URL as is.
					updateLog.SetParam("!ma_url", url);
					LogBridge.Log(updateLog);
				}
			}
		}
		#endregion
		#endregion

		private void ParseLog(ref ILog log) {
			//automake into a unique id
			if(string.IsNullOrEmpty(log.ID)) {
				log.ID = logNumber.ToString();
			}
			logNumber++;

			// "l" is renamed to "label" only when "label" is absent. Otherwise both keys are kept.
			if(log.HasParam("l") && !log.HasParam("label")) {
				log.SetParam("label", log["l"]);
				log.RemoveParam("l");
			}

			if(!string.IsNullOrEmpty(analytics.APIKey)) {
				// These keys are added only when the wrapper has a non-empty value.
				log["!ma_apikey"] = analytics.APIKey;
			}

			if(!string.IsNullOrEmpty(analytics.DistinctID)) {
				log["!ma_distinctid"] = analytics.DistinctID;
			}

			Dictionary<string, object> superProps = analytics.SuperProperties;
			if(superProps != null && superProps.Count > 0) {
				foreach(var pair in superProps) {
					// The log's own parameters win. For example, a super property "level" is
					// stored as "!raw:level" with its JSON value, unless the log already has
					// "level" or "!raw:level".
					if(log.HasParam(pair.Key)) {
						continue;
					}

					string modifiedKey = string.Format("!raw:{0}", pair.Key);
					if(log.HasParam(modifiedKey)) {
						continue;
					}
					log[modifiedKey] = analytics.ConvertObjectToJSONVal(pair.Value);
				}
			}

			log["!ma_skipsuperproperties"] = "1";	//flag skip mixpanel super properties as we already added them
		}

		/// <summary>
		/// Creates a function that is passed to the Analytic bridge that informs it of the steps to upload the given log.
		/// </summary>
		private IAnalyticUploadOp GetUploadOp(ILog forLog) {
			return new MixpanelUploadOp(forLog, analytics, WebFactoryFunc, CustomUserAgentString);
		}

		public void ApplyDefaultProperties() {
			ApplyDefaultProperties(false);
		}

		/// <summary>
		/// With append false, the wrapper's SuperProperties are assigned from
		/// DefaultSuperProperties. With append true, each default is set individually, and existing
		/// keys that have no default are kept.
		/// </summary>
		public void ApplyDefaultProperties(bool append) {
			if(append) {
				foreach(var pair in defaultSuperProperties) {
					analytics.SetSuperProperty(pair.Key, pair.Value);
				}
			} else {
				analytics.SuperProperties = DefaultSuperProperties;
			}
		}

		public Dictionary<string, object> GetCurrentSuperProperties() {
			return analytics.SuperProperties;
		}

		public bool HasSuperProperty(string key) {
			return analytics.HasSuperProperty(key);
		}

		public object GetSuperProperty(string key) {
			return analytics.GetSuperProperty(key);
		}

		public void SetSuperProperty(string key, object val) {
			analytics.SetSuperProperty(key, val);
		}

		public bool RemoveSuperProperty(string key) {
			return analytics.RemoveSuperProperty(key);
		}

		public void ClearSuperProperties() {
			analytics.ClearSuperProperties();
		}

		internal class MixpanelUploadOp : AnalyticUploadOp {
			private ILog log;
			public override ILog Log { get { return log; } }
			private MixpanelAnalytics analytics;
			private WebBridgeFactoryDelegate webFactoryFunc;
			private string customUserAgentStr;

			public MixpanelUploadOp(ILog log, MixpanelAnalytics analytics, WebBridgeFactoryDelegate webFactoryFunc, string customUserAgentStr) {
				this.log = log;
				this.analytics = analytics;
				this.webFactoryFunc = webFactoryFunc;
				this.customUserAgentStr = customUserAgentStr;

				curOp = UploadLogic();
			}

			/// <summary>
			/// Contains the logic for uploading a mixpanel log.
			/// </summary>
			private IEnumerator UploadLogic() {
				if(log == null) {
					throw new Exception("No log provided to upload");
				}

				string preGeneratedURL = null;
				// LogProfileUpdate sets "!ma_url". Event logs get their URL generated below, at
				// upload time, from the params stored when they were logged.
				if(log.Params != null && log.Params.ContainsKey("!ma_url")) {
					preGeneratedURL = log.Params["!ma_url"];
				}

				string uploadURL;
				if(!string.IsNullOrEmpty(preGeneratedURL)) {
					uploadURL = preGeneratedURL;
				} else {
					if(analytics == null) {
						throw new Exception("Unable to generate analytics url, please ensure a ref to MixpanelAnalytics");
					}

					uploadURL = analytics.GenAnalyticURL(log);

					if(string.IsNullOrEmpty(uploadURL)) {
						throw new Exception("Unable to generate analytics url.");
					}
				}

				if(webFactoryFunc == null) {
					throw new Exception("No web factory function provided.");
				}

				var www = webFactoryFunc();
				if(www != null) {

					var customHeaders = new Dictionary<string, string>();
					customHeaders["Connection"] = "CLOSE";

					if(!string.IsNullOrEmpty(customUserAgentStr)) {
						customHeaders["User-Agent"] = customUserAgentStr;
					}

					www.Start(uploadURL, null, customHeaders);

					while(!www.IsDone) {
						yield return www.Progress;
					}
				}

				if(www != null && !string.IsNullOrEmpty(www.Error)) {
					throw new Exception("Failed to upload: " + log.ID + ": " + www.Error);
				}

				//Had to do it, mixpanel is completely odd about error responses.
				if(www != null && www.Text != "1") {
					//1 corresponds to all is well
					throw new AnalyticUploadException("Failed to upload: " + log.ID + ": mixpanel server rejected", AnalyticUploadException.ErrType.InvalidData);
				}
			}
		}
	}
}
