/*
 * Actions to open or close a web page, used for "Web.OpenWebPage" and "Web.CloseWebPage" requests.
 */
namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_Web
	{
		#region === Methods ===

		void OpenWebPage();
		void CloseWebPage();

		#endregion
	}
}
