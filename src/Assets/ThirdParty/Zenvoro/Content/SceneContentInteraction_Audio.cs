/*
 * Play, pause and stop calls for audio in scene content.
 */
using eldalio.Operations;

namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_Audio
	{
		#region === Methods ===

		void PlaySound();
		void PauseSound();
		void StopSound();

		#endregion
	}
}
