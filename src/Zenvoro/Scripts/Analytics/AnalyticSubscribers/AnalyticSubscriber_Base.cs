/*
 * A MonoBehaviour base that routes the static ZenvoroAnalytics events to one translator of type T.
 * The translator is built on first use of Logger. Awake starts a session with the Inspector fields
 * and then subscribes. Enable and disable toggle the subscription. Subclasses add behaviour only
 * through the virtual hooks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Abstract class for all analytic translator subscribers.
	/// </summary>
	public abstract class ZenvoroAnalyticSubscriber<T> : MonoBehaviour where T : IZenvoroAnalyticTranslator, new()
	{
		public string APIKey;
		public string ServerURL;
		public string Token;

		private T loggerImpl = default(T);

		/// <summary>
		/// Returns an instance implementation of the logger provided by a subclass.
		/// </summary>
		public T Logger
		{
			get
			{
				// Builds the translator once and reuses it for every later call.
				if (this.loggerImpl == null)
				{
					this.loggerImpl = (default(T) != null) ? default(T) : new T();
				}

				return loggerImpl;
			}
		}

		#region -- Optional Overrides --
		protected virtual void ParseAnalyticsBroadcastLog(ref string eventName, ref Dictionary<string, string> withParams)
		{
		}

		protected virtual void OnAwakeLogic() { }
		protected virtual void OnDestroyLogic() { }
		protected virtual void OnEnableLogic() { }
		protected virtual void OnDisableLogic() { }
		#endregion

		#region -- Subscription Event Handlers --
		void OnAnalyticLogReceived(string eventName, Dictionary<string, string> withParams)
		{
			// Subclasses can rewrite the event name or swap the parameter dictionary by ref before
			// the translator sees them.
			ParseAnalyticsBroadcastLog(ref eventName, ref withParams);

			this.Logger.LogEvent(eventName, withParams);
		}

		void OnAnalyticStartSession()
		{
			this.Logger.StartSession(APIKey, ServerURL, Token);
		} // End of OnAnalyticStartSession

		void OnAnalyticEndSession()
		{
			this.Logger.EndSession();
		} // End of OnAnalyticEndSession
		#endregion

		#region -- Subscription Wiring --
		void UnSubscribe()
		{
			ZenvoroAnalytics.AnalyticsLogEvent -= this.OnAnalyticLogReceived;
			ZenvoroAnalytics.AnalyticsStartSessionEvent -= this.OnAnalyticStartSession;
			ZenvoroAnalytics.AnalyticsEndSessionEvent -= this.OnAnalyticEndSession;
		} // End of UnSubscribe

		void Subscribe()
		{
			// Awake and OnEnable both subscribe, so detaching first keeps each handler attached
			// once and stops every event from being logged twice.
			UnSubscribe();

			ZenvoroAnalytics.AnalyticsLogEvent += this.OnAnalyticLogReceived;
			ZenvoroAnalytics.AnalyticsStartSessionEvent += this.OnAnalyticStartSession;
			ZenvoroAnalytics.AnalyticsEndSessionEvent += this.OnAnalyticEndSession;	
		} // End of Subscribe
		#endregion
		void Awake()
		{
			// The session starts before subscribing, using the Inspector values that a later
			// start-session event would also pass.
			if(Logger != null)
				Logger.StartSession(APIKey, ServerURL, Token);

			Subscribe();

			this.OnAwakeLogic();

		} // End of Awake

		void OnEnable()
		{
			this.Subscribe();

			this.OnEnableLogic();
		}

		void OnDisable()
		{
			this.UnSubscribe();

			this.OnDisableLogic();
		}

		void OnDestroy()
		{
			this.UnSubscribe();

			this.OnDestroyLogic();
		} // End of OnDestroy
	} // End of ZenvoroAnalyticSubscriber
}
