using eldalio.Operations;

namespace Zenvoro.Content.Cache
{
	/* Writes a stream, bytes or a file to a file path, a buffer at a time */
	public interface IFileWriteOperation : ISimpleOp<IFileWriteOperation>
	{
	}
}
