/*
 * Holds a manifest's name, version and platform in public fields and exposes them read-only
 * through explicit IARPManifestInfo properties, while SetName lets ARPManifest.SetContentName
 * rename it.
 */
using System;

namespace Zenvoro.Content.ARP
{
	public class ARPManifestInfo : IARPManifestInfo
	{
		public string 			Name;
		public int 				Version;
		public ContentPlatform 	Platform;

		string IARPManifestInfo.Name
		{
			get { return Name; }
		}

		int IARPManifestInfo.Version
		{
			get { return Version; }
		}

		ContentPlatform IARPManifestInfo.Platform
		{
			get { return Platform; }
		}

		public void SetName(string name)
		{
			Name = name;
		} // End of ARPManifestInfo.SetName
	} // End of ARPManifestInfo
} // End of namespace Zenvoro.Content.ARP
