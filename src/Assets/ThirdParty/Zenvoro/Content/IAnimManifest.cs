/*
 * A versioned manifest listing animation ranges as IAnimInfo and key-frame events as
 * IAnimEventData sequences.
 */
using System.Collections.Generic;

namespace Zenvoro.Content
{
	/// <summary>
	/// Anim manifest.
	/// </summary>
	public interface IAnimManifest
	{
		#region === Get/Set Fields ===

		int ManifestVersion
		{
			get;
		}

		IEnumerable<IAnimInfo> AnimInfos
		{
			get;
		}

		IEnumerable<IAnimEventData> AnimEventInfos
		{
			get;
		}
		#endregion
	}
}
