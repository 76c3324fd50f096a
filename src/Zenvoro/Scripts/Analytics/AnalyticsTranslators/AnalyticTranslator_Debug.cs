using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Analytic translator that spits out Analytics events to Unity's debug log.
	/// This is used for verification of performance and integration and is wired up by subscribers and/or re-broadcast controllers.
	/// </summary>
	public class ZenvoroAnalyticTranslator_Debug : IZenvoroAnalyticTranslator
	{
		/// <summary>
		/// Whether or not the module has successfully started a session with the configured server.
		/// </summary>
		public bool SessionStarted { get; private set; }

		public string ServerURL
		{
			get;
			private set;
		}
		
		public string APIKey
		{
			get;
			private set;
		}
		
		public string Token
		{
			get;
			private set;
		}
		
		public string UserID
		{
			get;
			private set;
		}

		public void LogEvent(string eventName)
		{
			LogEvent(eventName, (Dictionary<string, string>)null);
		} // End of LogEvent

		public void LogEvent(string eventName, string message)
		{
			// The message is stored under the "m" key. The dictionary overload moves it into
			// Message, so any caller parameter named "m" is treated the same way.
			LogEvent(eventName, new Dictionary<string, string>{{ "m", message }});
		} // End of LogEvent

		public void LogEvent(string eventName, Dictionary<string, string> parameters)
		{
			Log log = new Log
			{
				EventName = eventName,
			};

			// Handle assigning a 'message' parameter if it was passed in.
			if (parameters != null)
			{
				// This works on a copy so that removing "m" leaves the caller's dictionary
				// unchanged.
				parameters = new Dictionary<string, string>(parameters);
				if (parameters.ContainsKey("m"))
				{
					log.Message = parameters["m"];
					parameters.Remove("m");
				}

				log.Params = parameters;
			}

			LogEvent(log);
		} // End of LogEvent

		public void LogEvent(ILog log)
		{
			// Build a string that has all the message parameters
			string r = string.Empty;
			// This builds, for example, "event: Jump msg: hi ID: 7", leaving out each empty part.
			r += !string.IsNullOrEmpty(log.EventName) ? "event: " + log.EventName : string.Empty;
			r += !string.IsNullOrEmpty(log.Message) ? " msg: " + log.Message : string.Empty;
			r += !string.IsNullOrEmpty(log.ID) ? " ID: " + log.ID : string.Empty;

			var dic = log.Params;
			// A null dictionary reports "No parameters", while an empty one reports " 0
			// parameters".
			if (dic == null)
			{
				r += " No parameters";
			}
			else
			{
				r += string.Format(" {0} parameters", dic.Count);
				foreach (KeyValuePair<string, string> kvPair in dic)
				{
					// Each parameter goes on its own line, with the key and value separated by a
					// tab.
					r += string.Format("\n{0}\t{1}", kvPair.Key, kvPair.Value);
				} // End of enumerating each log parameter for logging output
			} // End of having actual parameters to output

			this.OutputLog("Logging Event: " + r);

		} // End of LogEvent

		public void SetUserID(string toUserID)
		{
			this.UserID = toUserID;

			this.OutputLog("SetUserID: " + toUserID);
		}

		public void SetApp(string appId, string appTitle)
		{
			this.OutputLog("SetApp: '" + appId + "' '" + appTitle + "'");
		} // End of SetApp

		public void StartSession(string apiKey, string serverUrl, string token)
		{
			// The session is only marked locally. No server is contacted, so this always succeeds.
			this.SessionStarted = true;

			// Cache variables
			this.APIKey = apiKey;
			this.ServerURL = serverUrl;
			this.Token = token;

			// The key and token never reach the log. Each prints as "***" when present and as
			// empty when null or empty.
			this.OutputLog("StartSession: '" + MaskSecret(apiKey) + "' '" + serverUrl + "' '" + MaskSecret(token) + "'");
		} // End of StartSession

		public void EndSession()
		{
			this.SessionStarted = false;

			this.OutputLog("EndSession");
		} // End of EndSession

		private static string MaskSecret(string secret)
		{
			return string.IsNullOrEmpty(secret) ? string.Empty : "***";
		}

		private void OutputLog(string msg)
		{
			Debug.Log(msg);
		}
	} // End of ZenvoroAnalyticTranslator_Debug
}
