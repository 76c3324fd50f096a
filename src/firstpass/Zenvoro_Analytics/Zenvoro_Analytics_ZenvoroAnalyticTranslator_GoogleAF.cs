using eldalio.Operations;
using Zenvoro.Content.Cache;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Simple class that handles the communication between Analytics code and Zenvoro Analytics
	/// </summary>
	public class ZenvoroAnalyticTranslator_Google : IZenvoroAnalyticTranslator {
		/// <summary>
		/// The default key "google" also names the bridge GameObject and its cache directory.
		/// </summary>
		public ZenvoroAnalyticTranslator_Google() : this("google") {

		}

		public ZenvoroAnalyticTranslator_Google(string bridgeKey) {
			BridgeKey = bridgeKey;
			this.analytics = new GoogleAnalytics();
		}

		#region IZenvoroAnalyticTranslator Properties
		public string BridgeKey {
			get;
			private set;
		}
		public bool SessionStarted {
			get {
				return analytics.SessionStarted;
			}
		}
		public string ServerURL {
			get {
				return analytics.ServerURL;
			}
		}

		public string APIKey {
			get {
				return analytics.GoogleAnalyticsID;
			}
		}

		/// <summary>
		/// Although Google Analytics doesn't require a token like this, I am including this to follow the IZenvoroAnalyticTranslator pattern.
		/// This is currently used to contain the application version (GA Documentation refers to it as "tv", current version "5.2.1")
		/// This is set when "StartSession" is called.
		/// </summary>
		public string Token {
			get;
			private set;
		}

		/// <summary>
		/// The tracking ID is used as a part of every request sent to Google Analytics. Google uses this value to identify a user.
		/// For more information, see <a href="https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters#cid" >here.</a>
		/// </summary>
		public string UserID {
			get {
				return analytics.UserID;
			}
		}

		/// <summary>
		/// A function that, when invoked, provides a WebBridge to communicate with caching html requests.
		/// </summary>
		private WebBridgeFactoryDelegate WebFactoryFunc {
			get {
				if(cachedWebFactoryFunc == null) {
					// A WWWBridge is the default when SetWebFactoryFunc has not supplied a
					// factory.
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
		/// Set when SetCustomUserAgentString is called. Used when attempting to upload a Google Analytics log.
		/// </summary>
		private string CustomUserAgentString {
			get {
				if(cachedCustomUserAgentString == null) {
					// An empty string means GoogleUploadOp adds no User-Agent header.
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
		/// The zenvoro bridge responsible for handling all of this objects logs.
		/// </summary>
		private IAnalyticBridge LogBridge {
			get {
				if(cachedLogBridge == null) {
					// The bridge is resolved on first use and may create a GameObject. If two
					// translators use the same key, they share the bridge, and the one that binds
					// last sets its upload factory.
					cachedLogBridge = AnalyticBridgeManager.SharedInstance.GetOrNewBridge(BridgeKey);
					cachedLogBridge.UploadingEnabled = true;
					// FindNewUploadOp returns null until a factory is set, so nothing uploads
					// before this point.
					cachedLogBridge.UploadOpFactoryFunc = GetUploadOp;
				}
				return cachedLogBridge;
			}
		}
		private IAnalyticBridge cachedLogBridge;

		/// <summary>
		/// The reference to the google analytics logic wrapper
		/// </summary>
		private GoogleAnalytics analytics;

		#region IZenvoroAnalyticTranslator
		/// <summary>
		/// Start a session for Google Analytics. If any information fails to be provided it does nothing, check the logs.
		/// valid parameters are documented here (https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters#an)
		/// Tip: <a href="https://developers.google.com/analytics/devguides/collection/protocol/v1/validating-hits">Validating your Hits</a>
		/// Token Correlation: tv
		/// </summary>
		/// <param name="apiKey">Google Analytics API key in the form "UA-00000000-0"</param>
		/// <param name="serverUrl">In the form http://{subdomain}.google.com/{serviceName}</param>
		/// <param name="token">Used to represent the version of the application: "5.2.1"</param>
		public void StartSession(string apiKey, string serverUrl, string token) {
			// The token is only stored here and is not passed to the analytics wrapper.
			Token = token;
			analytics.StartSession(apiKey, serverUrl);
		}

		/// <summary>
		/// Log a google event with no attached message. See LogEvent(ILog log)
		/// </summary>
		public void LogEvent(string eventName) {
			LogEvent(new Log("id", eventName));
		}

		/// <summary>
		/// Log a google event with the given message attached. See LogEvent(ILog log)
		/// </summary>
		public void LogEvent(string eventName, string message) {
			LogEvent(new Log("id", eventName, message));
		}

		/// <summary>
		/// Log a google event with the given parameters. See LogEvent(ILog log)
		/// </summary>
		public void LogEvent(string eventName, Dictionary<string, string> withParameters) {
			string message = null;
			// "m" becomes the message and is removed from the caller's own dictionary, which is
			// then attached as the log's Params.
			if(withParameters != null && withParameters.ContainsKey("m")) {
				message = withParameters["m"];
				withParameters.Remove("m");
			}

			var log = new Log("id", eventName, message);
			log.Params = withParameters;
			LogEvent(log);
		}

		/// <summary>
		/// Log a google event using the given log.
		/// valid parameters are documented here (https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters).
		/// Tip: <a href="https://developers.google.com/analytics/devguides/collection/protocol/v1/validating-hits">Validating your Hits</a>
		/// </summary>
		public void LogEvent(ILog log) {
			// ParseLog runs first, so ga_url reflects the session state at the time of logging,
			// not at upload time.
			ParseLog(ref log);
			LogBridge.Log(log);
		}

		/// <summary>
		/// Set the tracking ID: "The tracking ID is used as a part of every request sent to Google Analytics. Google uses this value to identify a user."
		/// Documentation reference: <a href="https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters#cid">Here</a>
		/// Token Correlation: cid
		/// </summary>
		/// <param name="toID">Tracking ID</param>
		public void SetUserID(string toID) {
			analytics.SetUserID(toID);
		}

		/// <summary>
		/// Set the page path and add it to the next event to be logged.
		/// </summary>
		/// <param name="pageTitle">Used for reporting the event name in GA</param>
		/// <param name="pagePath">Documentation defines: "This should be a full URL (for example http://foo.com/home?a=b) or, for mobile apps, a virtual path referring to an application screen (for example /<path>)."
		public void SetPage(string pageTitle, string pagePath) {
			analytics.SetPage(pageTitle, pagePath);
		}

		/// <summary>
		/// End the google analytics session. Correlates to the Google Analytics parameter:
		/// "A value that indicates the beginning or end of a session visit. The value "start" indicates the beginning of a session." (https://developers.google.com/analytics/devguides/collection/protocol/v1/parameters#sc)
		/// When a session is ended, no logs with the "start" value shall be logged until the session is up again.
		/// Token Correlation: sc = "end"
		/// </summary>
		public void EndSession() {
			analytics.EndSession();
		}

		/// <summary>
		/// Set the custom user agent string that will be provided when uploading logs.
		/// Token Correlation: ua
		/// </summary>
		/// <param name="str">User agent string</param>
		public void SetCustomUserAgentString(string str) {
			CustomUserAgentString = str;
		}

		/// <summary>
		/// Sets the function that will be called when attempting to instanciate a web bridge.
		/// </summary>
		/// <param name="factoryFunc">Factory function that returns an ICachedWebBridge</param>
		public void SetWebFactoryFunc(WebBridgeFactoryDelegate factoryFunc) {
			WebFactoryFunc = factoryFunc;
		}
		#endregion

		/// <summary>
		/// Prepares the given log for being bridged to analytics.
		/// </summary>
		private void ParseLog(ref ILog log) {
			if(string.IsNullOrEmpty(log.ID)) {
				// logNumber counts every log, including those that already have an ID. For
				// example, the third log in a run gets "2" if its ID is empty.
				log.ID = logNumber.ToString();
			}
			logNumber++;

			string generatedGoogleAnalyticsUrl = analytics.GenAnalyticURL(log);
			// The URL is stored on the log, so GoogleUploadOp sends it as is.
			log["ga_url"] = generatedGoogleAnalyticsUrl;
		}

		/// <summary>
		/// Creates a function that is passed to the Analytic bridge that informs it of the steps to upload the given log.
		/// </summary>
		private IAnalyticUploadOp GetUploadOp(ILog forLog) {
			// The factory and user agent in effect now are captured into the op. Later changes
			// affect only ops created afterwards.
			return new GoogleUploadOp(forLog, analytics, WebFactoryFunc, CustomUserAgentString);
		}

		internal class GoogleUploadOp : AnalyticUploadOp {
			private ILog log;
			public override ILog Log { get { return log; } }
			private GoogleAnalytics googleAnalytics;
			private WebBridgeFactoryDelegate webFactoryFunc;
			private string customUserAgentStr;

			public GoogleUploadOp(ILog log, GoogleAnalytics analytics, WebBridgeFactoryDelegate webFactoryFunc, string customUserAgentStr) {
				this.log = log;
				this.googleAnalytics = analytics;
				this.webFactoryFunc = webFactoryFunc;
				this.customUserAgentStr = customUserAgentStr;

				// An iterator body does not run until it is stepped, so the exceptions in
				// UploadLogic appear only during Update.
				curOp = UploadLogic();
			}

			private IEnumerator UploadLogic() {
				if(log == null) {
					throw new Exception("No log provided to upload");
				}

				string preGeneratedURL = null;
				// A URL is generated only when ga_url is missing or empty.
				if(log.Params != null && log.Params.ContainsKey("ga_url")) {
					preGeneratedURL = log.Params["ga_url"];
				}

				string uploadURL;
				if(!string.IsNullOrEmpty(preGeneratedURL)) {
					uploadURL = preGeneratedURL;
				} else {
					if(googleAnalytics == null) {
						throw new Exception("Unable to generate analytics url, please ensure a ref to GoogleAnalytics");
					}

					uploadURL = googleAnalytics.GenAnalyticURL(log);

					if(string.IsNullOrEmpty(uploadURL)) {
						throw new Exception("Unable to generate analytics url.");
					}
				}

				if(webFactoryFunc == null) {
					throw new Exception("No web factory function provided.");
				}

				var www = webFactoryFunc();
				// When the factory returns null, no request is sent, and the op finishes without
				// an exception.
				if(www != null) {
					var customHeaders = new Dictionary<string, string>();
					// Asks the server to close the connection after its response.
					customHeaders["Connection"] = "CLOSE";

					if(!string.IsNullOrEmpty(customUserAgentStr)) {
						customHeaders["User-Agent"] = customUserAgentStr;
					}

					www.Start(uploadURL, null, customHeaders);
					while(!www.IsDone) {
						// One step per frame, because Update calls MoveNext once per op each
						// frame.
						yield return www.Progress;
					}
				}

				if(www != null && !string.IsNullOrEmpty(www.Error)) {
					// A plain Exception gives no ErrCode, so Update keeps the entry for a retry.
					throw new Exception("Failed to upload: " + log.ID + ": " + www.Error);
				}
			}
		}
	}
}
