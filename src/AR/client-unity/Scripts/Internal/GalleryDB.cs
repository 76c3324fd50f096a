/*
 * Stores gallery item records through a FileSystemDataBridge under RootDir/gallery, serialised as
 * JSON, and keeps each item's media file in an export directory. Save copies the item's file
 * there, naming new files from the item's cache time, backing up and rolling back on failure. It
 * replaces the ExportDir prefix of the stored path with a token and raises ItemSavedEvent. Loading
 * swaps the token for the current ExportDir and converts cache times to UTC. Every removal method
 * goes through Remove, which drops the record, optionally deletes the file and raises
 * ItemRemovedEvent.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Brilarex.Data;

namespace belmevel.Internal {
public class GalleryDB : IGalleryDB
{
    /// <summary>
    /// An empty export directory selects the default RootDir/galleryFiles.
    /// </summary>
    public GalleryDB(string rootDir) : this(rootDir, string.Empty) {}
    
    /// <summary>
    /// Token stored in place of the ExportDir prefix, so saved paths follow whatever ExportDir is
    /// set when they are loaded.
    /// </summary>
    readonly string exportReplaceText = "<::EXPORT_DIR::>";

    public GalleryDB(string rootDir, string exportDir)
    {
        this.RootDir = rootDir;
        if (String.IsNullOrEmpty(exportDir))
        {
            exportDir = String.Format(
                "{0}/{1}", this.RootDir, "galleryFiles");
        }
        this.ExportDir = exportDir;
    }
        
    public event IGalleryItemDelegate ItemSavedEvent;

    public event IGalleryItemIDDelegate ItemRemovedEvent;

    FileSystemDataBridge<IGalleryItem, GalleryItem> cachedDB;
    /// <summary>
    /// Created on first access and reused; both string handlers are installed before any record is
    /// read.
    /// </summary>
    private FileSystemDataBridge<IGalleryItem, GalleryItem> DB
    {
        get
        {
            if (cachedDB == null)
            {
                cachedDB = new FileSystemDataBridge<IGalleryItem, GalleryItem>();
                cachedDB.SetLoadFromCacheStringHandler(GalleryItemFromString);
                cachedDB.SetWriteToCacheStringHandler(GalleryItemToString);
                cachedDB.DataBaseRootDir = String.Format(
                    "{0}/{1}", this.RootDir, "gallery");
            }
            return cachedDB;
        }
    }

    public string RootDir
    {
        get;
        private set;
    }
    
    public string ExportDir
    {
        get;
        private set;
    }

    /// <summary>
    /// Linear scan by CacheTime; on a tie the earlier item is kept, and an empty store gives null.
    /// </summary>
    public IGalleryItem GetMostRecent()
    {
        IGalleryItem[] items = All();
        if (items == null || items.Length == 0)
        {
            return null;
        }
        else
        {
            IGalleryItem mostRecent = items[0];
            for (int i = 1; i < items.Length; ++i)
            {
                if (mostRecent.CacheTime < items[i].CacheTime)
                {
                    mostRecent = items[i];
                }
            }
            
            return mostRecent;
        }
    }
    
	public IGalleryItem FindGalleryItem (string id)
	{
        return DB.GetData(id);
    }

    /// <summary>
    /// Null and empty both select the items that belong to no collection.
    /// </summary>
    public IGalleryItem[] FindGalleryItems (string forCollection)
    {
        if (String.IsNullOrEmpty(forCollection))
        {
            // Empty collection corresponds to items in no collection
            return this.All
                (
                    delegate (IGalleryItem gi) { return String.IsNullOrEmpty(gi.Collection); }
                );
        }
        else
        {
            return this.All
                (
                    delegate (IGalleryItem gi) { return gi.Collection == forCollection; }
                );
        }
    }

    public IGalleryItem[] All()
    {
        return DB.GetCachedData();
    }

    /// <summary>
    /// Walks backwards so RemoveAt never shifts an item not yet checked; a null predicate returns
    /// everything.
    /// </summary>
    public IGalleryItem[] All (Predicate<IGalleryItem> match)
    {
        if (match == null)
        {
            return this.All();
        }
        List<IGalleryItem> matches = new List<IGalleryItem>(this.All());
        for (int i = matches.Count - 1; i >= 0; --i)
        {
            if (!match(matches[i]))
            {
                matches.RemoveAt(i);
            }
        }
        
        return matches.ToArray();
    }

	/// <summary>
	/// Returns false for a null item, a missing source file or a failed copy or delete; throws when
	/// the item has no ID.
	/// </summary>
	public bool Save (IGalleryItem item)
    {
        if (item == null)
        {
            return false;
        }
        if (string.IsNullOrEmpty(item.ID))
        {
            throw new System.ArgumentException("Item does not have an id", "item");
        }

        // Works on a copy, so rewriting Path never alters the caller's item.
        GalleryItem gi = new GalleryItem(item);
        
        // Don't ever rename the image path as we try to keep the id == filename
        IGalleryItem existingGalleryItem = this.FindGalleryItem(gi.ID);
        
        if (!String.IsNullOrEmpty(gi.Path))
        {
            // Should not have an istance of a path that doesn't exist
            if (!File.Exists(gi.Path))
            {
                return false;
            }
            
            string dstPath;

            // A new file is named year, two-digit month and day, an underscore, then two-digit
            // hour, minute and second, with the source extension; collisions get "-1", "-2" and so
            // on. An existing item's path is reused so its file name stays stable.
            if (existingGalleryItem == null || String.IsNullOrEmpty(existingGalleryItem.Path))
            {
                // Create a path for this item
                // This is a timestamp so it should be reasonably unique
                DateTime t = item.CacheTime;
                dstPath = GenerateUniqueFilePath(this.ExportDir, string.Format("{0}{1}{2}_{3}{4}{5}", t.Year, t.Month.ToString("00"), t.Day.ToString("00"), t.Hour.ToString("00"), t.Minute.ToString("00"), t.Second.ToString("00")), Path.GetExtension(gi.Path));
            }
            else
            {
                dstPath = existingGalleryItem.Path;
            }
            // Copy the file over
            string[] toRollback = null;
            try
            {
                string dirName = Path.GetDirectoryName(dstPath);
                // Three cases: a missing destination is copied to, with a rollback list; an
                // existing different file is replaced through a backup; the same file needs no
                // copy.
                if (!File.Exists(dstPath))
                {
                    if (!Directory.Exists(dirName))
                    {
                        // Try and delete at the end if there is a failure
                        toRollback = new string[] { dstPath, dirName };
                        Directory.CreateDirectory(dirName);
                    }
                    else
                    {
                        // Try and delete at the end if there is a failure
                        toRollback = new string[] { dstPath };
                    }
                    File.Copy(item.Path, dstPath);
                }
                else if (!String.Equals(Path.GetFullPath(item.Path), Path.GetFullPath(dstPath)))
                {
                    // Backup the file (in case the copy fails)
                    string backupTmpPath = GenerateUniqueFilePath(Path.GetDirectoryName(dstPath), "tmp_" + Path.GetFileNameWithoutExtension(dstPath), Path.GetExtension(dstPath));
                    // The backup is taken before the delete so the original can be put back if the
                    // copy fails.
                    File.Copy(dstPath, backupTmpPath);
                    toRollback = new string[] { backupTmpPath };
                    // Delete old and copy over new file
                    try
                    {
                        File.Delete(dstPath);
                        File.Copy(item.Path, dstPath);
                    }
                    catch (Exception innerEx)
                    {
                        // Try and restore the original on the failure
                        File.Delete(dstPath);
                        File.Move(backupTmpPath, dstPath);
                        throw new Exception("Failed to replace file.", innerEx);
                    }
                    // Remove backup
                    File.Delete(backupTmpPath);
                }
            }
            catch (Exception ex)
            {
                // The outer handler deletes whatever the rollback list names (a new file, a newly
                // created directory or a leftover backup), ignores errors while doing so, and
                // returns false.
                UnityEngine.Debug.Log("Failed: " + ex.Message);
                // Roll back anything
                try
                {
                    if (toRollback != null)
                    {
                        for (int i = 0; i < toRollback.Length; ++i)
                        {
                            string str = toRollback[i];
                            if (!String.IsNullOrEmpty(str))
                            {
                                if (File.Exists(str))
                                {
                                    File.Delete(str);
                                }
                                else if (Directory.Exists(str))
                                {
                                    Directory.Delete(str, true);
                                }
                            }
                        }
                    }
                }
                catch
                {}
                return false;
            }
            // For example, with ExportDir "/g/galleryFiles", "/g/galleryFiles/x.jpg" is stored as
            // "<::EXPORT_DIR::>/x.jpg"; paths outside ExportDir are stored unchanged.
            if (dstPath.StartsWith(ExportDir))
            {
                dstPath = exportReplaceText + dstPath.Substring(ExportDir.Length);
            }
            gi.Path = dstPath;
        }
        else if (existingGalleryItem != null)
        {
            // If we don't have an image, the original image is deleted
            try
            {
                // Saving an item without a path deletes the existing item's file; if that delete
                // fails, the save stops before the record changes.
                if (!String.IsNullOrEmpty(existingGalleryItem.Path) && File.Exists(existingGalleryItem.Path))
                {
                    File.Delete(existingGalleryItem.Path);
                }
            }
            catch
            {
                return false;
            }
        }
        
        // The record and its cache time are written before the event, so listeners see the saved
        // state.
        DB.Set(gi.ID, gi);
        DB.SetCacheTime(gi.ID, gi.CacheTime);
        
        RaiseItemSavedEvent(gi);
        
        return true;
	}

	public bool Remove (string id, bool destroyFile = false)
    {
        // An unknown ID returns false and raises no event.
        if (DB.HasID(id))
        {
            if (destroyFile)
            {
                IGalleryItem item = FindGalleryItem(id);
                // A failed file delete is ignored and the record is dropped anyway.
                if (!String.IsNullOrEmpty(item.Path) && File.Exists(item.Path))
                {
                    try
                    {
                        File.Delete(item.Path);
                    }
                    catch
                    {}
                }
            }
            DB.DropID(id);
            
            RaiseItemRemovedEvent(id);
            
            return true;
        }
        return false;
	}
	
	public int RemoveAll (bool destroyFiles = false)
	{
        return PerformRemoveItems (All(), destroyFiles);
	}

	public int RemoveAllForCollection (string collection, bool destroyFiles = false)
	{
		// An empty collection removes nothing here, although FindGalleryItems treats empty as "no
		// collection".
		if (!String.IsNullOrEmpty (collection))
        {
            IGalleryItem[] items = FindGalleryItems(collection);
            return PerformRemoveItems (items, destroyFiles);
		}

		return 0;
	}

	public int RemoveAllItems (Predicate<IGalleryItem> match, bool destroyFiles = false)
	{
		if (null != match)
        {
            IGalleryItem[] items = All(match);
			return PerformRemoveItems (items, destroyFiles);
		}

		return 0;
	}
	
	public int RemoveAllUntrackedItems ()
	{
        // Untracked items are those whose file is missing; their records are dropped, and there is
        // no file to delete.
        IGalleryItem[] items = FindAllUntrackedItems();
		return PerformRemoveItems (items);
	}
	
	public string GenerateUnusedID()
	{
		int currentId = 1;
		// Finds the smallest positive integer not in use, checking each in turn; IDs "1", "2" and
		// "4" give "3".
		while (DB.HasID(currentId.ToString())) {
			++currentId;
		}

		return currentId.ToString ();
	}
    
    IGalleryItem[] FindAllUntrackedItems()
    {
        IGalleryItem[] zenvoroItems = this.All(
            delegate (IGalleryItem i) {
                // File.Exists returns false for a null or empty path, so items without a file also
                // count as untracked.
                return !System.IO.File.Exists (i.Path);
            }
            );
        return zenvoroItems;
    }
    
    string GalleryItemToString(IGalleryItem item)
    {
        return GalleryItemJSONBridge.GalleryItemToJSON(item);
    }
    
    GalleryItem GalleryItemFromString(string str)
    {
        GalleryItem gi = GalleryItemJSONBridge.JSONToGalleryItem(str);
        if (gi != null)
        {
            // The inverse of the token substitution in Save.
            if (gi.Path != null && gi.Path.StartsWith(exportReplaceText))
            {
                gi.Path = ExportDir + gi.Path.Substring(exportReplaceText.Length);
            }
            // Ensure UTC time
            DateTime t = gi.CacheTime;
            // Local or unspecified times are converted with ToUniversalTime; .NET treats
            // unspecified as local.
            if (t.Kind != DateTimeKind.Utc)
            {
                gi.CacheTime = gi.CacheTime.ToUniversalTime();
            }
        }
        return gi;
    }
    
    /// <summary>
    /// Adds a trailing separator to the directory and a leading dot to the extension. For example
    /// ("dir", "name", "jpg") tries "dir/name.jpg", then "dir/name-1.jpg", "dir/name-2.jpg"; only
    /// files are checked, not directories.
    /// </summary>
    static string GenerateUniqueFilePath(string inDir, string fileName, string extension)
    {
        if (inDir == null)
        {
            inDir = string.Empty;
        }
        else if (inDir.Length > 0 && inDir[inDir.Length - 1] != Path.DirectorySeparatorChar)
        {
            inDir = inDir + Path.DirectorySeparatorChar;
        }
        if (extension == null)
        {
            extension = string.Empty;
        }
        else if (extension.Length > 0 && extension[0] != '.')
        {
            extension = "." + extension;
        }
        string generatedPath = inDir + fileName + extension;
        int attempts = 1;
        while (File.Exists(generatedPath))
        {
            generatedPath = inDir + fileName + "-" + attempts + extension;
            ++attempts;
        }
        return generatedPath;
    }
    
    /// <summary>
    /// Counts only removals that succeed, and skips null entries.
    /// </summary>
    int PerformRemoveItems(IGalleryItem[] items, bool destroyFiles = false)
    {
        int remCount = 0;
        if (items != null)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                if (items[i] != null && this.Remove(items[i].ID, destroyFiles))
                {
                    ++remCount;
                }
            }
        }
        return remCount;
    }
    
    void RaiseItemSavedEvent(IGalleryItem item)
    {
            if (ItemSavedEvent != null)
            {
                ItemSavedEvent (item);
            }
    }
    
    void RaiseItemRemovedEvent(string itemId)
    {
            if (ItemRemovedEvent != null)
            {
                ItemRemovedEvent (itemId);
            }
    }
}
}
