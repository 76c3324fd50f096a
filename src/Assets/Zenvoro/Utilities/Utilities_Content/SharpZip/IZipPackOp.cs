using eldalio.Operations;

namespace Zenvoro.Content
{
	/* Packs files into a zip step by step */
	public interface IZipPackOp : ISimpleOp<IZipPackOp>
	{
		string ZipFilePath { get; }
	}
}
