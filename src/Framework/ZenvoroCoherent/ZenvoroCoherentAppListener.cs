/*
 * Connects a UI view's script bridge to Unity. On Awake it finds the view's bridge and registers a
 * URL-open call and an analytics event, which arrive through AppOpenURL and AppAnalyticsEvent.
 * Each incoming message is logged and re-raised as a C# event for subscribers. URL messages are
 * then also passed to HandleOpenURLCB, which by default opens the URL with Application.OpenURL.
 */
using UnityEngine;
using System;

namespace Zenvoro.Coherent {
	public class ZenvoroCoherentAppListener : MonoBehaviour, IZenvoroCoherentAppListener {
		public CoherentUIView View;
		
		URLDelegate cachedOpenURLCB;

		public URLDelegate HandleOpenURLCB
		{
			get { 
				return cachedOpenURLCB;
			}
			set { 
				cachedOpenURLCB = value;
			}
		}
		
		#region IZenvoroCoherentAppListener implementation
		public event URLDelegate URLOpenMessageReceived;
		public event EventDelegate AnalyticsEventReceived;
		#endregion
		
		void Awake ()
		{
			if (View == null) View = GetComponent<CoherentUIView>();
			ICoherentBridge cachedBridge = CoherentBridgeManager.BridgeFor(View);
			// If no bridge is found for the view, nothing is registered and no messages ever
			// arrive.
			if (cachedBridge != null)
			{
				// The default is only installed when no callback was set before Awake, so an
				// earlier handler is kept.
				if (cachedOpenURLCB == null)
				{
					cachedOpenURLCB = (urlToOpen) => {
						Application.OpenURL (urlToOpen);
					};
				}
				
				cachedBridge.RegisterCall(new Action<string>(AppOpenURL));
				cachedBridge.RegisterEvent(new Action<string, string>(AppAnalyticsEvent));
			}
		}
		
		void AppOpenURL(string url)
		{
			Debug.Log("ZenvoroCoherentAppListener.AppOpenURL: "+url);
			
			// Subscribers are notified before the callback runs, so they still see the URL when
			// HandleOpenURLCB is null.
			FireURLOpenMessageReceived(url);
			
			if (HandleOpenURLCB != null)
			{
				HandleOpenURLCB(url);
			}
		}
		
		void AppAnalyticsEvent(string eventName, string parameter)
		{
			Debug.Log("ZenvoroCoherentAppListener.AppAnalyticsEvent: "+eventName+"("+parameter+")");

			FireAnalyticsEventReceived(eventName, parameter);
		}
		
		#region Event Firers
		void FireURLOpenMessageReceived(string url)
		{
			if (URLOpenMessageReceived != null)
			{
				URLOpenMessageReceived(url);
			}
		}
		
		void FireAnalyticsEventReceived(string eventName, string data)
		{
			if (AnalyticsEventReceived != null)
			{
				AnalyticsEventReceived(eventName, data);
			}
		}
		#endregion
	}
}
