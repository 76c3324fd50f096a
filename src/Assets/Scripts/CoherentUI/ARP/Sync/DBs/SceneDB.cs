/*
 * Declares a scene store with the same shape as the manifest store: existence and time checks,
 * lookup, predicate queries, save and removals.
 */
using UnityEngine;
using Brilarex.Data;
using System;
using Zenvoro.Content;
using Brilarex.Data.WinNoEh;
using belmevel.Internal;
using eldalio.Misc;

namespace belmevel.Internal {
	public interface ISceneDB {
		bool HasEntry(string id);
		DateTime? GetLastModifiedTimeUTC(string id);

		ISceneDBEntry FindEntry(string id);

		ISceneDBEntry[] All();
		ISceneDBEntry[] All(Predicate<ISceneDBEntry> match);

		bool Save(ISceneDBEntry entry);

		bool Remove(string id);
		int RemoveAll();

		int RemoveAllEntries(Predicate<ISceneDBEntry> match);

	}

}
