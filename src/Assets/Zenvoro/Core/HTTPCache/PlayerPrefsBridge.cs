/*
 * Keeps a group of string key/value pairs in an in-memory dictionary and mirrors them to Unity
 * PlayerPrefs only on Save. Each value is stored under the group prefix plus its key. The key
 * names are stored separately as numbered index entries starting at 1, which is how they are found
 * again on load. Reads and writes touch only the dictionary; Save rewrites PlayerPrefs and
 * reloads, while Rollback reloads and discards unsaved changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenvoro.Content.Cache
{
	public class PlayerPrefsBridge : IPrefsBridge
	{
		public PlayerPrefsBridge() : this(string.Empty)
		{
		}

		public PlayerPrefsBridge(string ofGroup)
		{
			category = ofGroup;
			InitialiseFromPrefs ();
		}

		string BaseStorageString
		{
			get
			{
				// With group "shop" this gives "zenvoro.prefs.shop."; with no group it gives
				// "zenvoro.prefs.".
				return string.Format("zenvoro.prefs.{0}", !string.IsNullOrEmpty(category) ? category + "." : string.Empty);
			}
		}
		
		string BaseCachedKeysString
		{
			get
			{
				// The base already ends in a dot, so group "shop" gives
				// "zenvoro.prefs.shop..cachedkeys", to which an index such as 1 is appended.
				return string.Format("{0}.{1}", BaseStorageString, "cachedkeys");
			}
		}
		
		public string Group
		{
			get
			{
				return category;
			}
		}

		public string[] GetAllKeys()
		{
			return keyMap.Select(k => k.Key).ToArray();
		}

		public bool HasValue(string forKey)
		{
			return keyMap.ContainsKey (forKey);
		}
		
		public string GetValue(string forKey)
		{
			return GetValue (forKey, string.Empty);
		}
		
		public string GetValue(string forKey, string defaultVal)
		{
			string val = HasValue (forKey) ? keyMap [forKey] : defaultVal;
			return val;
		}

		public bool RemoveKey(string key)
		{
			return keyMap.Remove (key);
		}

		public void DeleteAllKeys()
		{
			keyMap.Clear ();
		}

		public void SetValue(string forKey, string val)
		{
			keyMap [forKey] = val;
		}
		
		public void Save()
		{
			SaveToPrefs ();
			InitialiseFromPrefs ();
		}
		
		public void Rollback()
		{
			InitialiseFromPrefs ();
		}

		void InitialiseFromPrefs()
		{
			if(keyMap == null)
				keyMap = new Dictionary<string, string> ();
			else keyMap.Clear ();

			IEnumerable<string> cachedKeys = GetAllCachedKeysInPlayerPrefs ();
			foreach(string cachedKey in cachedKeys)
			{
				string prefsKey = GetPlayerPrefsKey(cachedKey);
				keyMap [cachedKey] = PlayerPrefs.GetString (prefsKey);
			}
		}

		void SaveToPrefs()
		{
			// Removes every value listed in the stored index, and the index entries themselves,
			// before writing the dictionary, so keys removed in memory also disappear from
			// PlayerPrefs.
			int cachedKeyIndex = 1;

			string cachedKeyString;
			while (PlayerPrefs.HasKey(cachedKeyString = GetPlayerPrefsCachedKey(cachedKeyIndex)))
			{
				string cachedKey = PlayerPrefs.GetString(cachedKeyString);
				string playerPrefsKey = GetPlayerPrefsKey(cachedKey);
				PlayerPrefs.DeleteKey(playerPrefsKey);
				PlayerPrefs.DeleteKey(cachedKeyString);
				cachedKeyIndex++;
			}

			cachedKeyIndex = 1;
			foreach(KeyValuePair<string, string> keyVal in keyMap)
			{
				string prefsKey = GetPlayerPrefsKey(keyVal.Key);
				PlayerPrefs.SetString(prefsKey, keyVal.Value);
				PlayerPrefs.SetString(GetPlayerPrefsCachedKey(cachedKeyIndex), keyVal.Key);
				cachedKeyIndex++;
			}

			PlayerPrefs.Save ();
		}

		string GetPlayerPrefsKey(string forKey)
		{
			return string.Format("{0}{1}", BaseStorageString, forKey);
		}
		
		string GetPlayerPrefsCachedKey(int forIndex)
		{
			return BaseCachedKeysString + forIndex.ToString();
		}

		IEnumerable<string> GetAllCachedKeysInPlayerPrefs()
		{
			List<string> result = new List<string> ();
			int idx = 1;
			string cachedKeyString;
			// The index is read until the first missing number, so entries must be contiguous from
			// 1; SaveToPrefs keeps them so by renumbering on every save.
			while (PlayerPrefs.HasKey(cachedKeyString = GetPlayerPrefsCachedKey(idx)))
			{
				result.Add(PlayerPrefs.GetString(cachedKeyString));
				idx++;
			}
			return result;
		}
		
		private Dictionary<string, string> keyMap = new Dictionary<string, string>();
		private string category;
	}
}
