/*
 * Maps a Unity RuntimePlatform to the matching ContentPlatform value for five player platforms,
 * and returns Unknown for any other runtime value.
 */
using System;

namespace Zenvoro.Content
{
	public static class ContentPlatformHelper
	{
		#region Conversion

		public static ContentPlatform Convert(UnityEngine.RuntimePlatform runtimePlatform)
		{
			switch (runtimePlatform)
			{
			case UnityEngine.RuntimePlatform.IPhonePlayer:
				return ContentPlatform.iOS;

			case UnityEngine.RuntimePlatform.Android:
				return ContentPlatform.Android;

			case UnityEngine.RuntimePlatform.WindowsPlayer:
				return ContentPlatform.Windows;

			case UnityEngine.RuntimePlatform.WP8Player:
				return ContentPlatform.WindowsPhone;

			case UnityEngine.RuntimePlatform.OSXPlayer:
				return ContentPlatform.OSX;
			}

			// Reached for any unmatched value, for example WindowsEditor or OSXEditor, so runs in
			// the editor report Unknown rather than their host system.
			return ContentPlatform.Unknown;
		} // End of ContentPlatformHelper.Convert

		#endregion
	} // End of ContentPlatformHelper
} // End of namespace Zenvoro.Content
