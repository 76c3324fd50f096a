using System;


namespace Zenvoro.Content.ARP
{
	/* What the running app can play: its platforms, ARP version and build, and Unity version */
	public interface IARPAppInfo
	{
		/// <summary>
		/// The parser never asks about ContentPlatform.Unknown. Configs without a platform skip
		/// this check.
		/// </summary>
		bool CanHandlePlatform( ContentPlatform platform );
		ContentPlatform GetPrimaryPlatform();
		IMajMinBuildInfo GetPrimaryARPVersion();
		int GetARPBuildNumber();
		IMajMinBuildInfo GetUnityVersion();
	}
}
