/*
 * Declares the download-cache hooks: a validity check on an unpacked directory, a resolver from a
 * URL to a web bridge, a by-ref request preparer, a progress callback, and factories for
 * post-download and post-unpack work.
 */
using eldalio.Operations;
using eldalio.DIGUI;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.AssetBundles;
using Zenvoro.Content.AssetBundles.WinNoEh;

namespace Zenvoro.Content.Cache {
	public delegate bool UnpackValidityDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry);
	public delegate IDownloadCacheWebBridge WWWBridgeResolver(string url);
	/// <summary>
	/// All three arguments are ref, so the callee can replace the URL, the post body and the header
	/// dictionary.
	/// </summary>
	public delegate void PrepareWWWDelegate(ref string url, ref byte[] postData, ref System.Collections.Generic.Dictionary<string, string> headers);
	public delegate void ProgressDelegate(float progress);
	public delegate ISimpleOp PostDownloadLogicFactory(IDownloadCacheEntry forEntry, ProgressDelegate progressCB);
	public delegate System.Collections.IEnumerator PostUnpackLogicDelegate(string unpackedDirectory, IDownloadCacheEntry forEntry, ProgressDelegate progressCB);
}
