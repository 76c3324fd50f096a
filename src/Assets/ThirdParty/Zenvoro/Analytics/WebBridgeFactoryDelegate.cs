namespace Zenvoro.Analytics
{
	/// <summary>
	/// Web bridge factory delegate.
	/// </summary>
	public delegate Zenvoro.Content.Cache.IDownloadCacheWebBridge WebBridgeFactoryDelegate();
}
