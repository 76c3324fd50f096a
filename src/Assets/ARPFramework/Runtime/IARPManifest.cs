namespace Zenvoro.Content.ARP
{
	/* A scene's manifest.xml as read for the running app: its content and view configs */
	public interface IARPManifest : IContentManifest
	{
		IARPManifestInfo VersionInfo { get; }

		/// <summary>
		/// ARPUnpackOp sets this to the folder the ARP was unpacked into.
		/// </summary>
		void SetBaseDirectory( string toDir );
	}
}
