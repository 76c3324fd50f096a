/*
 * Declares contracts for native dialogs opened with an integer tag. A MonoBehaviour receiver gets
 * the dismissal as a raw string, and a handler surfaces it as an event that carries the tag and a
 * dismiss message.
 */
using System;
using UnityEngine;

namespace Brilarex.Utils {
	public delegate void AlertDismissedDelegate (int tag, string dismissMessage);

	public interface ISystemDialogMessageReceiver {
		void AlertDismissed (string rawMsg);
	}

	public interface ISystemDialogMessageHandler {
		event AlertDismissedDelegate AlertDismissedEvent;
	}

	public interface ISystemDialogBridge : IDisposable {
		/// <summary>
		/// The tag passed here is the int that AlertDismissedDelegate carries back, and it is the
		/// only value that ties a dismissal to its dialog.
		/// </summary>
		void OpenDialog (int tag, string title, string msg, string cancelButtonMsg);
		void OpenChoiceDialog (int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg);

		void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver;
	}
}
