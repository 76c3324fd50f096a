/*
 * Listens, while the component is enabled, for interaction requests from the shared message
 * manager and turns those in the "Analytics" category into calls on the platform analytics
 * singleton. Three method names are handled: Log, SetUserID and SetUserProperty; any other name is
 * ignored. Log accepts either a ready-made ILog object or plain values, which it builds into a Log
 * with a UTC timestamp and parsed key:value parameters.
 */
using UnityEngine;
using Zenvoro.Analytics;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	public class AnalyticsMessageHandlerBehaviour : MonoBehaviour
	{
		/// <summary>
		/// Subscribing here and unsubscribing in OnDisable keeps one registration per enable, so
		/// toggling the component leaves no duplicate or stale handler on the shared manager.
		/// </summary>
		void OnEnable()
		{
			RegisterListeners();
		}
		
		void OnDisable()
		{
			UnregisterListeners();
		}
		
		private void RegisterListeners()
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnInteractionRequestReceivedEvent;
		}
		
		private void UnregisterListeners()
		{
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnInteractionRequestReceivedEvent;
		}
		
		private void OnInteractionRequestReceivedEvent( object callingObject, string contentName,
			string categoryName, string methodName, object[] parameters )
		{
			// The comparison is case-sensitive, so "analytics" would not match.
			if ( categoryName != "Analytics" )
			{
				return;
			}
			
			switch ( methodName )
			{
				case "Log":
				{
					// params: [ logEvent, message, "key1:value1,key2:value2,..."  ]
					if ( ( parameters != null ) && ( parameters.Length > 0 ) )
					{
						// When the first parameter already implements ILog, it is sent as is and
						// any further parameters are ignored.
						ILog l = parameters[0] as ILog;
						if ( l == null )
						{
							// assume strings, use defaults
							Log cl = new Log();
							// Missing or null entries become empty strings instead of failing.
							// Only the event name decides whether anything is sent.
							cl.EventName = ( parameters[0] == null ) ? string.Empty : parameters[0].ToString();
							cl.Message = ( parameters.Length <= 1 || parameters[1] == null ) ? string.Empty : parameters[1].ToString();
							cl.TimeStamp = System.DateTime.UtcNow;
							if( parameters.Length > 2 && parameters[2] != null )
							{
								string paramStr = parameters[2].ToString();
								// Each entry is split at its first colon and then unescaped, so
								// encoded separators survive. For example,
								// "a:1,b%3Ac:x,t:10:30,flag" gives a=1, b:c=x, t=10:30 and flag
								// with an empty value.
								foreach( string param in paramStr.Split(',') )
								{
									// "key1:value1"
									if( string.IsNullOrEmpty(param) )
									{
										continue;
									}
									int i = param.IndexOf(':');
									
									string key, val;
									if( i != -1 )
									{
										key = System.Uri.UnescapeDataString( param.Substring(0,i) );
										val = System.Uri.UnescapeDataString( param.Substring(i+1) );
									}
									else
									{
										key = System.Uri.UnescapeDataString(param);
										val = string.Empty;
									}
									
									// Entries with an empty key, such as ":x", are dropped.
									if( !string.IsNullOrEmpty(key) )
									{
										cl.SetParam( key, val );
									}
								}
							}
							// A log without an event name is never sent.
							if( !string.IsNullOrEmpty(cl.EventName) )
							{
								l = cl;
							}
						}
						if ( l != null )
						{
							ARPlatformAnalytics.SharedInstance.SendLog( l, null );
						}
					}
				}
				break;
				
				case "SetUserID":
				{
					// params: [ UserID ]
					string userID = null;
					if( parameters != null )
					{
						// A missing or null first parameter is still forwarded, as a null ID.
						userID = ( parameters.Length > 0 && parameters[0] != null ) ? parameters[0].ToString() : null;
					}
					ARPlatformAnalytics.SharedInstance.SetUserID( userID );
				}
				break;

				case "SetUserProperty":
				{
					// params: [ Key, Value ]
					if( parameters != null && parameters.Length >= 2 )
					{
						string key = ( parameters[0] == null ) ? null : parameters[0].ToString();
						string val = ( parameters[1] == null ) ? null : parameters[1].ToString();
						// The optional third parameter is forwarded as frequency, or null if it is
						// absent.
						string freq = ( parameters.Length <= 2 || parameters[2] == null ) ? null : parameters[2].ToString();
						
						// A null value is still forwarded; only a null or empty key stops the
						// call.
						if( !string.IsNullOrEmpty(key) )
						{
							ARPlatformAnalytics.SharedInstance.SetUserProperty( key, val, freq);
						}
					}
				}
				break;
			}
		}
	}
}
