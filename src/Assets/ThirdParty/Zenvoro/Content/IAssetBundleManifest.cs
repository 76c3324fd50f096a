/*
 * Describes a built asset bundle: manifest version, build version string, target RuntimePlatform,
 * object names (optionally filtered by Unity object type T), and the main asset's name and
 * System.Type.
 */
using System;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Asset bundle manifest.
	/// </summary>
	public interface IAssetBundleManifest
	{
		#region === Get/Set Fields ===
		int ManifestVersion
		{
			get;
		}
		string BuildVersion
		{
			get;
		}
		RuntimePlatform Platform
		{
			get;
		}

		string[] GetAllObjectNames<T>()
		   where T : UnityEngine.Object;
		string[] GetAllObjectNames();
		string[] GetAllGameObjectNames();

		string MainAssetName
		{
			get;
		}
		Type MainAssetType
		{
			get;
		}
		#endregion
	}
}
