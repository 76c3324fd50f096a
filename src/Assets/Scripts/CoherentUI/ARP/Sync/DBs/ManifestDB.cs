/*
 * Declares a manifest store keyed by string ID with existence and time checks, lookup, predicate
 * queries, save and removals that return a bool or an int.
 */
using UnityEngine;
using Brilarex.Data;
using System;
using Zenvoro.Content;
using Brilarex.Data.WinNoEh;
using belmevel.Internal;
using eldalio.Misc;

namespace belmevel.Internal {
	public interface IManifestDB {
		bool HasEntry(string id);
		DateTime? GetLastModifiedTimeUTC(string id);

		IManifestDBEntry FindEntry(string id);

		IManifestDBEntry[] All();
		IManifestDBEntry[] All(Predicate<IManifestDBEntry> match);

		bool Save(IManifestDBEntry entry);

		bool Remove (string id);
		int RemoveAll();

		int RemoveAllEntries(Predicate<IManifestDBEntry> match);

	}

}
