/*
 * Video content settings built from a base ContentConfig with the type fixed to Video. The
 * key-frame texture is stored only as a path, and its URL and full path are worked out from that
 * path on each read.
 */
namespace Zenvoro.Content
{
	public class ContentConfig_Video : ContentConfig, IContentConfig_Video
	{
		public ContentConfig_Video(ContentConfig from) : base(from, ContentType.Video)
		{
		} // End of ContentConfig_Video.ContentConfig_Video

		public bool ThreeDVideo { get; set; }
		public bool Loop { get; set; }
		public bool ApplyKeyFrameTex { get; set; }
		public string KeyFrameTexPath { get; set; }
		public string KeyFrameTexUrl { get { return UrlFor(KeyFrameTexPath); } }
		public string FullKeyFrameTexPath { get { return FullPathFor(KeyFrameTexPath); } }
		public IMaterialConfig[] MaterialConfigs { get; set; }
		public string[] MaterialNames { get; set; }
	} // End of ContentConfig_Video
} // End of namespace Zenvoro.Content
