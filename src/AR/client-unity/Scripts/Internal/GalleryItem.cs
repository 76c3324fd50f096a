/*
 * Plain data record for a gallery entry. The parameterless constructor sets the strings to empty
 * and the type to Unknown. The copying constructor copies all five properties; given null, it
 * leaves each property at its type default, so the strings stay null.
 */
using System;

namespace belmevel.Internal {
public class GalleryItem : IGalleryItem
{
    public GalleryItem()
    {
        this.ID = String.Empty;
        this.ItemType = GalleryItemType.Unknown;
        this.Collection = String.Empty;
        this.Path = String.Empty;
    }
    
    public GalleryItem (IGalleryItem other)
    {
        if (other != null)
        {
            this.ID = other.ID;
            this.ItemType = other.ItemType;
            this.Collection = other.Collection;
            this.Path = other.Path;
            this.CacheTime = other.CacheTime;
        }
    }
    
	public string ID
    {
        get;
        set;
    }
    
	public GalleryItemType ItemType
    {
        get;
        set;
    }
	
	public DateTime CacheTime
    {
        get;
        set;
    }
	
	public string Collection
    {
        get;
        set;
    }
	
	public string Path
    {
        get;
        set;
    }
}
}
