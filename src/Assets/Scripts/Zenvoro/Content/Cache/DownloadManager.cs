using eldalio.Operations;
using eldalio.DIGUI;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.AssetBundles;
using Zenvoro.Content.AssetBundles.WinNoEh;

namespace Zenvoro.Content.Cache {
	public delegate bool UnpackValidityDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry);
	public delegate IDownloadCacheWebBridge WWWBridgeResolver(string url);
}
