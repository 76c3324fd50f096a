/*
 * Serves lazily created file, manifest, channel and scene databases, all rooted at rootDir plus
 * "/data", and builds a JSON report of what the cache holds. The report walks each channel to its
 * manifest and scenes, each scene to its own manifest, and each manifest to its files, looking
 * every ID up in the matching database. An ID with no entry still appears, as an object holding
 * only that ID, so gaps stay visible. rootDir is Unity's temporary cache path unless the
 * constructor gets a non-empty directory.
 */
using System;
using System.IO;
using Zenvoro.Content.ARP;

using UnityEngine;

namespace belmevel.Internal {
	/// <summary>
	/// SyncUtil - sync utility - perform important sync tasks.
	/// </summary>	
	public class SyncUtil : ISyncUtil {

		/// <summary>
		/// Each database is created on first access through its property and reused afterwards.
		/// </summary>
		private ARPFileDB		arpFileDB;
		private ManifestDB 		manifestDB;
		private ChannelDB		channelDB;
		private SceneDB 		sceneDB;

		/// <summary>
		/// Readonly, so it can only be replaced in a constructor, before any database is created.
		/// </summary>
		private readonly string	rootDir							=  UnityEngine.Application.temporaryCachePath;

#region SyncUtil Construction

		public SyncUtil() {
		}

		public SyncUtil(string rootDir) {
			// Null or empty keeps the temporary cache path.
			if (!String.IsNullOrEmpty(rootDir)) {
				this.rootDir = rootDir;
			}
		}
#endregion
#region ISyncUtil Interface

		public IARPFileDB ARPFileBridge {
			get {
				if (arpFileDB == null) {
					// All three branches pass the same path, so the platform does not change where
					// the files live.
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						arpFileDB = new ARPFileDB(rootDir+"/data");
					} else if (Application.platform == RuntimePlatform.Android) {
						arpFileDB = new ARPFileDB(rootDir+"/data");
					} else {
						arpFileDB = new ARPFileDB(rootDir+"/data");
					}
				}
				return arpFileDB;
			}
		}

		public IManifestDB ManifestBridge {
			get {
				if (manifestDB == null) {
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						manifestDB = new ManifestDB(rootDir+"/data");
					} else if (Application.platform == RuntimePlatform.Android) {
						manifestDB = new ManifestDB(rootDir+"/data");
					} else {
						manifestDB = new ManifestDB(rootDir+"/data");
					}
				}
				return manifestDB;
			}
		}

		public IChannelDB ChannelBridge {
			get {
				if (channelDB == null) {
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						channelDB = new ChannelDB(rootDir+"/data");
					} else if (Application.platform == RuntimePlatform.Android) {
						channelDB = new ChannelDB(rootDir+"/data");
					} else {
						channelDB = new ChannelDB(rootDir+"/data");
					}
				}
				return channelDB;
			}
		}

		public ISceneDB SceneBridge {
			get {
				if (sceneDB == null) {
					if (Application.platform == RuntimePlatform.IPhonePlayer) {
						sceneDB = new SceneDB(rootDir+"/data");
					} else if (Application.platform == RuntimePlatform.Android) {
						sceneDB = new SceneDB(rootDir+"/data");
					} else {
						sceneDB = new SceneDB(rootDir+"/data");
					}
				}
				return sceneDB;
			}
		}

		/// <summary>
		/// Generates the current cache status json.
		/// </summary>
		/// <returns>The current cache status json.</returns>
		public string GenerateCurrentCacheStatusJSON(params string[] forIds) {
			IChannelDBEntry[] 	cachedArr;
			// No IDs means every cached channel is reported.
			if (forIds == null || forIds.Length == 0) {
				cachedArr = ChannelBridge.All();
			} else {
				// Keeps only channels whose ID equals one of forIds; e.g. forIds {"a","x"} with
				// cached "a" and "b" yields just "a", and "x" is left out because only existing
				// entries are searched.
				cachedArr = ChannelBridge.All(fndEntry => {
					for (var i = 0;i < forIds.Length;i++) {
						if (fndEntry.ID == forIds[i]) {
							return true;
						}
					}
					return false;
				});
			}
			JSONObject			cacheJSON = new JSONObject(JSONObject.Type.ARRAY);
			for (var i = 0;i < cachedArr.Length;i++) {
				// The entry's own ID doubles as the fallback, used only if the entry is null.
				JSONObject		jo = ChannelToCacheStateJSON(cachedArr[i],cachedArr[i].ID);
				if (jo != null) {
					cacheJSON.Add(jo);
				}
			}
			// An empty result gives String.Empty rather than an empty JSON array.
			return cacheJSON.Count <= 0 ? String.Empty : cacheJSON.Print(false);
		}
