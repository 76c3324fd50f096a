using System;
using System.Collections.Generic;
using Brilarex.Data;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Handles channel cache entries.
	/// </summary>
	public class ChannelDB : IChannelDB
	{
		/// <summary>
		/// The cached bridge for channel entries.
		/// this is only created when needed and stored here. Please access it only here.
		/// </summary>
		private FileSystemDataBridge<IChannelDBEntry, ChannelDBEntry> cachedDB = null;
		
		/// <summary>
		/// Returns the initialized bridge to the channel cache data.
		/// </summary>
		private FileSystemDataBridge<IChannelDBEntry, ChannelDBEntry> DB
		{
			get
			{
				// The bridge is built on first use, not in the constructor. RootDir has a private
				// setter and is only set in the constructor, so the directory it reads never
				// changes afterwards.
				if (cachedDB == null)
				{
					cachedDB = new FileSystemDataBridge<IChannelDBEntry, ChannelDBEntry>();
					// Both string handlers are attached before the bridge is stored and returned,
					// so no caller gets a bridge without them.
					cachedDB.SetLoadFromCacheStringHandler(ChannelDBEntryFromString);
					cachedDB.SetWriteToCacheStringHandler(ChannelDBEntryToString);
					// For example, rootDir "cache" gives "cache/channel". The separator is always
					// a forward slash, and a null RootDir formats as "/channel".
					cachedDB.DataBaseRootDir = string.Format("{0}/{1}", RootDir, "channel");
				}
				return cachedDB;
			}
		}
		
		/// <summary>
		/// Gets the cache root directory path.
		/// </summary>
		public string RootDir{get; private set;}
		
		/// <summary>
		/// Creates a new channel cache database
		/// </summary>
		/// <param name="rootDir">
		/// A <see cref="System.String"/>
		/// channel cache root directory
		/// </param>
		public ChannelDB(string rootDir)
		{
			RootDir = rootDir;
		}
		
		/// <summary>
		/// Determines whether any entry with <em>id</em> is in the database.
		/// </summary>
		/// <param name="id">
		/// The ID of the entry to look for.
		/// </param>
		/// <returns>
		/// <c>true</c> if the entry is in the database.
		/// <c>false</c> otherwise.
		/// </returns>
		public bool HasEntry(string id)
		{
			return DB.HasID(id);
		}
		
		/// <summary>
		/// Finds an entry with an specific id and returns it
		/// </summary>
		/// <param name="id">
		/// The ID of the entry to look for.
		/// </param>
		/// <returns>
		/// The entry if found in DB, <em>null</em> otherwise.
		/// </returns>
		public IChannelDBEntry FindEntry(string id)
		{
			return DB.GetData(id);
		}
		
		/// <summary>
		/// Returns all entries in the database.
		/// </summary>
		/// <returns>
		/// An array of entries.
		/// The array can be empty if no entries were found.
		/// </returns>
		public IChannelDBEntry[] All()
		{
			return DB.GetCachedData();
		}
		
		/// <summary>
		/// Returns all entries in the database.
		/// </summary>
		/// <param name="match">
		/// A predicate to filter what entries that should be included. Entries that causes this predicate to return <em>true</em> will be included.
		/// </param>
		/// <returns>
		/// An array of entries. If <em>match</em> is not <em>null</em> it will be used as a filter.
		/// The array can be empty if no entries were found.
		/// </returns>
		public IChannelDBEntry[] All(Predicate<IChannelDBEntry> match)
		{
			if (match == null)
			{
				return All();
			}
			// This works on a copy of All(), so filtering never touches the stored data. Walking
			// backwards keeps RemoveAt from shifting items not yet visited: with 5 items, removing
			// index 3 leaves indexes 0 to 2 in place.
			List<IChannelDBEntry> cachedData = new List<IChannelDBEntry>(All());
			for (int i = cachedData.Count - 1; i >= 0; --i)
			{
				if (!match(cachedData[i]))
				{
					cachedData.RemoveAt(i);
				}
			}
			return cachedData.ToArray();
		}
		
		/// <summary>
		/// Saves an entry.
		/// </summary>
		/// <param name="entry">
		/// An object implementing IChannelDBEntry containing data to save.
		/// </param>
		/// <returns>
		/// <c>true</c> if save successful and <c>false</c> otherwise.
		/// </returns>
		public bool Save(IChannelDBEntry entry)
		{
			// A null entry returns false, but an entry with a null or empty ID throws
			// ArgumentException, so callers must handle both outcomes.
			if (entry == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(entry.ID))
			{
				throw new ArgumentException("Entry does not have an id", "entry");
			}
			DB.Set(entry.ID, entry);
			return true;
		}
		
		/// <summary>
		/// Removes the entry with id.
		/// </summary>
		/// <param name="id">
		/// The id of the entry to remove.
		/// </param>
		/// <returns>
		/// <c>true</c> if an entry was found and removed, <c>false</c> otherwise.
		/// </returns>
		public bool Remove(string id)
		{
			// HasID is checked first so the result tells whether anything was dropped. An unknown
			// id returns false without calling DropID.
			if (DB.HasID(id))
			{
				DB.DropID(id);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Removes all entries.
		/// </summary>
		/// <returns>
		/// The number of removed entries.
		/// </returns>
		public int RemoveAll()
		{
			IChannelDBEntry[] entries = All();
			return PerformRemoveEntries(entries);
		}
		
		/// <summary>
		/// Removes all entries matching a predicate.
		/// </summary>
		/// <param name="match">
		/// a predicate used to find entries to remove.
		/// </param>
		/// <returns>
		/// The number of removed entries.
		/// </returns>
		public int RemoveAllEntries(Predicate<IChannelDBEntry> match)
		{
			// A null predicate removes nothing and returns 0. All(null), by contrast, returns
			// every entry.
			if (match != null)
			{
				IChannelDBEntry[] entries = All(match);
				return PerformRemoveEntries(entries);
			}
			else
			{
				return 0;
			}
		}
		
		/// <summary>
		/// Gets the last modified time for an entry.
		/// </summary>
		/// <param name="forID">
		/// An entry id.
		/// </param>
		/// <returns>
		/// The time UTC if an entry was found. <em>Null</em> otherwise.
		/// </returns>
		public DateTime? GetLastModifiedTimeUTC(string forID)
		{
			ChannelDBEntry data = DB.GetData(forID);
			if (data == null)
			{
				return null;
			}
			// ToUniversalTime treats an Unspecified kind as local time, so both Local and
			// Unspecified values are shifted to UTC here.
			if (data.LastModified.HasValue && data.LastModified.Value.Kind != DateTimeKind.Utc)
			{
				return data.LastModified.Value.ToUniversalTime();
			}
			return data.LastModified;
		}

		/// <summary>
		/// Sets the unlock code for an entry with a specified id
		/// </summary>
		/// <param name="forID">
		/// An entry id.
		/// </param>
        /// <param name="unlockCode">
        /// The new unlock code. This can be empty
        /// </param>
		/// <param name="removeMatchingUnlockCodes">
		/// Find other entries with a matching unlock code. (only applicable if one isn't empty)
		/// </param>
		/// <returns>
		/// <c>true</c> if success, <c>false</c> otherwise.
		/// </returns>
		public bool UpdateUnlockCode(string forID, string unlockCode, bool removeMatchingUnlockCodes)
		{
			ChannelDBEntry relEntry = DB.GetData(forID);
			if (relEntry == null)
			{
				return false;
			}
			// An unchanged code returns false without saving. False therefore means either that no
			// entry exists or that the code is the same.
			if (relEntry.UnlockCode == unlockCode)
			{
				return false;
			}
			relEntry.UnlockCode = unlockCode;
            // The updated entry is saved before any other entry is cleared. Save throws
            // ArgumentException if the loaded entry has an empty ID.
            if (Save(relEntry) == false)
            {
                return false;
            }

			// Only a null code skips this step. An empty code still clears other entries whose
			// code is also empty.
			if (removeMatchingUnlockCodes && unlockCode != null)
			{
                ChannelDBEntry[] others = DB.GetCachedData(delegate(ChannelDBEntry c)
                {
                    // Entries are matched by ID, so the entry just updated keeps its new code.
                    return c.ID != relEntry.ID && c.UnlockCode == unlockCode;
                });
                foreach(ChannelDBEntry other in others)
                {
                    // Other entries are cleared to null, not to an empty string. Their Save
                    // results are ignored, so the return value reflects only the updated entry.
                    other.UnlockCode = null;
                    Save(other);
                }
			}
			return true;
		}
		
		/// <summary>
		/// Removes all instances of an unlock code by setting it to an empty unlock code.
		/// </summary>
		/// <param name="unlockCode">
		/// The unlock code to find in all channels
		/// </param>
		/// <returns>
		/// <c>True</c> if entries were found and removed. <c>False</c> otherwise.
		/// </returns>
		public bool RemoveUnlockCode(string unlockCode)
		{
			// A null or empty code returns false without scanning any entries.
			if (string.IsNullOrEmpty(unlockCode))
			{
				return false;
			}
			
            ChannelDBEntry[] entries = DB.GetCachedData(delegate(ChannelDBEntry c)
            {
                return c.UnlockCode == unlockCode;
            });
            for (int i = 0; i < entries.Length; ++i)
            {
                ChannelDBEntry channel = entries[i];
                channel.UnlockCode = null;
                Save(channel);
            }
			// The result counts matched entries. It does not depend on whether each Save
			// succeeded.
			return entries.Length > 0;
		}
		

        /// <summary>
        /// Translates a channel entry to a string
        /// </summary>
		private string ChannelDBEntryToString(IChannelDBEntry entry)
		{
			// Any other IChannelDBEntry implementation is copied into a ChannelDBEntry so the
			// typed ToJSON can serialize it. A null entry is written as an empty string.
			ChannelDBEntry channelEntry = entry as ChannelDBEntry;
			if (channelEntry == null && entry != null)
			{
                channelEntry = new ChannelDBEntry(entry);
			}
            return (channelEntry == null) ? string.Empty : ChannelDBEntry.ToJSON(channelEntry).Print();
		}

		/// <summary>
		/// Translates a string to a channel entry
		/// </summary>
		private ChannelDBEntry ChannelDBEntryFromString(string str)
		{
			ChannelDBEntry entry = ChannelDBEntry.FromJSON(new JSONObject(str));
			// This keeps the rule that every loaded LastModified has Kind Utc, the same as
			// GetLastModifiedTimeUTC returns.
			if (entry != null && entry.LastModified.HasValue && entry.LastModified.Value.Kind != DateTimeKind.Utc)
			{
				entry.LastModified = entry.LastModified.Value.ToUniversalTime();
			}
			return entry;
		}
		
        /// <summary>
        /// Internal function to remove all entries from cache
        /// </summary>
        private int PerformRemoveEntries(IChannelDBEntry[] entries)
        {
        	// A null array or null items are skipped. Only removals that succeed are counted, so
        	// an ID that appears twice counts once.
        	int count = 0;
			if (entries != null)
			{
				for (int i = 0; i < entries.Length; ++i)
				{
					if (entries[i] != null)
					{
						if (Remove(entries[i].ID))
						{
							++count;
						}
					}
				}
			}
			return count;
		}
		
	}
}
}
