/*
 * Lists the calls for a session-based analytics service. A session starts with an API key and is
 * ended with EndSession. Events can be logged as timed and later closed by name through
 * EndTimedEvent, with or without parameters. The service also sets age, gender and user ID,
 * toggles session reports on close and pause, and returns device info.
 */
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Analytic interface.
	/// </summary>
	public interface ZenvoroAnalyticInterface
	{
		#region === Methods ===

		void StartSession(string apiKey);
		void EndSession();

		void LogEvent(string eventName, bool isTimed);
		void logEventWithParameters(string eventName, Dictionary<string, string> parameters, bool isTimed);

		void EndTimedEvent(string eventName);
		void EndTimedEvent(string eventName, Dictionary<string, string> parameters);

		void SetAge(int age);
		void SetGender(string gender);
		void SetUserId(string userID);

		void SetSessionReportsOnCloseEnabled(bool sendSessionReportsOnClose);
		void SetSessionReportsOnPauseEnabled(bool setSessionReportsOnPauseEnabled);

		ZenvoroAnalyticDeviceInfo GetDeviceInfo();

		#endregion
	}
}
