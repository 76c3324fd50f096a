/*
 * Read-only settings for panorama content: image URL, horizontal degrees, north bearing, vertical
 * ratio, pivot and the compass, movement-clamp and autoplay flags. PanoType gives the projection
 * shape, and Unknown is the default zero value.
 */
namespace Zenvoro.Content
{
	public enum PanoType
	{
		Unknown = 0,
		Cylinder,
		Sphere
	}

	public interface IContentConfig_Pano : IContentConfig
	{
		#region === Get/Set Fields ===

		string PrimaryTexUrl
		{
			get;
		}

		float HorizontalDegrees
		{
			get;
		}

		float ImageNorthBearing
		{
			get;
		}

		float VerticalRatio
		{
			get;
		}

		float ImagePivot
		{
			get;
		}

		bool UseCompass
		{
			get;
		}

		bool ClampMovement
		{
			get;
		}

		bool AutoPlay
		{
			get;
		}

		PanoType PanoType
		{
			get;
		}
		#endregion
	}
}
