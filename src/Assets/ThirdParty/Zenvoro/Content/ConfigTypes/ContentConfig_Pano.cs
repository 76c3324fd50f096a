/*
 * Holds panorama view settings on top of the common fields copied from a general config. The
 * texture path resolves against the same base directory as the config itself.
 */
namespace Zenvoro.Content
{
	public class ContentConfig_Pano : ContentConfig, IContentConfig_Pano
	{
		public ContentConfig_Pano(ContentConfig from) : base(from, ContentType.Panorama)
		{
		} // End of ContentConfig_Pano.ContentConfig_Pano

		public string PrimaryTexPath { get; set; }
		/// <summary>
		/// This is null when PrimaryTexPath is null or empty; otherwise it is a file url under the
		/// config's base directory.
		/// </summary>
		public string PrimaryTexUrl { get { return UrlFor(PrimaryTexPath); } }
		public float HorizontalDegrees { get; set; }
		public float ImageNorthBearing { get; set; }
		public float VerticalRatio { get; set; }
		public float ImagePivot { get; set; }
		public bool UseCompass { get; set; }
		public bool ClampMovement { get; set; }
		public bool AutoPlay { get; set; }
		public PanoType PanoType { get; set; }
	} // End of ContentConfig_Pano
} // End of namespace Zenvoro.Content
