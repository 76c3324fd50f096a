/*
 * Converts page cache infos to and from JSON objects with the fields id, version, zip_url and
 * zip_last_modified. The public methods wrap private converters and turn null or empty input into
 * harmless results: an empty JSON array, an empty string or an empty info array. Reading is
 * lenient: the text fields accept a string or a number, and a field that is missing, empty or of
 * another type keeps its default. Size is neither written nor read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Brilarex.Data;

namespace belmevel.Internal
{
    public class BelmevelPageJSONBridge
    {
        public static string CacheInfosToJSON(IBelmevelPageCacheInfo[] infos)
        {
            var retVal = PerformJSONFromCacheInfos(infos);
            if (retVal != null)
            {
                return retVal.ToString();
            }
            // A null input array yields an empty JSON array rather than an empty string.
            return (new JSONObject(JSONObject.Type.ARRAY)).ToString();
        }

        public static string CacheInfoToJSON(IBelmevelPageCacheInfo info)
        {
            var retVal = PerformJSONFromCacheInfo(info);
            // A null info yields an empty string.
            return (retVal == null ? string.Empty : retVal.ToString());
        }

        public static BelmevelPageCacheInfo[] JSONToCacheInfos(string jsonStr)
        {
            return PerformJSONToCacheInfos(string.IsNullOrEmpty(jsonStr) ? null : new JSONObject(jsonStr));
        }

        public static BelmevelPageCacheInfo JSONToCacheInfo(string jsonStr)
        {
            return PerformJSONToCacheInfo(string.IsNullOrEmpty(jsonStr) ? null : new JSONObject(jsonStr));
        }

        private static BelmevelPageCacheInfo[] PerformJSONToCacheInfos(JSONObject jsonObj)
        {
            if (jsonObj == null)
            {
                return new BelmevelPageCacheInfo[0];
            }
            var outList = new List<BelmevelPageCacheInfo>();
            // JSON that is not an array produces an empty result instead of an error.
            if (jsonObj.IsArray)
            {
                for (int i = 0; i < jsonObj.Count; i++)
                {
                    var info = PerformJSONToCacheInfo(jsonObj[i]);
                    // Entries that convert to null are left out.
                    if (info != null)
                    {
                        outList.Add(info);
                    }
                }
            }
            return outList.ToArray();
        }

        private static JSONObject PerformJSONFromCacheInfos(IBelmevelPageCacheInfo[] infos)
        {
            if (infos == null)
            {
                return null;
            }
            var outObj = new JSONObject(JSONObject.Type.ARRAY);
            for (int i = 0; i < infos.Length; i++)
            {
                // Null entries are skipped, so the output can be shorter than the input.
                if (infos[i] != null)
                {
                    outObj.Add(PerformJSONFromCacheInfo(infos[i]));
                }
            }
            return outObj;
        }

        private static BelmevelPageCacheInfo PerformJSONToCacheInfo(JSONObject jsonObj)
        {
            if (jsonObj == null)
            {
                return null;
            }

            BelmevelPageCacheInfo retVal = new BelmevelPageCacheInfo();

            JSONObject o;
            string id = null;
            string version = null;
            string zipUrl = null;
            DateTime? zipLastModified = null;
            DateTime odt;

            if ((o = jsonObj.GetField("id")) != null)
            {
                if (o.IsString)
                {
                    id = o.str;
                }
                else if (o.IsNumber)
                {
                    // Numbers are turned into text with default formatting under the current
                    // culture, so 2 becomes "2".
                    id = o.n.ToString();
                }
            }
            if ((o = jsonObj.GetField("version")) != null)
            {
                if (o.IsString)
                {
                    version = o.str;
                }
                else if (o.IsNumber)
                {
                    version = o.n.ToString();
                }
            }
            if ((o = jsonObj.GetField("zip_url")) != null)
            {
                if (o.IsString)
                {
                    zipUrl = o.str;
                }
                else if (o.IsNumber)
                {
                    zipUrl = o.n.ToString();
                }
            }
            // The time is read only from a string that parses under the current culture.
            // AdjustToUniversal turns it into UTC, and an unparseable value leaves the time null.
            if ((o = jsonObj.GetField("zip_last_modified")) != null
                && o.IsString
                && DateTime.TryParse(o.str, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out odt))
            {
                zipLastModified = odt;
            }

            // Empty strings are not copied, so those properties keep the constructor's
            // empty-string default.
            if (!string.IsNullOrEmpty(id))
            {
                retVal.ID = id;
            }
            if (!string.IsNullOrEmpty(version))
            {
                retVal.Version = version;
            }
            if (!string.IsNullOrEmpty(zipUrl))
            {
                retVal.ZipUrl = zipUrl;
            }
            if (zipLastModified != null)
            {
                retVal.LastModifiedTime = zipLastModified.Value;
            }

            return retVal;
        }

        private static JSONObject PerformJSONFromCacheInfo(IBelmevelPageCacheInfo info)
        {
            if (info == null)
            {
                return null;
            }

            JSONObject retVal = new JSONObject();
            retVal.AddField("id", info.ID);
            retVal.AddField("version", info.Version);
            retVal.AddField("zip_url", info.ZipUrl);
            if (info.LastModifiedTime != null)
            {
                // Written with the "r" RFC 1123 pattern, which holds whole seconds only; this
                // matches the second-level comparison of cache times.
                retVal.AddField("zip_last_modified", info.LastModifiedTime.Value.ToString("r"));
            }
            return retVal;
        }
    }
}
