/*
 * Relays client analytics through static events and builds tracking-GIF request URLs for Google
 * Analytics. ZenvoroAnalytics does no sending itself: its LogEvent overloads funnel into
 * PerformLogEvent, which puts the message into the parameters under "m" and hands each subscriber
 * its own copy, while StartSession and EndSession only raise their events.
 * ZenvoroAnalyticDeviceInfo reads device facts from Unity's SystemInfo and Application.
 * GoogleAnalytics keeps per-session state and cookie values persisted in PlayerPrefs, and
 * StartSession must run before any URL is generated because it builds the shared query parameters
 * that every request copies.
 */
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Analytics tools for recording events from a client device.
	/// </summary>
	public class ZenvoroAnalytics {

		#region Analytics events

		/// <summary>
		/// Delegate for analytic logging event, when a log event is generated.
		/// </summary>
		public delegate void LogEventDelegate( string eventName, Dictionary<String, String> withParams );
		/// <summary>
		/// Invoked one subscriber at a time by BroadcastLogEvent so that each gets a separate
		/// dictionary.
		/// </summary>
		private static LogEventDelegate internalLogEventDelegate;
		/// <summary>
		/// Delegate for analytic logging event, when the anlaytic session starts.
		/// </summary>
		public delegate void StartSessionDelegate(  );
		private static StartSessionDelegate internalStartSessionEvent;
		/// <summary>
		/// Delegate for analytic logging event, when the anlaytic session ends.
		/// </summary>
		public delegate void EndSessionDelegate(  );
		private static EndSessionDelegate internalEndSessionEvent;

		/// <summary>
		/// Event handler relayed to all types that serialize data on analytic log events.
		/// </summary>
		public static event LogEventDelegate AnalyticsLogEvent { 
			add{ internalLogEventDelegate += value; } 
			remove{ internalLogEventDelegate -= value; } 
		}
		/// <summary>
		/// Event handler relayed to all tpes that serialize data on analyt session start event.
		/// </summary>
		public static event StartSessionDelegate AnalyticsStartSessionEvent { 
			// Subscription changes lock on the ZenvoroAnalytics type object.
			add{ lock(typeof(ZenvoroAnalytics)){ internalStartSessionEvent += value; } } 
			remove { lock(typeof(ZenvoroAnalytics)){ internalStartSessionEvent -= value; }}
		}
		/// <summary>
		/// Event handler relayed to all types that serialize data on analytic session end event.
		/// </summary>
		public static event EndSessionDelegate AnalyticsEndSessionEvent { 
			add { lock(typeof(ZenvoroAnalytics)){ internalEndSessionEvent += value; }} 
			remove {lock(typeof(ZenvoroAnalytics)){ internalEndSessionEvent -= value; }}
		}

		#endregion

		/// <summary>
		/// Logs an event with the initialized ZenvoroAnalytics tracker.
		/// </summary>
		/// <param name='eventName'>The name of the event.</param>
		public static void LogEvent( string eventName ) {
            // The cast picks the (string, string) overload; a bare null would be ambiguous with
            // the dictionary overload.
            LogEvent( eventName, (string)null );
		}
        /// <summary>
        /// Logs an event with a so-called "friendly" messages to go with the event name.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="withMessage"></param>
        public static void LogEvent(string eventName, string withMessage)
        {
            LogEvent(eventName, withMessage, null);
        }

		/// <summary>
		/// Logs the event, with a set of name,value pairs to go with the event.
		/// </summary>
        /// <param name="eventName"></param>
        /// <param name="withParams"></param>
        public static void LogEvent(  string eventName, Dictionary<String,String> withParams ) {
            LogEvent( eventName, null, withParams );
		}
        
        /// <summary>
        /// Logs the event, with a message and a set of name,value pairs to go with the event.
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="withMessage"></param>
        /// <param name="withParams"></param>
        public static void LogEvent(  string eventName, string withMessage, Dictionary<String,String> withParams )
        {
            PerformLogEvent(eventName, withMessage, withParams);
			
		}

		/// <summary>
		/// Raise the session start.
		/// </summary>
		public static void StartSession() {
			BroadcastStartSessionEvent();
		}

		/// <summary>
		/// Raise the session end event.
		/// </summary>
		public static void EndSession() {
			BroadcastEndSessionEvent();
		}

        private static void PerformLogEvent(string eventName, string withMessage,
                                    Dictionary<String, String> withParams)
        {
            // A null dictionary becomes an empty one so the message can still be added; a non-null
            // dictionary is the caller's own object and gains the "m" entry itself.
            if (withParams == null) withParams = new Dictionary<string, string>();

            // A null or empty message leaves any existing "m" untouched; otherwise it replaces it.
            // Example: parameters {m: "a"} with message "b" are broadcast as {m: "b"}.
            if (!String.IsNullOrEmpty(withMessage))
            {
                if (!withParams.ContainsKey("m")) withParams.Add("m", withMessage);
                else withParams["m"] = withMessage;
            }

            BroadcastLogEvent(eventName, withParams);
        }
		#region private methods
		static void BroadcastLogEvent( string eventName, Dictionary<String, String> withParams ) {
			if( internalLogEventDelegate != null ) {
				// Each subscriber is called through DynamicInvoke with a fresh copy of the
				// parameters, so changes one handler makes are not seen by the next. An exception
				// from a handler comes back wrapped in TargetInvocationException and ends the
				// loop, so later handlers are not called.
				var dels = internalLogEventDelegate.GetInvocationList();
				foreach( var del in dels )
					del.DynamicInvoke( eventName, new Dictionary<String, String>(withParams) );
			}
		}
		static void BroadcastStartSessionEvent(  ) {
			if( internalStartSessionEvent != null )
				internalStartSessionEvent(  );
		}
		static void BroadcastEndSessionEvent(  ) {
			if( internalEndSessionEvent != null )
				internalEndSessionEvent(  );
		}
		#endregion
	}
	
	/// <summary>
	/// Platform device info struct.
	/// </summary>
	public struct ZenvoroAnalyticDeviceInfo
		{
		
	/// <summary>
	/// Callback type for retrieving the device info
	/// </summary>
		public delegate ZenvoroAnalyticDeviceInfo GetDeviceInfoMethod();
		
		/// <summary>
		/// Gets the standard device info.
		/// </summary>
		/// <value>
		/// The standard device info.
		/// </value>
		public static ZenvoroAnalyticDeviceInfo StandardDeviceInfo {
			// UniqueID is left blank here; GoogleAnalytics.GetDeviceInfo fills it with the stored
			// install GUID.
			get {
				return new ZenvoroAnalyticDeviceInfo {
					UniqueID = "",
					Platform = DevicePlatform,
					Model = DeviceModel,
					Generation = DeviceGeneration,
					OS = DeviceOS
				};
			}
		}
		
		public string UniqueID;
		public string Platform;
		public string Model;
		public string Generation;
		public string OS;
		
		/// <summary>
		/// Gets the device platform.
		/// </summary>
		/// <value>
		/// The device platform.
		/// </value>
		public static string DevicePlatform {
			get {
				return Application.platform.ToString();
			}
		}
		/// <summary>
		/// Gets the device model.
		/// </summary>
		/// <value>
		/// The device model.
		/// </value>
		public static string DeviceModel {
			get {
				return SystemInfo.deviceModel;
			}
		}
		
		/// <summary>
		/// Gets the device generation.
		/// </summary>
		/// <value>
		/// The device generation.
		/// </value>
		public static string DeviceGeneration {
			get {
				// Always empty; no generation is read from the device.
				return string.Empty;
			}	
		}
		
		/// <summary>
		/// Gets the device os.
		/// </summary>
		/// <value>
		/// The device os.
		/// </value>
		public static string DeviceOS {
									
			get {
				return SystemInfo.operatingSystem;
			}
		}
		
		/// <summary>
		/// Gets the total memory.
		/// </summary>
		/// <value>
		/// The total memory.
		/// </value>
		public static int TotalMemory {
			get {
				return SystemInfo.systemMemorySize;
			}
		}
		
		/// <summary>
		/// Gets the total used memory.
		/// </summary>
		/// <value>
		/// The total used memory.
		/// </value>
		public static long TotalUsedMemory {
			get {
				// Bytes currently counted on the managed heap, measured without forcing a
				// collection.
				return GC.GetTotalMemory(false);
			}
		}
		
		/// <summary>
		/// Gets the processor count.
		/// </summary>
		/// <value>
		/// The processor count.
		/// </value>
		public static int ProcessorCount {
			get {
				return SystemInfo.processorCount;
			}
		}
		
		/// <summary>
		/// Gets the type of the processor.
		/// </summary>
		/// <value>
		/// The type of the processor.
		/// </value>
		public static string ProcessorType {
			get {
				return SystemInfo.processorType;
			}
		}
		
		/// <summary>
		/// Gets the shader level.
		/// </summary>
		/// <value>
		/// The shader level.
		/// </value>
		public static int ShaderLevel {
			get {
				return SystemInfo.graphicsShaderLevel;
			}
		}
		
		/// <summary>
		/// Gets a value indicating whether this instance supports shadows.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance supports shadows; otherwise, <c>false</c>.
		/// </value>
		public static bool SupportShadows {
			get {
				return SystemInfo.supportsShadows;
			}
		}
	}

    /// <summary>
    /// Builds tracking requests as GET URLs with query parameters and returns them without sending
    /// anything. Session state set by StartSession feeds every request.
    /// </summary>
    public class GoogleAnalytics 
    {
		public bool SessionStarted {
			// A session counts as started while a server URL is stored; EndSession clears it. The
			// stored URL only feeds the cookie hash, while requests always go to
			// GoogleAnalyticsGifPath.
			get { return !String.IsNullOrEmpty(url); }
		}

		#region Public interface

        public string ServerURL {
            get { return url; }
        }
		public string GoogleAnalyticsID{ get { return googleAnalyticsID;}}
		public string UserID {get{ return userID; }}

        public string PageTitle { get; private set; }
        public string PagePath { get; private set; }

        public string GenAnalyticURL(string eventName)
        {
            return GenAnalyticURL(eventName, null);
        }

        /// <summary>
        /// Parameters are read by key: "m" message, "l" label, "v" value, and "a" as both page
        /// title and page path.
        /// </summary>
        public string GenAnalyticURL(string eventName, Dictionary<string, string> parameters)
        {
            Hashtable genTable = GenerateEventHashTable(eventName, parameters);
            string extURL = BuildAnalyticsURLExtension(genTable);
            string gifURL = GoogleAnalyticsGifPath + extURL;

            return gifURL;
        }

        /// <summary>
        /// Always tagged as an "event" request; a null ILog yields an empty string.
        /// </summary>
        public string GenAnalyticURL( ILog forLog) 
        {
            return GenerateAnalyticURL(forLog, "event");
        }

        public void SetPage(string pageTitle, string pagePath)
        {
            this.PageTitle = pageTitle;
            this.PagePath = pagePath;
        }

        /// <summary>
        /// The page is kept for later requests as well; this request is built with no utmt entry.
        /// </summary>
        public string NavigatePage(ILog log, string pageTitle, string pagePath)
        {
            this.SetPage(pageTitle, pagePath);
            return this.GenerateAnalyticURL(log, null);
        }

		#endregion

		#region Private utils
        private string GenerateAnalyticURL(ILog forLog, string requestType = "event")
        {
            if (forLog == null) return String.Empty;

            Hashtable genTable = GenerateEventHashTable(forLog, requestType);

            string extURL = BuildAnalyticsURLExtension(genTable);
            string gifURL = GoogleAnalyticsGifPath + extURL;

            return gifURL;
        }

        /// <summary>
        /// Copies appParams, so StartSession must have run first: the Hashtable copy constructor
        /// throws on null.
        /// </summary>
        private Hashtable GenerateEventHashTable(ILog log, string requestType = "event")
        {
            Hashtable postTable = new Hashtable(appParams);
            string evName = log.EventName;
            string msg = log.Message;
            string label = log.GetParam("l");
            // A null or negative Value is left out of the event string.
            string value = log.Value == null || log.Value < 0 ? null : log.Value.ToString();

            if (String.IsNullOrEmpty(evName)) evName = "Unspecified";
            if (String.IsNullOrEmpty(msg)) msg = "Unspecified";

            // Example: event "Tap", message "Play", label "Btn" and Value 3 give
            // "5(Tap*Play*Btn)(3)"; with no label or value it is "5(Tap*Play)". Empty names and
            // messages become "Unspecified".
            string s1 = "5("; // event type.
            string eName = String.Format("{0}*{1}", evName, msg);
            string s2 = !String.IsNullOrEmpty(label) ? String.Format("*{0})", label) : ")";
            string s3 = !String.IsNullOrEmpty(value) ? String.Format("({0})", value) : String.Empty;
            string utmConstruct = s1 + eName + s2 + s3;
			
			string dtStr = System.Uri.EscapeDataString( !String.IsNullOrEmpty( PageTitle ) ? PageTitle : "UnknownPage" );
			string pStr = System.Uri.EscapeDataString( !String.IsNullOrEmpty( PagePath ) ? PagePath : "UnknownPage" );
			// A new generator seeded from the current tick count cast to int gives the utmn number
			// on each call.
			string rndStr = new System.Random((int)System.DateTime.UtcNow.Ticks).Next().ToString();
            string requestTypeStr = requestType;
			string utmccStr = GenCookie();

			// Only utme, utmdt and utmp are escaped here, because BuildAnalyticsURLExtension
			// writes values exactly as they are.
			postTable["utme"] = System.Uri.EscapeDataString(utmConstruct);
			postTable["utmn"] = rndStr;
			// A null requestType, as passed by NavigatePage, leaves utmt out.
			if (!String.IsNullOrEmpty(requestTypeStr)) postTable["utmt"] = requestTypeStr;
			postTable["utmdt"] = dtStr;
			postTable["utmp"] = pStr;
			postTable["utmcc"] = utmccStr;
			
			return postTable;
		}

        private Hashtable GenerateEventHashTable(string eventName, Dictionary<string, string> parameters)
        {
            Hashtable postTable = new Hashtable(appParams);
            if (parameters == null) parameters = new Dictionary<string, string>();
            string evName = eventName;
            // Missing keys become empty strings and then get the same defaults as the ILog
            // version. Example: event "Tap" with {m: "Play", v: "3"} gives "5(Tap*Play)(3)".
            string msg = !parameters.ContainsKey("m") ? string.Empty : parameters["m"];
            string label = !parameters.ContainsKey("l") ? string.Empty : parameters["l"];
            string value = !parameters.ContainsKey("v") ? string.Empty : parameters["v"]; ;

            if (String.IsNullOrEmpty(evName)) evName = "Unspecified";
            if (String.IsNullOrEmpty(msg)) msg = "Unspecified";

            string s1 = "5("; // event type.
            string eName = String.Format("{0}*{1}", evName, msg);
            string s2 = !String.IsNullOrEmpty(label) ? String.Format("*{0})", label) : ")";
            string s3 = !String.IsNullOrEmpty(value) ? String.Format("({0})", value) : String.Empty;
            string utmConstruct = s1 + eName + s2 + s3;

            // Without "a" both title and path become "UnknownApp"; one value fills both.
            string dtStr = !parameters.ContainsKey("a") ? "UnknownApp" : parameters["a"];
            string rndStr = new System.Random((int)System.DateTime.UtcNow.Ticks).Next().ToString();
            string requestTypeStr = "event"; 
            string utmccStr = GenCookie();

            postTable["utme"] = System.Uri.EscapeDataString(utmConstruct);
            postTable["utmn"] = rndStr;
            postTable["utmt"] = requestTypeStr;
            postTable["utmdt"] = System.Uri.EscapeDataString( dtStr );
            postTable["utmp"] = System.Uri.EscapeDataString( dtStr );
            postTable["utmcc"] = utmccStr;

            return postTable;
        }
		
		/// <summary>
		/// Builds the utmcc value from an __utma and an __utmz cookie, with '=', ';', '+' and '|'
		/// URL-escaped so the whole string fits in one query value.
		/// </summary>
		private string GenCookie()
		{
			var hashCurr = this.HashForGAURL(url);
			var sHashCurr = hashCurr.ToString();
			string cookieUserID = this.HashForGAURL(this.userID).ToString();
			string cookieFSTime = this.CachedFirstSessionTime;
			string cookiePrevSessionTime = this.prevSessionTime;
			string cookieSessionTime = this.currentSessionTime;
			string cookieSessionID = this.sessionID;
			
			// __utma joins the URL hash, user ID hash, first, previous and current session times
			// and session ID with dots. After EndSession the URL is null, so its hash is 1.
			string cookieUTMACookieValStr = string.Format("{0}.{1}.{2}.{3}.{4}.{5}",
				sHashCurr, cookieUserID, cookieFSTime, cookiePrevSessionTime, cookieSessionTime, cookieSessionID);
			
			string cookieUTMZCookieTimesSessionCount = "1";
			string urlSrc = "direct";
			
			string sSourceUrl = "direct";
			
			string urlCampaignType = "none";
			
			// Source, campaign name and medium are fixed, each in parentheses and separated by an
			// escaped '|'.
			string cookieUTMCSRUtmccnUtmcmd = string.Format("{0}{1}{2}{3}{4}", "utmcsr" + WWW.EscapeURL( "=" ) + "(" + urlSrc + ")", WWW.EscapeURL("|"), "utmccn" + WWW.EscapeURL("=") + "(" + sSourceUrl + ")", WWW.EscapeURL("|"), "utmcmd" + WWW.EscapeURL("=") + "(" + urlCampaignType + ")");
			
			// __utmz repeats the URL hash, current session time and session ID, with a fixed
			// session count of 1.
			string cookieUTMZCookieValStr = string.Format("{0}.{1}.{2}.{3}.{4}", sHashCurr, cookieSessionTime, cookieSessionID, cookieUTMZCookieTimesSessionCount, cookieUTMCSRUtmccnUtmcmd);
			
			string cookieUTMACookie = "__utma" + WWW.EscapeURL("=") + cookieUTMACookieValStr + WWW.EscapeURL(";");
			
			string cookieUTMZCookie = "__utmz" + WWW.EscapeURL("=") + cookieUTMZCookieValStr + WWW.EscapeURL(";");
			
			string cookieReturn = cookieUTMACookie + WWW.EscapeURL("+") + cookieUTMZCookie;
			
			return cookieReturn;
		}
		
		/// <summary>
		/// Folds a string into an int, walking from the last character to the first; null or empty
		/// input returns 1.
		/// </summary>
		private Int32 HashForGAURL(string url)
		{
			int g = 1;
            int nonNativeHashResult = 0;

            int shiftedG;
			
            if( !String.IsNullOrEmpty( url ) )
			{
				g = 0;
				for ( int i = url.Length-1; i >= 0; --i)
				{
					int gChar = url[i];
					// Each step shifts the running value left by 6 under the first mask and adds
					// the character plus the character shifted left by 14; if any bits under the
					// second mask are set, those bits shifted down by 21 are XORed in. Example:
					// "a" (97) gives 97 + 1589248 = 1589345, no masked bits are set, result
					// 1589345.
					g = ( g << 6 & 268435455) + gChar + (gChar << 14);
					nonNativeHashResult = g & 0xFE00000; // 266338304
					shiftedG = nonNativeHashResult >> 21;
					g = nonNativeHashResult != 0 ? g ^ shiftedG : g;
				}
            }
			return g;
		}
		
		/// <summary>
		/// Joins key=value pairs with '&amp;'; a null or empty table gives an empty string.
		/// Hashtable order is unspecified, so parameter order can differ between requests.
		/// </summary>
		private string BuildAnalyticsURLExtension( Hashtable fromTable )
		{
			if( fromTable == null || fromTable.Count < 1 ) return string.Empty;

            var pairStrings = new List<String>();
            foreach (var key in fromTable.Keys)
            {
                pairStrings.Add(String.Format("{0}={1}", key, fromTable[key]));
            }
            return String.Join("&", pairStrings.ToArray());
		}

		#region Sessions

		/// <summary>
		/// StartSession overwrites userID with the install GUID, so this must be called afterwards
		/// to keep a different ID.
		/// </summary>
		public void SetUserID (string toUserID) {
			this.userID = toUserID;
		}
		
		public void StartSession(string apiKey, String serverUrl) 
		{
			this.url = serverUrl;
			
			// Order matters: the cached previous time is read before the current time is stored
			// for the next session. On a first run both caches are empty, so the previous time
			// falls back to the first-session time, which is set to now.
			this.currentSessionTime = EpochTime.ToString();
			this.prevSessionTime = CachedPreviousSessionTime;
			CachedPreviousSessionTime = this.currentSessionTime;
			
			var deviceInfo = GetDeviceInfo();
			this.userID = deviceInfo.UniqueID;
			
			// Each session gets a new ID from hashing a fresh GUID.
			this.sessionID = this.HashForGAURL( System.Guid.NewGuid().ToString() ).ToString();

            // Rebuilds appParams, so each session picks up the current key and screen size.
            this.InitGoogleAnalytics(apiKey);
		}
		
		public void EndSession() 
		{
			// Only the URL is cleared; the other session fields and appParams remain until the
			// next StartSession.
			this.url = null;
		}
		
		public ZenvoroAnalyticDeviceInfo GetDeviceInfo() {
			
			var info = ZenvoroAnalyticDeviceInfo.StandardDeviceInfo;
			// The GUID is created and saved on first use and reused on later runs.
			info.UniqueID = this.CachedGoogleAnalyticsGUID;

			return info;
		}
		
		#endregion
		#endregion

		#region Temporary Hashtable
		public GoogleAnalytics()
		{
		}
		
		/// <summary>
		/// Fills the parameters copied into every request; all are literals except the key,
		/// platform, Unity version and screen size, read at call time.
		/// </summary>
		void InitGoogleAnalytics (string apiKey)
		{
			this.googleAnalyticsID = apiKey;
			
			appParams = new Hashtable();
			appParams["utmac"] = this.googleAnalyticsID;
			appParams["utmhn"] = Application.platform.ToString();
			appParams["utmfl"] = Application.unityVersion.ToString();
			appParams["utmsc"] = "24-bit";
			appParams["utmsr"] = string.Format("{0}x{1}", Screen.width, Screen.height );
			appParams["utmwv"] = "4.9.1";
			appParams["utmul"] = "en-us";
			appParams["utmcs"] = "ISO-8859-1";
			appParams["utmcn"] = "1";
		}
		
		#region cached behaviours
		
		/// <summary>
		/// Stores the current time on first read, so the first-session time stays fixed from then
		/// on.
		/// </summary>
		private string CachedFirstSessionTime {
			get {
				if (!PlayerPrefs.HasKey(FirstSessionTimeCacheName)) {
					this.CachedFirstSessionTime = this.EpochTime.ToString();
				}
				return PlayerPrefs.GetString(FirstSessionTimeCacheName);
			}
			set {
				PlayerPrefs.SetString(FirstSessionTimeCacheName, value);
			}
		}
		
		/// <summary>
		/// Falls back to the first-session time when no previous time has been stored yet.
		/// </summary>
		private string CachedPreviousSessionTime {
			get {
				if (!PlayerPrefs.HasKey(PrevSessionTimeCacheName)) {
					this.CachedPreviousSessionTime = this.CachedFirstSessionTime;
				}
				return PlayerPrefs.GetString(PrevSessionTimeCacheName);
			}
			set {
				PlayerPrefs.SetString(PrevSessionTimeCacheName, value);
			}
		}
		
		private string CachedGoogleAnalyticsGUID {
			get {
				
                string guidStoreKey = GUIDCacheName;
                if( !PlayerPrefs.HasKey( guidStoreKey ) )
                {
                    string guid = System.Guid.NewGuid().ToString();
                    PlayerPrefs.SetString(guidStoreKey, guid);
                    // Saved at once, unlike the session-time entries, which are only set with
                    // SetString.
                    PlayerPrefs.Save();
                }
				return PlayerPrefs.GetString(GUIDCacheName);
			}
		}
		#endregion

		#region private constants
		/// <summary>
		/// PlayerPrefs keys, each built from TANGLE_PREFIX and a fixed name.
		/// </summary>
		private const string FirstSessionTimeCacheName       = TANGLE_PREFIX + "FirstSessionTime";
		private const string PrevSessionTimeCacheName        = TANGLE_PREFIX + "PrevSessionTime";
		private const string GUIDCacheName                   = TANGLE_PREFIX + "InstallGUID";
		#endregion

		private string GoogleAnalyticsGifPath                 { get { return "http://www.google-analytics.com/__utm.gif?"; } }
		/// <summary>
		/// Whole seconds since the Unix epoch, measured with local DateTime.Now. Example: a
		/// difference of 1 day, 2 h, 3 min and 4 s gives ((26 × 60 + 3) × 60) + 4 = 93784.
		/// </summary>
		private long EpochTime                                { get { var t = System.DateTime.Now.Subtract (new System.DateTime (1970, 1, 1)); return (((((((t.Days * 24) + t.Hours) * 60) + t.Minutes) * 60) + t.Seconds)); } }
		#endregion
		
		#region private fields
		private string googleAnalyticsID = null;
        private String url;
		private Hashtable appParams;
		
		/// <summary>
		/// Session times are kept as strings of EpochTime seconds so they can go straight into the
		/// cookie.
		/// </summary>
		private string currentSessionTime;
		private string prevSessionTime;
		
		private string userID;	
		private string sessionID;

		private const  string TANGLE_PREFIX                 = "A_GAI.";
        #endregion
    }

}
