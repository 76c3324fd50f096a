using System;
using Zenvoro.Content;
using System.Collections.Generic;

namespace belmevel
{
namespace Internal
{
    /// <summary>
    /// Represents a channel cache entry
    /// </summary>
    public class ChannelDBEntry : IChannelDBEntry
    {
        /// <summary>
        /// The last modified date
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets the unlock code.
        /// </summary>
        public string UnlockCode { get; set; }

        /// <summary>
        /// Gets or sets the channel id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the channel name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the channel version.
        /// </summary>
        public IMajMinBuildInfo Version { get; set; }

        /// <summary>
        /// Gets or sets the ids of the scenes in the channel.
        /// </summary>
        public string[] SceneIDs { get; set; }

        /// <summary>
        /// Gets or sets the manifest id.
        /// </summary>
        public string ManifestID { get; set; }

        /// <summary>
        /// Sets the entry to default values.
        /// </summary>
        public ChannelDBEntry()
        {
            ID = null;
            Name = null;
			Version = null;
            UnlockCode = null;
            SceneIDs = null;
            ManifestID = null;
			LastModified = null;
        }
        
        /// <summary>
        /// Sets the entry with a copy of another channel entry
        /// </summary>
        /// <param name='other'>
        /// Other.
        /// </param>
        public ChannelDBEntry(IChannelDBEntry other)
        {
            if (other != null)
            {
                // This is a shallow copy: the SceneIDs array and the Version object are shared
                // with the source, not duplicated.
                ID = other.ID;
                Name = other.Name;
    			Version = other.Version;
                UnlockCode = other.UnlockCode;
                SceneIDs = other.SceneIDs;
                ManifestID = other.ManifestID;
    			LastModified = other.LastModified;
            }
        }
        
        /// <summary>
        /// Gets a channel entry from json
        /// </summary>
        public static ChannelDBEntry FromJSON(JSONObject json)
        {
            ChannelDBEntry entry = new ChannelDBEntry();
			JSONObject e;
			// Each field is taken only if it is present and is a string. Otherwise it keeps its
			// null default.
			if ((e = json.GetField("id")) != null && e.IsString)
			{
				entry.ID = e.str;
			}
			// A version string that MajMinBuildInfo.TryParse rejects is dropped, and Version stays
			// null.
			if ((e = json.GetField("version")) != null && e.IsString && MajMinBuildInfo.TryParse(e.str, out MajMinBuildInfo _v))
			{
			    entry.Version = _v;
			}
			if ((e = json.GetField("manifest_id")) != null && e.IsString)
			{
				entry.ManifestID = e.str;
			}
			if ((e = json.GetField("name")) != null && e.IsString)
			{
			    entry.Name = e.str;
			}
            if ((e = json.GetField("unlock_code")) != null && e.IsString)
			{
			    entry.UnlockCode = e.str;
			}
            
            if ((e = json.GetField("last_modified")) != null)
            {
                long _ticks;
                DateTime _time;
                // Ticks are tried first because that is the form ToJSON writes, so a string of
                // digits is never read as date text. A non-string value leaves LastModified null.
                if (e.IsString && long.TryParse(e.str, out _ticks))
                {
                    entry.LastModified = new DateTime(_ticks, DateTimeKind.Utc);
                }
                else if (e.IsString && DateTime.TryParse(e.str, out _time))
                {
                    // A parsed date has Kind Local or Unspecified, so it is converted to keep the
                    // rule that values are stored in UTC.
                    entry.LastModified = _time.ToUniversalTime();
                }
            }
            if ((e = json.GetField("scene_ids")) != null)
            {
            	// The list is created only when a string item is found. With no string items,
            	// SceneIDs stays null rather than becoming an empty array. Non-string items are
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
                	entry.SceneIDs = _ids.ToArray();
                }
            }
            return entry;
        }
        
        /// <summary>
        /// Converts a channel entry to json.
        /// </summary>
        /// <param name='entry'>
        /// Entry.
        /// </param>
        public static JSONObject ToJSON(ChannelDBEntry entry)
        {
            JSONObject json = new JSONObject();
            json.AddField("id", entry.ID);
			// Version and unlock_code are omitted when null, but id, manifest_id and name are
			// always written.
			if (entry.Version != null)
			{
			    json.AddField("version", entry.Version.ToString());
			}
            json.AddField("manifest_id", entry.ManifestID);
            json.AddField("name", entry.Name);
            if (entry.UnlockCode != null)
            {
                json.AddField("unlock_code", entry.UnlockCode);
            }
            if (entry.LastModified.HasValue)
            {
                DateTime _t = entry.LastModified.Value;
                // The value is stored as UTC ticks, in 100-nanosecond units, so reading it back
                // with long.TryParse restores the exact instant. For example, one second is
                // written as "10000000".
                if (_t.Kind != DateTimeKind.Utc)
                {
                	_t = _t.ToUniversalTime();
                }
                json.AddField("last_modified", _t.Ticks.ToString());
            }
            if (entry.SceneIDs != null)
            {
            	JSONObject _list = new JSONObject();
            	foreach(string _id in entry.SceneIDs)
            	{
            		// Null IDs are dropped, so after a save and load the array can come back
            		// shorter.
            		if (_id != null)
            		{
            			_list.Add(_id);
            		}
            	}
                json.AddField("scene_ids", _list);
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
