/*
 * Declares a store of file entries keyed by string ID. It raises events when an entry is saved and
 * when one is removed. It offers lookups, predicate queries, removals, a per-ID file size and a
 * check of a modified time against a given DateTime.
 */
using UnityEngine;
using Brilarex.Data;
using System;
using belmevel.Internal;
using Zenvoro.Content;
using Brilarex.Data.WinNoEh;
using Ionic.Zlib;

namespace belmevel.Internal {
	public delegate void IARPFileDBEntryDelegate(IARPFileDBEntry entry);
	public delegate void IARPFileDBEntryIDDelegate(string entryId);

	public interface IARPFileDB {
		event IARPFileDBEntryDelegate EntrySavedEvent;
		event IARPFileDBEntryIDDelegate EntryRemovedEvent;

		bool HasFiles(string id);
		DateTime? GetLastModifiedTimeUTC (string id);
		IARPFileDBEntry FindEntry(string id);

		IARPFileDBEntry[] All();
		IARPFileDBEntry[] All(Predicate<IARPFileDBEntry> match);

		bool Save(IARPFileDBEntry entry);
		/// <summary>
		/// This overload adds updateFiles and copy flags that the single-argument Save does not
		/// take.
		/// </summary>
		bool Save(IARPFileDBEntry entry, bool updateFiles, bool copy);

		bool Remove(string id);
		int RemoveAll();

		int RemoveAllEntries(Predicate<IARPFileDBEntry> match);

		long FileSize (string id);

        bool LastModifiedTimeIsUpToDate(string id, DateTime other);
	}
}
