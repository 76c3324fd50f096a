/*
 * Declares a channel store keyed by string ID with existence and time checks, lookup, predicate
 * queries, save and removals, plus unlock-code handling.
 */
using UnityEngine;
using Brilarex.Data;
using System;
using Zenvoro.Content;
using Brilarex.Data.WinNoEh;
using belmevel.Internal;
using eldalio.Misc;

namespace belmevel.Internal {
    public interface IChannelDB {
        bool HasEntry(string id);
        DateTime? GetLastModifiedTimeUTC(string id);

        IChannelDBEntry FindEntry(string id);

        IChannelDBEntry[] All();
        IChannelDBEntry[] All(Predicate<IChannelDBEntry> match);

        bool Save(IChannelDBEntry entry);

        bool Remove(string id);
        int RemoveAll();

        int RemoveAllEntries(Predicate<IChannelDBEntry> match);

        /// <summary>
        /// Takes a target ID, a code and a flag. RemoveUnlockCode takes only a code, so it works by
        /// code rather than by ID.
        /// </summary>
        bool UpdateUnlockCode(string forID, string unlockCode, bool removeMatchingUnlockCodes);
        bool RemoveUnlockCode(string unlockCode);
    }
}
