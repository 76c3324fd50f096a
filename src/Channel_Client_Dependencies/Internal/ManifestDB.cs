using System;
using System.Collections.Generic;
using Brilarex.Data;
using Zenvoro.Content;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Handles manifest cache entries.
	/// </summary>
	public class ManifestDB : IManifestDB
	{
		/// <summary>
		/// The cached bridge for manifest entries.
		/// this is only created when needed and stored here. Please access it only here.
		/// </summary>
		private FileSystemDataBridge<IManifestDBEntry, ManifestDBEntry> cachedDB = null;
		
		/// <summary>
		/// Returns the initialized bridge to the manifest cache data.
		/// </summary>
		private FileSystemDataBridge<IManifestDBEntry, ManifestDBEntry> DB
		{
			get
			{
				// The bridge is built on first use. RootDir is only set in the constructor, so the
				// directory never changes afterwards.
				if (cachedDB == null)
				{
					cachedDB = new FileSystemDataBridge<IManifestDBEntry, ManifestDBEntry>();
					cachedDB.SetLoadFromCacheStringHandler(ManifestDBEntryFromString);
					cachedDB.SetWriteToCacheStringHandler(ManifestDBEntryToString);
					// For example, rootDir "cache" gives "cache/manifest". A null RootDir formats
					// as "/manifest".
					cachedDB.DataBaseRootDir = string.Format("{0}/{1}", RootDir, "manifest");
				}
				return cachedDB;
			}
		}
		
		/// <summary>
		/// Gets the cache root directory path.
		/// </summary>
		public string RootDir{get; private set;}
		
		/// <summary>
		/// Creates a new manifest cache database
		/// </summary>
		/// <param name="rootDir">
		/// A <see cref="System.String"/>
		/// manifest cache root directory
		/// </param>
		public ManifestDB(string rootDir)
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
		public IManifestDBEntry FindEntry(string id)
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
		public IManifestDBEntry[] All()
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
		public IManifestDBEntry[] All(Predicate<IManifestDBEntry> match)
		{
			if (match == null)
			{
				return All();
			}
			// This works on a copy of All(). Walking backwards keeps RemoveAt from shifting items
			// not yet checked.
			List<IManifestDBEntry> cachedData = new List<IManifestDBEntry>(All());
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
		/// An object implementing IManifestDBEntry containing data to save.
		/// </param>
		/// <returns>
		/// <c>true</c> if save successful and <c>false</c> otherwise.
		/// </returns>
		public bool Save(IManifestDBEntry entry)
		{
			// A null entry returns false, but a null or empty ID throws ArgumentException.
			// ManifestDBEntry defaults its ID to empty, so a default entry always throws here.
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
			// HasID is checked first so the result reports whether anything was dropped. An
			// unknown id returns false without calling DropID.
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
			IManifestDBEntry[] entries = All();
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
		public int RemoveAllEntries(Predicate<IManifestDBEntry> match)
		{
			// A null predicate removes nothing, unlike All(null), which returns every entry.
			if (match != null)
			{
				IManifestDBEntry[] entries = All(match);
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
			ManifestDBEntry data = DB.GetData(forID);
			if (data == null)
			{
				return null;
			}
			// ToUniversalTime treats Unspecified as local, so both non-UTC kinds are shifted.
			if (data.LastModified.HasValue && data.LastModified.Value.Kind != DateTimeKind.Utc)
			{
				return data.LastModified.Value.ToUniversalTime();
			}
			return data.LastModified;
		}
		
		/// <summary>
		/// Translates a manifest entry to a string
		/// </summary>
		private string ManifestDBEntryToString(IManifestDBEntry entry)
		{
			// ToJSON accepts the interface, so no copy into a ManifestDBEntry is made here, unlike
			// the channel and scene handlers.
			return ManifestDBEntry.ToJSON(entry).Print();
		}
		
		/// <summary>
		/// Translates a string to a manifest entry
		/// </summary>
		private ManifestDBEntry ManifestDBEntryFromString(string str)
		{
			ManifestDBEntry entry = ManifestDBEntry.FromJSON(new JSONObject(str));
			// This keeps the rule that every loaded LastModified has Kind Utc.
			if (entry != null && entry.LastModified.HasValue && entry.LastModified.Value.Kind != DateTimeKind.Utc)
			{
				entry.LastModified = entry.LastModified.Value.ToUniversalTime();
			}
			return entry;
		}
		
		/// <summary>
        /// Internal function to remove all entries from cache
        /// </summary>
        private int PerformRemoveEntries(IManifestDBEntry[] entries)
        {
        	// Null arrays and null items are skipped. Only successful removals are counted, so a
        	// duplicate ID counts once.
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
