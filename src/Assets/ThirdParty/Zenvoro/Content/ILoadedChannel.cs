/*
 * A loaded channel with its name, database entry, top-level manifest and a list of ARP names.
 * ManifestForARP takes one of those names and returns a manifest.
 */
namespace Zenvoro.Content
{
	using belmevel.Internal;

	/// <summary>
	/// Loaded channel.
	/// </summary>
	public interface ILoadedChannel
	{
		#region === Get/Set Fields ===

		string ChannelName
		{
			get;
		}

		IChannelDBEntry ChannelEntry
		{
			get;
		}

		IContentManifest ChannelManifest
		{
			get;
		}

		string[] ARPNames
		{
			get;
		}

		IContentManifest ManifestForARP(string arpName);
		#endregion
	}
}
