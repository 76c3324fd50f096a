/*
 * Builds the channel's manifest once, in the constructor, and builds each scene's manifest on its
 * first request, finding entries through the shared sync utility's bridges. ManifestForARP caches
 * one result per scene name, null included, so a scene whose entry or manifest is missing is not
 * looked up again.
 */
using System.Collections.Generic;
using System.Linq;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// A loaded channel: its entry, its manifest, and the manifests of its scenes (ARPs), read when first asked for.
	/// </summary>
	public class LoadedChannel : ILoadedChannel
	{
		private Dictionary<string, IContentManifest> arpManifests = new Dictionary<string, IContentManifest>();

		public LoadedChannel(IChannelDBEntry channel)
		{
			this.ChannelEntry = channel;
			this.ChannelManifest = ManifestFor(channel.ManifestID);
		}

		public string ChannelName
		{
			get { return this.ChannelEntry.Name; }
		}

		public IChannelDBEntry ChannelEntry { get; private set; }

		public IContentManifest ChannelManifest { get; private set; }

		public string[] ARPNames
		{
			// A null scene list reads as empty, so ManifestForARP then returns null for every
			// name.
			get { return this.ChannelEntry.SceneIDs ?? new string[0]; }
		}

		public IContentManifest ManifestForARP(string arpName)
		{
			IContentManifest manifest;
			if (!this.arpManifests.TryGetValue(arpName, out manifest))
			{
				// Names not in the channel are not cached, so each such call checks the list
				// again.
				if (!this.ARPNames.Contains(arpName))
				{
					return null;
				}
				ISceneDBEntry scene = BelmevelResources.SharedInstance.SyncUtil.SceneBridge.FindEntry(arpName);
				manifest = scene == null ? null : ManifestFor(scene.ManifestID);
				this.arpManifests[arpName] = manifest;
			}
			return manifest;
		}

		private static IContentManifest ManifestFor(string manifestID)
		{
			ISyncUtil syncUtil = BelmevelResources.SharedInstance.SyncUtil;
			IManifestDBEntry entry = string.IsNullOrEmpty(manifestID) ? null : syncUtil.ManifestBridge.FindEntry(manifestID);
			return entry == null ? null : ARPAppHelper.GenerateManifest(entry, syncUtil.ARPFileBridge);
		}
	}
}
