using System;
using Zenvoro.Content;
using System.Collections.Generic;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Represents a manifest cache entry.
	/// </summary>
	public class ManifestDBEntry : IManifestDBEntry
	{
		/// <summary>
		/// Gets or sets the manifest id.
		/// </summary>
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the manifest version.
		/// </summary>
		public IMajMinBuildInfo Version { get; set; }

		/// <summary>
		/// Gets or sets whether the manifest is an override.
		/// </summary>
		public bool IsOverride { get; set; }

		/// <summary>
		/// The last modified date
		/// </summary>
		public DateTime? LastModified { get; set; }

		/// <summary>
		/// Gets or sets the ids of the files in the manifest.
		/// </summary>
		public string[] FileIDs { get; set; }

		/// <summary>
		/// Sets the entry to default values.
		/// </summary>
		public ManifestDBEntry()
		{
			// ID defaults to an empty string. Save rejects an empty ID, so a default entry must be
			// given an ID before it can be saved.
			ID = string.Empty;
			Version = null;
			IsOverride = false;
			LastModified = null;
			FileIDs = null;
		}
		
		/// <summary>
		/// Sets the entry with a copy of another entry object
		/// </summary>
		/// <param name='other'>
		/// Other.
		/// </param>
		public ManifestDBEntry(IManifestDBEntry other)
		{
			if (other != null)
			{
				// This is a shallow copy: the FileIDs array and the Version object are shared with
				// the source.
				ID = other.ID;
                Version = other.Version;
				IsOverride = other.IsOverride;
				LastModified = other.LastModified;
				FileIDs = other.FileIDs;
			}
		}
		
		/// <summary>
		/// Gets a manifest entry from json
		/// </summary>
		/// <param name='json'>
		/// Entry source
		/// </param>
		public static ManifestDBEntry FromJSON(JSONObject json)
		{
			ManifestDBEntry entry = new ManifestDBEntry();
			JSONObject e;
			if ((e = json.GetField("id")) != null && e.IsString)
			{
				entry.ID = e.str;
			}
			if ((e = json.GetField("version")) != null && e.IsString && MajMinBuildInfo.TryParse(e.str, out MajMinBuildInfo _v))
			{
			    entry.Version = _v;
			}
			// is_override accepts a bool or a number. Any nonzero number is true, so 1 or 0.5
			// gives true and 0 gives false. Any other type leaves it false.
			if ((e = json.GetField("is_override")) != null)
			{
				if (e.IsBool)
				{
					entry.IsOverride = e.b;
				}
				else if (e.IsNumber)
				{
					entry.IsOverride = (e.n != 0f);
				}
			}
			if ((e = json.GetField("last_modified")) != null)
			{
				long _ticks;
				DateTime _time;
				// Ticks are tried before date text, matching the tick string that ToJSON writes. A
				// non-string value leaves LastModified null.
				if (e.IsString && long.TryParse(e.str, out _ticks))
				{
					entry.LastModified = new DateTime(_ticks, DateTimeKind.Utc);
				}
				else if (e.IsString && DateTime.TryParse(e.str, out _time))
				{
					entry.LastModified = _time.ToUniversalTime();
				}
			}
            if ((e = json.GetField("file_ids")) != null)
            {
            	// FileIDs stays null unless at least one string item exists. Non-string items are
            	// skipped.
            	List<string> _ids = null;
                for (int i = 0; i < e.Count; ++i)
                {
                    JSONObject _o = e[i];
                    if (_o.IsString)
                    {
                    	if (_ids == null)
                    	{
                    		_ids = new List<string>();
                    	}
                    	_ids.Add(_o.str);
                    }
                }
                if (_ids != null)
                {
                	entry.FileIDs = _ids.ToArray();
                }
            }
			return entry;
		}
		
		/// <summary>
		/// Converts a manifest entry to json.
		/// </summary>
		/// <param name='entry'>
		/// Entry.
		/// </param>
		public static JSONObject ToJSON(IManifestDBEntry entry)
		{
			JSONObject json = new JSONObject();
			json.AddField("id", entry.ID);
			// is_override is always written as a bool, so a round trip always reads it through the
			// IsBool branch.
			json.AddField("is_override", entry.IsOverride);
			if (entry.Version != null)
			{
			    json.AddField("version", entry.Version.ToString());
			}
			if (entry.LastModified.HasValue)
			{
				DateTime _t = entry.LastModified.Value;
				if (_t.Kind != DateTimeKind.Utc)
				{
					_t = _t.ToUniversalTime();
				}
				// UTC ticks are written as a string so long.TryParse in FromJSON restores the
				// exact instant.
				json.AddField("last_modified", _t.Ticks.ToString());
			}
            if (entry.FileIDs != null)
            {
            	JSONObject _list = new JSONObject();
            	foreach(string _id in entry.FileIDs)
            	{
            		// Null IDs are dropped, so a round trip can shorten FileIDs.
            		if (_id != null)
            		{
            			_list.Add(_id);
            		}
            	}
                json.AddField("file_ids", _list);
            }
			return json;
		}
		
		/// <summary>
		/// Converts entry to json
		/// </summary>
		public JSONObject ToJSON()
		{
			return ToJSON(this);
		}
	}
}
}
