/*
 * Marker interface for web-page content configs; it adds nothing to IContentConfig.
 */
namespace Zenvoro.Content
{
	public interface IContentConfig_WebPage : IContentConfig
	{
	}
}
