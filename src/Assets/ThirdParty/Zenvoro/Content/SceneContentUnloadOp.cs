using System.Collections;
using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Steps a content's unload routine; progress is 1 once it has run through.
	/// </summary>
	public class SceneContentUnloadOp : SimpleOperation<IContentUnloadOp>, IContentUnloadOp
	{
		public SceneContentUnloadOp(IEnumerator routine)
		{
			this.curOp = this.Run(routine);
		}

		private IEnumerator Run(IEnumerator routine)
		{
			while (routine.MoveNext())
			{
				yield return routine.Current;
			}
			this.curProgress = 1f;
		}
	}
}