#endregion
#region SyncUtil Private Methods - JSON

		/// <summary>
		/// Builds one channel object with ID, Name, Version and LastModified, plus UnlockCode,
		/// Manifest and Scenes when present; a null entry becomes an object holding only
		/// fallbackID, or null when that ID is also empty.
		/// </summary>
		private JSONObject ChannelToCacheStateJSON(IChannelDBEntry entry,string fallbackID) {
			if (entry == null) {
				if (!String.IsNullOrEmpty(fallbackID)) {
					JSONObject			entryJSON = new JSONObject();
					entryJSON.AddField("ID",fallbackID);
					return entryJSON;
				} else {
					return null;
				}
			}
			JSONObject				cacheEntryJSON = new JSONObject();
			cacheEntryJSON.AddField("ID",entry.ID);
			cacheEntryJSON.AddField("Name",entry.Name);
			// A null Version is written as an empty string so the field is always present.
			cacheEntryJSON.AddField("Version",entry.Version == null ? String.Empty : entry.Version.ToString());										// Dynamic Version info
			// UnlockCode is left out entirely when null, unlike Version and LastModified.
			if (entry.UnlockCode != null) {
				cacheEntryJSON.AddField("UnlockCode",entry.UnlockCode);
			}
			// The "r" format writes the time in the RFC 1123 pattern; a missing time becomes an
			// empty string.
			cacheEntryJSON.AddField("LastModified",entry.LastModified != null ? entry.LastModified.Value.ToString("r") : String.Empty);	// Dynamic Last Modified Time
			// A manifest ID with no entry still yields an ID-only object; only an empty ID with no
			// entry drops the Manifest field.
			JSONObject				manifestJSON = ManifestToCacheStateJSON(ManifestBridge.FindEntry(entry.ManifestID),entry.ManifestID);
			if (manifestJSON != null) {
				cacheEntryJSON.AddField("Manifest",manifestJSON);
			}
			string[]				entrySceneIDs = entry.SceneIDs;
			// Scenes is added only when the ID list is non-null; an empty list gives an empty
			// array.
			if (entrySceneIDs != null) {
				JSONObject			scenesJSON = new JSONObject(JSONObject.Type.ARRAY);
				for (var i = 0;i < entrySceneIDs.Length;i++) {
					JSONObject		sceneJSON = SceneToCacheStateJSON(SceneBridge.FindEntry(entrySceneIDs[i]),entrySceneIDs[i]);
					if (sceneJSON != null) {
						scenesJSON.Add(sceneJSON);
					}
				}
				cacheEntryJSON.AddField("Scenes",scenesJSON);
			}
			return cacheEntryJSON;
		}

		/// <summary>
		/// Same shape as a channel without UnlockCode or Scenes; the scene's manifest is nested the
		/// same way.
		/// </summary>
		private JSONObject SceneToCacheStateJSON(ISceneDBEntry entry,string fallbackID) {
			if (entry == null) {
				if (!String.IsNullOrEmpty(fallbackID)) {
					JSONObject			entryJSON = new JSONObject();
					entryJSON.AddField("ID",fallbackID);
					return entryJSON;
				} else {
					return null;
				}
			}
			JSONObject				cacheEntryJSON = new JSONObject();
			cacheEntryJSON.AddField("ID",entry.ID);
			cacheEntryJSON.AddField("Name",entry.Name);
			cacheEntryJSON.AddField("Version",entry.Version == null ? String.Empty : entry.Version.ToString());										// Dynamic Version info
			cacheEntryJSON.AddField("LastModified",entry.LastModified != null ? entry.LastModified.Value.ToString("r") : String.Empty);	// Dynamic Last Modified Time
			JSONObject				manifestJSON = ManifestToCacheStateJSON(ManifestBridge.FindEntry(entry.ManifestID),entry.ManifestID);
			if (manifestJSON != null) {
				cacheEntryJSON.AddField("Manifest",manifestJSON);
			}
			return cacheEntryJSON;
		}
		
		/// <summary>
		/// Manifest objects add IsOverride and a Files array built from FileIDs; with null FileIDs
		/// the Files field is omitted.
		/// </summary>
		private JSONObject ManifestToCacheStateJSON(IManifestDBEntry entry,string fallbackID) {
			if (entry == null) {
				if (!String.IsNullOrEmpty(fallbackID)) {
					JSONObject			entryJSON = new JSONObject();
					entryJSON.AddField("ID",fallbackID);
					return entryJSON;
				} else {
					return null;
				}
			}
			JSONObject				cacheEntryJSON = new JSONObject();
			cacheEntryJSON.AddField("ID",entry.ID);
			cacheEntryJSON.AddField("Version",entry.Version == null ? String.Empty : entry.Version.ToString());										// Dynamic Version info
			cacheEntryJSON.AddField("IsOverride",entry.IsOverride);																										// Dynamic Override Status
			cacheEntryJSON.AddField("LastModified",entry.LastModified != null ? entry.LastModified.Value.ToString("r") : String.Empty);	// Dynamic Last Modified Time
			string[]				entryFileIDs = entry.FileIDs;
			if (entryFileIDs != null) {
				JSONObject			filesJSON = new JSONObject(JSONObject.Type.ARRAY);
				for (var i = 0;i < entryFileIDs.Length;i++) {
					JSONObject		fileJSON = ARPFileToCacheStateJSON(ARPFileBridge.FindEntry(entryFileIDs[i]),entryFileIDs[i]);
					if (fileJSON != null) {
						filesJSON.Add(fileJSON);
					}
				}
				cacheEntryJSON.AddField("Files",filesJSON);
			}
			return cacheEntryJSON;
		}

		/// <summary>
		/// File objects carry the item type as text and the size asked from the file database by ID
		/// at build time, not taken from the entry.
		/// </summary>
		private JSONObject ARPFileToCacheStateJSON(IARPFileDBEntry entry,string fallbackID) {
			if (entry == null) {
				if (!String.IsNullOrEmpty(fallbackID)) {
					JSONObject			entryJSON = new JSONObject();
					entryJSON.AddField("ID",fallbackID);
					return entryJSON;
				} else {
					return null;
				}
			}
			JSONObject				cacheEntryJSON = new JSONObject();
			cacheEntryJSON.AddField("ID",entry.ID);
			cacheEntryJSON.AddField("Type",entry.ItemType.ToString());
			cacheEntryJSON.AddField("Size",(float)ARPFileBridge.FileSize(entry.ID));																							// Dynamic File Size
			cacheEntryJSON.AddField("Version",entry.Version == null ? String.Empty : entry.Version.ToString());															// Dynamic Version Info
			cacheEntryJSON.AddField("LastModified",entry.LastModified != null ? entry.LastModified.Value.ToString("r") : String.Empty);	// Dynamic Last Modified Time
			return cacheEntryJSON;
		}

#endregion
	}

}
