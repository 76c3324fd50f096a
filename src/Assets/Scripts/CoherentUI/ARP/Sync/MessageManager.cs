/*
 * Declares a message hub with two channels, content messages and interaction requests. Each is
 * sent with the calling object, a content name, a category name, a method name and arguments, and
 * each has a matching received event.
 */
using UnityEngine;

namespace belmevel.Internal {
	public delegate void MessageRequestDelegate (object callingObject, string contentName, string categoryName, string methodName, params object[] parameters);
	/// <summary>
	/// Unlike the request delegate, this event shape has no content name and names an event instead
	/// of a method.
	/// </summary>
	public delegate void MessageEventDelegate (object callingObject, string categoryName, string eventName, params object[] parameters);

	public interface IMessageManager {
		event MessageRequestDelegate InteractionRequestReceivedEvent;

		event MessageRequestDelegate ContentMessageReceivedEvent;

		void SendContentMessage (object callingObject, string contentName, string categoryName, string methodName, params object[] parameters);
		void SendInteractionRequest (object callingObject, string contentName, string categoryName, string methodName, params object[] parameters);
	}
}
