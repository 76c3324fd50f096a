using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Content unload op: stepped with MoveNext until done.
	/// </summary>
	public interface IContentUnloadOp : ISimpleOp
	{
	}
}
