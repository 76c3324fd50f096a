using System;
using Zenvoro.Content;
using Brilarex.Data;

namespace belmevel
{
namespace Internal
{
    /// <summary>
    /// Represents a scene cache entry
    /// </summary>
    public class SceneDBEntry : ISceneDBEntry
    {
        /// <summary>
        /// Gets or sets the scene id.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the scene name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the scene version.
        /// </summary>
        public IMajMinBuildInfo Version { get; set; }

        /// <summary>
        /// Gets or sets the manifest id.
        /// </summary>
        public string ManifestID { get; set; }

        /// <summary>
        /// The last modified date
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Sets the entry to default values.
        /// </summary>
        public SceneDBEntry()
        {
            // Strings default to empty, not null, so an ID, name or manifest id missing from the
            // JSON reads back as "".
            ID = string.Empty;
            Name = string.Empty;
            Version = null;
            ManifestID = string.Empty;
            LastModified = null;
        }
        
        /// <summary>
        /// Sets the entry with a copy of another scene entry
        /// </summary>
        /// <param name='other'>
        /// Other.
        /// </param>
        public SceneDBEntry(ISceneDBEntry other)
        {
            if (other != null)
            {
                // This is a shallow copy: Version is the same object as the source's.
                ID = other.ID;
                Name = other.Name;
                Version = other.Version;
                ManifestID = other.ManifestID;
		        LastModified = other.LastModified;
            }
        }
        
        /// <summary>
        /// Gets a scene entry from json
        /// </summary>
        public static SceneDBEntry FromJSON(JSONObject json)
        {
            SceneDBEntry entry = new SceneDBEntry();
			JSONObject e;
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
            
            if ((e = json.GetField("last_modified")) != null)
            {
                long _ticks;
                DateTime _time;
                // Ticks are tried first because ToJSON writes ticks. Date text is the fallback,
                // and a non-string value leaves LastModified null.
                if (e.IsString && long.TryParse(e.str, out _ticks))
                {
                    entry.LastModified = new DateTime(_ticks, DateTimeKind.Utc);
                }
                else if (e.IsString && DateTime.TryParse(e.str, out _time))
                {
                    entry.LastModified = _time.ToUniversalTime();
                }
            }
            return entry;
        }
        
        /// <summary>
        /// Converts a scene entry to json.
        /// </summary>
        /// <param name='entry'>
        /// Entry.
        /// </param>
        public static JSONObject ToJSON(SceneDBEntry entry)
        {
            JSONObject json = new JSONObject();
            json.AddField("id", entry.ID);
			if (entry.Version != null)
			{
			    json.AddField("version", entry.Version.ToString());
			}
            // manifest_id and name are always written, even when empty. Only version and
            // last_modified are optional.
            json.AddField("manifest_id", entry.ManifestID);
            json.AddField("name", entry.Name);
            if (entry.LastModified.HasValue)
            {
                DateTime _t = entry.LastModified.Value;
                if (_t.Kind != DateTimeKind.Utc)
                {
                	_t = _t.ToUniversalTime();
                }
                // UTC ticks are written as a string so FromJSON restores the exact instant.
                json.AddField("last_modified", _t.Ticks.ToString());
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
