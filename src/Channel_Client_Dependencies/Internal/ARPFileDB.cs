/*
 * Keeps one record per ARP file id in a file-system store under RootDir/arpfile, writing records
 * to and reading them from JSON text. Save can move or copy the entry's file or folder into the
 * store and point the saved record at its new location. Saves and removals raise events. Lookups,
 * filters, removals, sizes and last-modified checks all go through the one lazily created store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Brilarex.Data;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Handles downloaded ARP files: an entry per file id, its files moved into the database's own storage.
	/// </summary>
	public class ARPFileDB : IARPFileDB
	{
		public event IARPFileDBEntryDelegate EntrySavedEvent;
		public event IARPFileDBEntryIDDelegate EntryRemovedEvent;

		/// <summary>
		/// Created on first use, so the RootDir set in the constructor is in place before the
		/// store's directory is built from it.
		/// </summary>
		private FileSystemDataBridge<IARPFileDBEntry, ARPFileDBEntry> cachedDB = null;

		private FileSystemDataBridge<IARPFileDBEntry, ARPFileDBEntry> DB
		{
			get
			{
				if (cachedDB == null)
				{
					cachedDB = new FileSystemDataBridge<IARPFileDBEntry, ARPFileDBEntry>();
					cachedDB.SetLoadFromCacheStringHandler(ARPFileDBEntryFromString);
					cachedDB.SetWriteToCacheStringHandler(ARPFileDBEntryToString);
					cachedDB.DataBaseRootDir = string.Format("{0}/{1}", RootDir, "arpfile");
				}
				return cachedDB;
			}
		}

		public string RootDir{get; private set;}

		public ARPFileDB(string rootDir)
		{
			RootDir = rootDir;
		}

		public bool HasFiles(string id)
		{
			return DB.HasFiles(id);
		}

		public IARPFileDBEntry FindEntry(string id)
		{
			return DB.GetData(id);
		}

		public IARPFileDBEntry[] All()
		{
			return DB.GetCachedData();
		}

		/// <summary>
		/// Filters a copy of all records; a null match returns everything.
		/// </summary>
		public IARPFileDBEntry[] All(Predicate<IARPFileDBEntry> match)
		{
			if (match == null)
			{
				return All();
			}
			List<IARPFileDBEntry> cachedData = new List<IARPFileDBEntry>(All());
			cachedData.RemoveAll(e => !match(e));
			return cachedData.ToArray();
		}

		public bool Save(IARPFileDBEntry entry)
		{
			return Save(entry, false, false);
		}

		/// <summary>
		/// Saves an entry. With <em>updateFiles</em> the file or folder at the entry's Path is moved (or copied)
		/// into the database and the saved entry's Path points at it there.
		/// </summary>
		public bool Save(IARPFileDBEntry entry, bool updateFiles, bool copy)
		{
			// A null entry returns false, and an entry without an id throws.
			if (entry == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(entry.ID))
			{
				throw new ArgumentException("Entry does not have an id", "entry");
			}
			// The stored record is a copy, so the caller's entry keeps its own Path.
			ARPFileDBEntry fileEntry = new ARPFileDBEntry(entry);
			if (updateFiles)
			{
				// For a folder, Path becomes the data directory; for a file, it becomes that
				// directory plus the file name, so /tmp/a.zip is stored as <data dir>/a.zip. A
				// Path that is neither fails and nothing is saved.
				if (Directory.Exists(entry.Path))
				{
					if (!DB.SetFilesFromDirectory(entry.ID, null, copy, entry.Path))
					{
						return false;
					}
					fileEntry.Path = DB.GetDataDirectory(entry.ID);
				}
				else if (File.Exists(entry.Path))
				{
					if (!DB.SetFiles(entry.ID, null, copy, entry.Path))
					{
						return false;
					}
					fileEntry.Path = DB.GetDataDirectory(entry.ID) + "/" + Path.GetFileName(entry.Path);
				}
				else
				{
					return false;
				}
			}
			DB.Set(entry.ID, fileEntry);
			if (EntrySavedEvent != null)
			{
				EntrySavedEvent(fileEntry);
			}
			return true;
		}

		public bool Remove(string id)
		{
			if (DB.HasID(id))
			{
				DB.DropID(id);
				if (EntryRemovedEvent != null)
				{
					EntryRemovedEvent(id);
				}
				return true;
			}
			return false;
		}

		public int RemoveAll()
		{
			return PerformRemoveEntries(All());
		}

		public int RemoveAllEntries(Predicate<IARPFileDBEntry> match)
		{
			// Unlike All(null), a null match removes nothing and returns 0.
			return (match == null) ? 0 : PerformRemoveEntries(All(match));
		}

		public DateTime? GetLastModifiedTimeUTC(string id)
		{
			ARPFileDBEntry data = DB.GetData(id);
			if (data == null || !data.LastModified.HasValue)
			{
				return null;
			}
			return data.LastModified.Value.ToUniversalTime();
		}

		public long FileSize(string id)
		{
			return DB.GetFileSize(id);
		}

		/// <summary>
		/// Whether the entry is at least as new as <em>other</em>.
		/// </summary>
		public bool LastModifiedTimeIsUpToDate(string id, DateTime other)
		{
			DateTime? lastModified = GetLastModifiedTimeUTC(id);
			// Both times are compared in UTC; a missing record or a missing time gives false.
			return lastModified.HasValue && lastModified.Value >= other.ToUniversalTime();
		}

		private string ARPFileDBEntryToString(IARPFileDBEntry entry)
		{
			// A null entry is written as an empty string.
			return (entry == null) ? string.Empty : ARPFileDBEntry.ToJSON(entry).Print();
		}

		private ARPFileDBEntry ARPFileDBEntryFromString(string str)
		{
			return ARPFileDBEntry.FromJSON(new JSONObject(str));
		}

		private int PerformRemoveEntries(IARPFileDBEntry[] entries)
		{
			int count = 0;
			for (int i = 0; i < entries.Length; ++i)
			{
				// Counts only the entries whose removal succeeded.
				if (entries[i] != null && Remove(entries[i].ID))
				{
					++count;
				}
			}
			return count;
		}
	}
}
}
