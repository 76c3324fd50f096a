/*
 * Holds audio playback settings, set once when the object is built from a general config. The
 * common fields are copied from that config, and the type is fixed to Audio.
 */
namespace Zenvoro.Content
{
	public class ContentConfig_Audio : ContentConfig, IContentConfig_Audio
	{
		public ContentConfig_Audio(ContentConfig from, bool threeD, float minDistance, float maxDistance, bool autoPlay, bool loop, float volume)
			: base(from, ContentType.Audio)
		{
			ThreeDSound = threeD;
			MinDistance = minDistance;
			MaxDistance = maxDistance;
			AutoPlay = autoPlay;
			Loop = loop;
			Volume = volume;
		} // End of ContentConfig_Audio.ContentConfig_Audio

		public bool ThreeDSound { get; private set; }
		public float MinDistance { get; private set; }
		public float MaxDistance { get; private set; }
		public bool AutoPlay { get; private set; }
		public bool Loop { get; private set; }
		public float Volume { get; private set; }
	} // End of ContentConfig_Audio
} // End of namespace Zenvoro.Content
