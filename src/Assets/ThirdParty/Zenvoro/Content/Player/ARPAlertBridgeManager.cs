/*
 * Lazily creates one shared bridge that opens system dialogs for ARPCoherentControllerManager's
 * requests and routes each dismissal back by tag. The first access through SharedInstance or
 * InitSharedInstance creates the bridge and subscribes it to the controller's alert and choice
 * request events. Later calls return early, so the subscriptions are made once. Opening a dialog
 * stores its callback under the tag and makes sure a SystemDialogBehaviour is registered as the
 * message receiver. When that receiver reports a dismissal, AlertDismissedEvent is raised first,
 * and then the stored callback is called and removed.
 */
using System.Collections.Generic;
using UnityEngine;
using Brilarex.Utils;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// System alerts for the app: the page's System_Alert and System_Choice requests open system dialogs
	/// and the pressed button goes back to the page (NotifySystemAlertResponse).
	/// </summary>
	public class ARPAlertBridgeManager
	{
		private static ARPAlertBridge cachedInstance;

		public static IARPAlertBridge SharedInstance
		{
			get
			{
				InitSharedInstance();
				return cachedInstance;
			}
		}

		public static void InitSharedInstance()
		{
			if (cachedInstance != null)
				return;

			cachedInstance = new ARPAlertBridge();
			ARPCoherentControllerManager.SharedInstance.SystemAlertRequestEvent += (title, msg, cancelButtonTitle, tag) =>
				cachedInstance.OpenDialog(tag, title, msg, cancelButtonTitle, ARPCoherentControllerManager.SharedInstance.NotifySystemAlertResponse);
			// For choice dialogs, the no-button title goes in the cancel slot and the yes-button
			// title goes in the confirm slot.
			ARPCoherentControllerManager.SharedInstance.SystemChoiceDialogRequestEvent += (title, msg, yesButtonTitle, noButtonTitle, tag) =>
				cachedInstance.OpenYesNoDialog(tag, title, msg, noButtonTitle, yesButtonTitle, ARPCoherentControllerManager.SharedInstance.NotifySystemAlertResponse);
		}

		private class ARPAlertBridge : IARPAlertBridge
		{
			/// <summary>
			/// Pending callbacks keyed by dialog tag. Opening a second dialog with the same tag
			/// before the first is dismissed replaces the first callback.
			/// </summary>
			private readonly Dictionary<int, ARPAlertDismissedDelegate> callbacks = new Dictionary<int, ARPAlertDismissedDelegate>();
			private SystemDialogBehaviour receiver;

			public event ARPAlertDismissedDelegate AlertDismissedEvent;

			public void OpenDialog(int tag, string title, string msg, string cancelButtonTitle, ARPAlertDismissedDelegate callback)
			{
				this.PrepareReceiver(tag, callback);
				SystemDialogBridgeManager.SharedInstance.OpenDialog(tag, title, msg, cancelButtonTitle);
			}

			public void OpenYesNoDialog(int tag, string title, string msg, string cancelButtonTitle, string confirmButtonTitle, ARPAlertDismissedDelegate callback)
			{
				this.PrepareReceiver(tag, callback);
				SystemDialogBridgeManager.SharedInstance.OpenChoiceDialog(tag, title, msg, cancelButtonTitle, confirmButtonTitle);
			}

			// The dialog answers through a SystemDialogBehaviour: the scene's one, else one made here
			private void PrepareReceiver(int tag, ARPAlertDismissedDelegate callback)
			{
				// Setup runs only when there is no receiver. Unity's null check also treats a
				// destroyed receiver as missing, so a new one is found or created, then subscribed
				// and registered.
				if (this.receiver == null)
				{
					this.receiver = Object.FindObjectOfType<SystemDialogBehaviour>();
					if (this.receiver == null)
					{
						this.receiver = new GameObject("SystemDialogBehaviour").AddComponent<SystemDialogBehaviour>();
						Object.DontDestroyOnLoad(this.receiver.gameObject);
					}
					this.receiver.AlertDismissedEvent += this.OnAlertDismissed;
					SystemDialogBridgeManager.SharedInstance.SetMsgReceiver(this.receiver);
				}
				this.callbacks[tag] = callback;
			}

			private void OnAlertDismissed(int tag, string dismissMessage)
			{
				// Raised for every dismissal, including tags that have no stored callback.
				if (this.AlertDismissedEvent != null)
					this.AlertDismissedEvent(tag, dismissMessage);

				ARPAlertDismissedDelegate callback;
				if (this.callbacks.TryGetValue(tag, out callback))
				{
					// The callback is removed before it is called, so it runs at most once per
					// opening. If it opens a new dialog with the same tag, that dialog's callback
					// is kept.
					this.callbacks.Remove(tag);
					if (callback != null)
						callback(tag, dismissMessage);
				}
			}
		}
	}
}
