/*
 * Declares a contract for checking notification support, registering for notifications and reading
 * a device token.
 */
using UnityEngine;

namespace Brilarex.Utils{
	public interface INotificationBridge{
		bool NotificationsSupported { get; }
		bool RemoteNoticationsEnabled { get; }

		void RegisterForNotifications();
		string GetDeviceToken();
	}
}
