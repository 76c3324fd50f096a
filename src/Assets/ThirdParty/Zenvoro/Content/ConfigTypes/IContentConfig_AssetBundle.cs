/*
 * Marker interface for asset-bundle content configs; it adds nothing to IContentConfig.
 */
namespace Zenvoro.Content
{
	public interface IContentConfig_AssetBundle : IContentConfig
	{
	}
}
