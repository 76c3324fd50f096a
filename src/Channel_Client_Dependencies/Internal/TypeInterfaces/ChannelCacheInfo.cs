namespace belmevel
{
namespace Internal
{
	/// <summary>
	/// Represents basic information of a channel. Only information relevant for client should be included. (check for latest version etc).
	/// </summary>
	public class ChannelCacheInfo : IChannelCacheInfo
	{

		/// <summary>
		/// Creates a channel cache info object.
		/// </summary>
		public ChannelCacheInfo()
		{
		}
		/// <summary>
		/// The constructor sets nothing, so every property starts null. That includes Scenes, which
		/// is null rather than an empty array.
		/// </summary>
		public string ID{get; set;}

		public string Name{get; set;}

		/// <summary>
		/// Gets the unlock code.
		/// </summary>
		/// <value>The unlock code.</value>
		public string UnlockCode{get; set;}

		public Zenvoro.Content.IMajMinBuildInfo Version{get; set;}

		public System.Nullable<System.DateTime> LastModifiedTime{get; set;}

		public IManifestCacheInfo Manifest{get; set;}

		public ISceneCacheInfo[] Scenes{get; set;}
	}
}
}
