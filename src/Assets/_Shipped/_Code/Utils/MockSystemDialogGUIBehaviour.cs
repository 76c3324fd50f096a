/*
 * Draws a mock dialog every frame with immediate-mode GUI. When one of its buttons is clicked, it
 * sends that button's text and the tag to the receiver and then destroys its own GameObject.
 * Create builds the GameObject and fills in the fields.
 */
using UnityEngine;

namespace Brilarex.Utils{
	public class MockSystemDialogGUIBehaviour : MonoBehaviour {

		public int Tag;
		public string Title;
		public string Message;
		public string CancelButtonMessage;
		public string ConfirmButtonMessage;

		public MonoBehaviour Receiver;

		#region Unity Messages

		private void OnGUI(){

			// A very low depth makes it draw above other OnGUI content.
			GUI.depth = -9999999;

			Rect r = new Rect (0, 0, Screen.width / 2, Screen.height / 2);
			// Produces a half-screen box centred on the screen. For example, at 1920x1080 the box
			// is 960x540 with its centre at (960,540).
			r.center = new Vector2(r.width, r.height);
			Rect labelRect = r;
			// The title, the message and the button row each take one third of the box's height.
			labelRect.height = r.height / 3;

			GUI.Box (r, string.Empty);

			GUI.Label (labelRect, Title);

			labelRect.y += labelRect.height;

			GUI.Label (labelRect, Message);

			labelRect.y += labelRect.height;
			// The button row is split in half, with cancel on the left and confirm on the right. A
			// null or empty label hides that button.
			labelRect.width /= 2;

			if (!string.IsNullOrEmpty (CancelButtonMessage) && GUI.Button(labelRect, CancelButtonMessage)) {
				SendAndDestroy (CancelButtonMessage);
			}

			labelRect.x += labelRect.width;

			if (!string.IsNullOrEmpty (ConfirmButtonMessage) && GUI.Button(labelRect, ConfirmButtonMessage)) {
				SendAndDestroy (ConfirmButtonMessage);
			}

		}

		private void SendAndDestroy(string message){
			if (Receiver != null && ! string.IsNullOrEmpty (message)) {
				Receiver.SendMessage ("AlertDismissed", message + "|" + Tag);
			}

			// The GameObject is destroyed even when there is no receiver, so the dialog closes
			// either way.
			GameObject.Destroy(this.gameObject);
		}

		#endregion Unity Messages

		#region factory

		public static MockSystemDialogGUIBehaviour Create(MonoBehaviour receiver, int tag, string title, string msg, string cancelButtonMsg, string confirmButtonMsg){
			GameObject go = new GameObject ("MockDialogGUI");
			MockSystemDialogGUIBehaviour behaviour = go.AddComponent<MockSystemDialogGUIBehaviour> ();
			behaviour.Receiver = receiver;
			behaviour.Tag = tag;
			behaviour.Title = title;
			behaviour.Message = msg;
			behaviour.CancelButtonMessage = cancelButtonMsg;
			behaviour.ConfirmButtonMessage = confirmButtonMsg;

			return behaviour;
		}

		#endregion factory
	}

}
