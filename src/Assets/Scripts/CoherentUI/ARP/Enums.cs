/*
 * Enumerations for file kinds, channel-list errors and gallery kinds. In the error enum Unknown is
 * -1, so None is 0.
 */
namespace belmevel.Internal {
	public enum ARPFileDBEntryType {
		Unknown,
		Zip,
		Texture
	}

	public enum ChannelListRequestErrorType {
		Unknown = -1,
		None,
		Request,
		NoData,
		ParseFail
	}

	public enum GalleryItemType {
		Unknown = -1,
		Texture = 1
	}
}
