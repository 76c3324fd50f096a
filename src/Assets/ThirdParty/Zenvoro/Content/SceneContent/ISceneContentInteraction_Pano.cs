/*
 * Actions to show or hide a panorama, used for "Pano.Show" and "Pano.Hide" requests.
 */
namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_Pano
	{
		#region === Methods ===

		void ShowPano();
		void HidePano();

		#endregion
	}
}
