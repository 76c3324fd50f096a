/*
 * One interface returns an unload ISimpleOp. The other reparents to a Transform and sets active
 * state, optionally on a child path.
 */
using eldalio.Operations;

namespace Zenvoro.Content
{
	public interface ISceneContentInteraction
	{
		#region === Methods ===

		ISimpleOp GetUnloadOp();

		#endregion
	}

	public interface ISceneContentInteraction_Transform
	{
		#region === Methods ===
		void SetParent(UnityEngine.Transform toParent);
		void SetActive(bool state);

		void SetActive(string childPath, bool state);
		#endregion
	}
}
