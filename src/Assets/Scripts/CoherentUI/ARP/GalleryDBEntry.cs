/*
 * Describes one gallery item by ID, type, cache time, file path and collection. One delegate
 * passes the whole item and the other passes only its ID.
 */
using System;

namespace belmevel.Internal {
	public interface IGalleryItem {
		string ID { get; }
		GalleryItemType ItemType { get; }

		DateTime CacheTime { get; }
		string Path { get; }
		string Collection { get; }
	}

	public delegate void IGalleryItemDelegate(IGalleryItem item);
	public delegate void IGalleryItemIDDelegate(string itemId);
}
