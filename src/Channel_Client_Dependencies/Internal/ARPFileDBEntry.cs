/*
 * Holds one downloaded ARP file record and converts it to and from JSON, writing the version as
 * text, the type as its enum name and the time as UTC ticks.
 */
using System;
using Zenvoro.Content;

namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Represents a downloaded ARP file entry; Path is where its files are kept.
	/// </summary>
	public class ARPFileDBEntry : IARPFileDBEntry
	{
		public string ID { get; set; }
		public IMajMinBuildInfo Version { get; set; }
		public ARPFileDBEntryType ItemType { get; set; }
		public DateTime? LastModified { get; set; }
		public string Path { get; set; }

		public ARPFileDBEntry()
		{
			ID = string.Empty;
			Version = null;
			ItemType = ARPFileDBEntryType.Unknown;
			LastModified = null;
			Path = string.Empty;
		}

		/// <summary>
		/// A null source leaves every property at its type default, not at the values the
		/// parameterless constructor sets.
		/// </summary>
		public ARPFileDBEntry(IARPFileDBEntry other)
		{
			if (other != null)
			{
				ID = other.ID;
				Version = other.Version;
				ItemType = other.ItemType;
				LastModified = other.LastModified;
				Path = other.Path;
			}
		}

		/// <summary>
		/// Each field is read only when it is present as a string and parses; any other field keeps
		/// the constructor's default.
		/// </summary>
		public static ARPFileDBEntry FromJSON(JSONObject json)
		{
			ARPFileDBEntry entry = new ARPFileDBEntry();
			JSONObject e;
			if ((e = json.GetField("id")) != null && e.IsString)
			{
				entry.ID = e.str;
			}
			if ((e = json.GetField("version")) != null && e.IsString && MajMinBuildInfo.TryParse(e.str, out MajMinBuildInfo _v))
			{
				entry.Version = _v;
			}
			if ((e = json.GetField("item_type")) != null && e.IsString)
			{
				ARPFileDBEntryType _type;
				if (Enum.TryParse(e.str, out _type))
				{
					entry.ItemType = _type;
				}
			}
			if ((e = json.GetField("path")) != null && e.IsString)
			{
				entry.Path = e.str;
			}
			if ((e = json.GetField("last_modified")) != null && e.IsString)
			{
				long _ticks;
				if (long.TryParse(e.str, out _ticks))
				{
					// Stored ticks are always read as UTC.
					entry.LastModified = new DateTime(_ticks, DateTimeKind.Utc);
				}
			}
			return entry;
		}

		public static JSONObject ToJSON(IARPFileDBEntry entry)
		{
			JSONObject json = new JSONObject();
			json.AddField("id", entry.ID);
			if (entry.Version != null)
			{
				json.AddField("version", entry.Version.ToString());
			}
			json.AddField("item_type", entry.ItemType.ToString());
			json.AddField("path", entry.Path ?? string.Empty);
			if (entry.LastModified.HasValue)
			{
				DateTime _t = entry.LastModified.Value;
				// Times are stored in UTC, so a local time is converted first and reads back as
				// its UTC equivalent.
				if (_t.Kind != DateTimeKind.Utc)
				{
					_t = _t.ToUniversalTime();
				}
				json.AddField("last_modified", _t.Ticks.ToString());
			}
			return json;
		}
	}
}
}
