namespace Zenvoro.Content
{
	public class ContentConfig_WebPage : ContentConfig, IContentConfig_WebPage
	{
		public ContentConfig_WebPage(ContentConfig from) : base(from, ContentType.WebPage)
		{
		} // End of ContentConfig_WebPage.ContentConfig_WebPage
	} // End of ContentConfig_WebPage
} // End of namespace Zenvoro.Content
