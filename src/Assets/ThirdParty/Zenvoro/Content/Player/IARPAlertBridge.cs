/*
 * Opens one-button or two-button dialogs identified by an integer tag. Both the callback passed to
 * each call and AlertDismissedEvent use ARPAlertDismissedDelegate, which carries that tag and a
 * dismiss message.
 */
namespace Zenvoro.Content
{
	/// <summary>
	/// Alert dismissed delegate.
	/// </summary>
	public delegate void ARPAlertDismissedDelegate(int tag, string dismissMessage);

	public interface IARPAlertBridge
	{
		#region === Events ===

		event ARPAlertDismissedDelegate AlertDismissedEvent;

		#endregion

		#region === Methods ===

		void OpenDialog(int tag, string title, string msg, string cancelButtonTitle, ARPAlertDismissedDelegate callback);

		void OpenYesNoDialog(int tag, string title, string msg, string cancelButtonTitle, string confirmButtonTitle,
			ARPAlertDismissedDelegate callback);
		#endregion
	}
}
