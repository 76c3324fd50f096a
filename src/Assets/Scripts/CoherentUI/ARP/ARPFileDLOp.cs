/*
 * Adds skip and update flags to a stepped, disposable file download operation.
 */
using eldalio.Operations;

namespace belmevel.Internal {
	public interface IARPFileDLOp : ISimpleOp {
		bool Skipped { get; }
		bool Updated { get; }
	}
}
