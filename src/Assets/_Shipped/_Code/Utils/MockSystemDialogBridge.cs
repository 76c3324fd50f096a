/*
 * Stands in for the platform dialog bridge. It either spawns an on-screen mock dialog GameObject,
 * or, with the GUI turned off, replies at once by sending AlertDismissed to the stored receiver as
 * if a button had been pressed.
 */
using UnityEngine;
using System;

namespace Brilarex.Utils{

	public class MockSystemDialogBridge : System.IDisposable, ISystemDialogBridge {

		/// <summary>
		/// When false, no dialog is drawn and the reply is sent immediately.
		/// </summary>
		public bool UseMockGUI = true;

		private MonoBehaviour cached_MsgReceiver;

		public MockSystemDialogBridge() {
		}

		#region ISystemDialogBridge

		public void OpenDialog(int tag, string title, string msg, string cancelButtonMsg){
			if (UseMockGUI) {
				MockSystemDialogGUIBehaviour.Create (cached_MsgReceiver, tag, title, msg, cancelButtonMsg, null);
			} else if (cached_MsgReceiver != null) {
				// The reply uses the 'button text|tag' form, which
				// SystemDialogBehaviour.AlertDismissed splits on the last '|'. A plain dialog
				// reports its cancel text.
				cached_MsgReceiver.SendMessage ("AlertDismissed", cancelButtonMsg + "|" + tag);
			}
		}

		public void OpenChoiceDialog(int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg){
			if (UseMockGUI) {
				MockSystemDialogGUIBehaviour.Create (cached_MsgReceiver, tag, title, msg, cancelButtonMsg, confirmButtonMsg);
			} else if (cached_MsgReceiver != null) {
				// A choice dialog reports its confirm text instead.
				cached_MsgReceiver.SendMessage ("AlertDismissed", confirmButtonMsg + "|" + tag);
			}
		}

		public void SetMsgReceiver<T>(T receiver) where T : MonoBehaviour, ISystemDialogMessageReceiver {
			cached_MsgReceiver = receiver;
		}

		#endregion ISystemDialogBridge

		#region IDisposable

		public void Dispose(){
		}

		#endregion IDisposable
	}
}
