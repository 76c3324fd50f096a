using System;
using System.Collections;
using System.IO;
using eldalio.Operations;


namespace Zenvoro.Content.ARP
{
	/* Reads the manifest.xml of an ARP already unpacked into a folder; its configs point into that folder */
	public class ARPUnpackOp : SimpleOperation<ARPUnpackOp>
	{
		public IARPManifest UnpackedManifest { get; private set; }


		/// <summary>
		/// The manifest is read only when the operation is stepped. UnpackedManifest stays null
		/// until then.
		/// </summary>
		public static ARPUnpackOp ParseOpForUnpackedARP( IARPAppInfo appInfo, string unpackedDir )
		{
			var op = new ARPUnpackOp();
			op.curOp = op.ParseOperation( appInfo, unpackedDir );
			return op;
		}


		private IEnumerator ParseOperation( IARPAppInfo appInfo, string unpackedDir )
		{
			// A missing manifest.xml throws here, during the first step.
			var manifest = ARPManifestParser.ManifestFromText( File.ReadAllText( Path.Combine( unpackedDir, "manifest.xml" ) ), appInfo );
			// Set after parsing, so relative config paths point into unpackedDir.
			manifest.SetBaseDirectory( unpackedDir );
			this.UnpackedManifest = manifest;
			yield break;
		}
	}
}
