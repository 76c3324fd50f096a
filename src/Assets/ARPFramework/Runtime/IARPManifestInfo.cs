namespace Zenvoro.Content.ARP
{
	/* The VersionInfo of a manifest, and the name of the content it describes */
	public interface IARPManifestInfo
	{
		/// <summary>
		/// ARPManifestParser fills only Version and Platform. Name comes through SetName.
		/// </summary>
		string Name { get; }
		int Version { get; }
		ContentPlatform Platform { get; }

		void SetName( string name );
	}
}
