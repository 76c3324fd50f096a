namespace Zenvoro.Content
{
	public class ContentConfig_AssetBundle : ContentConfig, IContentConfig_AssetBundle
	{
		public ContentConfig_AssetBundle(ContentConfig from) : base(from, ContentType.AssetBundle)
		{
		} // End of ContentConfig_AssetBundle.ContentConfig_AssetBundle
	} // End of ContentConfig_AssetBundle
} // End of namespace Zenvoro.Content
