/*
 * Declares a gallery store of items keyed by string ID and grouped by collection string. It raises
 * an event when an item is saved and when one is removed. It offers lookups, predicate queries,
 * bulk removals that return an int, and generation of an unused ID.
 */
using UnityEngine;
using Brilarex.Data;
using System;
using Brilarex.Data.WinNoEh;
using belmevel.Internal;

namespace belmevel.Internal {
	public interface IGalleryDB {

		event IGalleryItemDelegate ItemSavedEvent;
		event IGalleryItemIDDelegate ItemRemovedEvent;

		IGalleryItem GetMostRecent();

		IGalleryItem FindGalleryItem(string id);
		IGalleryItem[] FindGalleryItems(string forCollection);

		IGalleryItem[] All();
		IGalleryItem[] All(Predicate<IGalleryItem> match);

		bool Save(IGalleryItem item);

		bool Remove(string id, bool destroyFile = false);
		int RemoveAll(bool destroyFiles = false);
		int RemoveAllUntrackedItems();
		int RemoveAllForCollection(string collection, bool destroyFiles = false);
		int RemoveAllItems(Predicate<IGalleryItem> match, bool destroyFiles = false);

		string GenerateUnusedID ();		
	}
}
