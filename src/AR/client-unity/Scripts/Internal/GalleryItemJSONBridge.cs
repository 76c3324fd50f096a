/*
 * Converts gallery items to and from JSON objects with the fields id, collection, path, cache_time
 * and item_type. Writing always emits all five, with the time in RFC1123 form and the type as its
 * enum name. Reading accepts numbers for string fields and either names or numbers for the type,
 * and it skips missing, empty or unparseable fields so the GalleryItem defaults remain. Any
 * non-null parsed object yields an item.
 */
using System;
using System.Collections.Generic;
using Brilarex.Data;

namespace belmevel.Internal {
public class GalleryItemJSONBridge
{
    public static string GalleryItemsToJSON(IGalleryItem[] items)
    {
        JSONObject jsonObj = PerformJSONFromGalleryItems(items);
        if (jsonObj != null)
        {
            return jsonObj.ToString();
        }
        else
        {
            // A null array becomes a serialised empty JSON array rather than an empty string.
            return new JSONObject(JSONObject.Type.ARRAY).ToString();
        }
    }
    
    public static string GalleryItemToJSON(IGalleryItem item)
    {
        JSONObject jsonObj = PerformJSONFromGalleryItem(item);
        if (jsonObj != null)
        {
            return jsonObj.ToString();
        }
        else
        {
            // A null item gives an empty string, which JSONToGalleryItem maps back to null.
            return string.Empty;
        }
    }

    public static GalleryItem[] JSONToCacheInfos (string jsonStr)
    {
        if (String.IsNullOrEmpty(jsonStr))
        {
            return new GalleryItem[0];
        }
        else
        {
            return PerformJSONToGalleryItems(new JSONObject(jsonStr, -2, false, false));
        }
    }
    
    public static GalleryItem JSONToGalleryItem (string jsonStr)
    {
        if (String.IsNullOrEmpty(jsonStr))
        {
            return null;
        }
        else
        {
            return PerformJSONToGalleryItem(new JSONObject(jsonStr, -2, false, false));
        }
    }

    static GalleryItem[] PerformJSONToGalleryItems (JSONObject jsonObj)
    {
        if (jsonObj == null)
        {
            return new GalleryItem[0];
        }
        
        List<GalleryItem> items = new List<GalleryItem>();
        // Input that is not an array yields an empty result rather than a single item.
        if (jsonObj.IsArray)
        {
            for (int i = 0; i < jsonObj.Count; ++i)
            {
                GalleryItem item = PerformJSONToGalleryItem(jsonObj[i]);
                if (item != null)
                {
                    items.Add(item);
                }
            }
        }
        
        return items.ToArray();
    }

    static JSONObject PerformJSONFromGalleryItems (IGalleryItem[] items)
    {
        if (items == null)
        {
            return null;
        }
        
        JSONObject jsonObj = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < items.Length; ++i)
        {
            // Null entries are skipped, so the output array never contains a null element.
            if (items[i] != null)
            {
                jsonObj.Add(PerformJSONFromGalleryItem(items[i]));
            }
        }
        
        return jsonObj;
    }
    
    static GalleryItem PerformJSONToGalleryItem (JSONObject jsonObj)
    {
        if (jsonObj == null)
        {
            return null;
        }
        
        GalleryItem item = new GalleryItem();
        
        JSONObject fld;
        
        string idStr = null;
        string collectionStr = null;
        string pathStr = null;
        GalleryItemType? itemType = null;
        DateTime? cacheTime = null;
        
        if ((fld = jsonObj.GetField("id")) != null)
        {
            if (fld.IsString)
            {
                idStr = fld.str;
            }
            else if (fld.IsNumber)
            {
                // A numeric value is turned into text with ToString, so 7 becomes "7".
                idStr = fld.n.ToString();
            }
        }
        if ((fld = jsonObj.GetField("collection")) != null)
        {
            if (fld.IsString)
            {
                collectionStr = fld.str;
            }
            else if (fld.IsNumber)
            {
                collectionStr = fld.n.ToString();
            }
        }
        if ((fld = jsonObj.GetField("path")) != null)
        {
            if (fld.IsString)
            {
                pathStr = fld.str;
            }
            else if (fld.IsNumber)
            {
                pathStr = fld.n.ToString();
            }
        }
        if ((fld = jsonObj.GetField("cache_time")) != null)
        {
            if (fld.IsString)
            {
                DateTime dt;
                // The parse follows the current culture; a failed parse leaves CacheTime at its
                // default.
                if (DateTime.TryParse(fld.str, out dt))
                {
                    cacheTime = dt;
                }
            }
        }
        if ((fld = jsonObj.GetField("item_type")) != null) {
            if (fld.IsString)
            {
                try
                {
                    // Enum.Parse throws on an unknown name; the catch drops such a value.
                    itemType = (GalleryItemType)Enum.Parse(typeof(GalleryItemType), fld.str);
                }
                catch
                {
                    itemType = null;
                }
            }
            else if (fld.IsNumber)
            {
                // A numeric type is cast first and then kept only if Enum.IsDefined confirms it;
                // other values are dropped.
                GalleryItemType type = (GalleryItemType)(int)fld.n;
                if (Enum.IsDefined(typeof(GalleryItemType), type))
                {
                    itemType = type;
                }
            }
        }
        // Empty strings are not assigned, so the defaults from new GalleryItem() stay in place.
        if (!String.IsNullOrEmpty(idStr))
        {
            item.ID = idStr;
        }
        if (!String.IsNullOrEmpty(collectionStr))
        {
            item.Collection = collectionStr;
        }
        if (!String.IsNullOrEmpty(pathStr))
        {
            item.Path = pathStr;
        }
        if (cacheTime != null)
        {
            item.CacheTime = cacheTime.Value;
        }
        if (itemType != null)
        {
            item.ItemType = itemType.Value;
        }
        
        return item;
    }
    
    static JSONObject PerformJSONFromGalleryItem (IGalleryItem item)
    {
        if (item == null)
        {
            return null;
        }
        JSONObject jsonObj = new JSONObject();
        jsonObj.AddField("id", item.ID);
        jsonObj.AddField("collection", item.Collection);
        jsonObj.AddField("path", item.Path);
        // The "r" pattern appends GMT without converting the value, so times should already be
        // UTC; GalleryDB's loader converts parsed times back to UTC.
        jsonObj.AddField("cache_time", item.CacheTime.ToString("r"));
        // The enum name is written here; the reader also accepts the numeric value.
        jsonObj.AddField("item_type", item.ItemType.ToString());
        return jsonObj;
    }
}
}
