/*
 * An internal op typed on itself that exposes InstallDir; its completion delegate passes the
 * directory, a skipped flag and an error.
 */
using UnityEngine;
using eldalio.Web;
using eldalio.Operations;

namespace Zenvoro.Content
{
	public delegate void CoherentInstallCompleteDelegate(string installDir, bool skipped, string error);

	internal interface ICoherentInstallOp : ISimpleOp<ICoherentInstallOp>
	{
		#region === Get/Set Fields ===
		string InstallDir
		{
			get;
		}
		#endregion
	}
}
