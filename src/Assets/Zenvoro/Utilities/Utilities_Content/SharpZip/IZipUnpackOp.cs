using eldalio.Operations;

namespace Zenvoro.Content
{
	/* Unpacks a zip into a directory step by step */
	public interface IZipUnpackOp : ISimpleOp<IZipUnpackOp>
	{
		string UnzipDirectory { get; }
		string[] UnpackedFilePaths { get; }
	}
}
