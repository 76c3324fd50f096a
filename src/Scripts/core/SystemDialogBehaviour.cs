/*
 * Receives AlertDismissed messages in 'text|tag' form, splits each one into a tag and the
 * dismissal text, and raises AlertDismissedEvent with both.
 */
using System;
using UnityEngine;

namespace Brilarex.Utils{
	public class SystemDialogBehaviour : MonoBehaviour, ISystemDialogMessageHandler, ISystemDialogMessageReceiver{

		#region Events

		public event AlertDismissedDelegate AlertDismissedEvent;

		#endregion Events

		#region ISystemDialogMessageReceiver

		public void AlertDismissed(string rawMsg){
			int? tag = null;
			string dimissMessage = null;

			// MSG + Tag
			if (string.IsNullOrEmpty (rawMsg)) {
				dimissMessage = string.Empty;
			} else {
				// parse out tag if we have one.
				//
				int lastIndex = rawMsg.LastIndexOf ('|');
				// Splits on the last '|'. 'OK|3' gives 'OK' and 3, 'A|B|x' gives 'A|B' with no
				// tag, and a trailing '|' keeps the whole string as the text.
				if (lastIndex != -1 && lastIndex != rawMsg.Length - 1) {

					int parsedTag;
					dimissMessage = rawMsg.Substring (0, lastIndex);
					if (int.TryParse (rawMsg.Substring (lastIndex + 1), out parsedTag)) {
						tag = parsedTag;
					}

				} else {
					dimissMessage = rawMsg;
				}
			}

			if (!tag.HasValue) {
				// -1 marks a missing or unparsable tag. Null or empty input gives tag -1 with
				// empty text.
				tag = -1;
			}


			RaiseAlertDismissedEvent (tag.Value, dimissMessage);
		}

		#endregion ISystemDialogMessageReceiver

		#region Event Raisers

		private void RaiseAlertDismissedEvent(int tag, string dismissMessage){
			if (AlertDismissedEvent != null) {
				AlertDismissedEvent (tag, dismissMessage);
			}
		}

		#endregion Event Raisers
	}
}
