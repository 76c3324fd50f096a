/*
 * Describes an analytics session opened by StartSession with an API key, server URL and token, and
 * closed by EndSession. Events are logged by name, by name and message, with a string parameter
 * map, or as a whole ILog.
 */
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	public interface IZenvoroAnalyticTranslator
	{
		#region === Get/Set Fields ===

		bool SessionStarted
		{
			get;
		}

		string ServerURL
		{
			get;
		}

		string APIKey
		{
			get;
		}

		string Token
		{
			get;
		}

		string UserID
		{
			get;
		}

		#endregion

		#region === Methods ===

		void StartSession(string apiKey, string serverUrl, string token);
		void EndSession();

		void SetUserID(string toID);

		void LogEvent(string eventName);
		void LogEvent(string eventName, string message);
		void LogEvent(string eventName, Dictionary<string, string> withParameters);

		void LogEvent(ILog log);
		#endregion
	}
}
