/*
 * Downloads a URL as text in a stepped operation, reporting progress and throwing with the URL and
 * error text when the download fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using eldalio.Operations;
using UnityEngine;
using Zenvoro.Content.Cache;

namespace belmevel.Internal
{
	public class TextRequestOp : SimpleOperation<ITextRequestOp>, ITextRequestOp
	{
    public TextRequestOp(string url, Func<string, IDownloadCacheWebBridge> webFactoryFunc = null)
		{
			URL = url;
			curOp = RequestTextLogic(webFactoryFunc);
		}

		public string URL { get; private set; }

		public string ResponseText { get; private set; }
    
    private IEnumerator RequestTextLogic(Func<string, IDownloadCacheWebBridge> webFactoryFunc)
		{
			if (string.IsNullOrEmpty(URL))
			{
				throw new Exception("No URL provided");
			}
      IDownloadCacheWebBridge www;
      // A factory may return a bridge that is already started, which is why Start is skipped when
      // Started is true; without a factory, a new WWWBridge is used.
      if (webFactoryFunc != null)
      {
        www = webFactoryFunc(URL);
      }
      else
      {
        www = new WWWBridge();
      }
			if (www == null)
			{
				throw new Exception("Failed to generate downloader");
			}
			if (!www.Started)
			{
				www.Start(URL);
			}
			while (!www.IsDone)
			{
				curProgress = www.Progress;
				yield return false;
			}
			if (!string.IsNullOrEmpty(www.Error))
			{
				throw new Exception("Failed to download text at '" + URL + "'\nError: " + www.Error);
			}
			var responseTxt = string.Empty;
			// If the Text getter throws, the exception is rethrown with the original as its inner
			// exception; ResponseText stays null unless this step succeeds.
			try
			{
				responseTxt = www.Text;
			}
			catch (Exception e)
			{
				throw new Exception("Failed to get text out of download. Check inner exception for more details", e);
			}
			ResponseText = responseTxt;
		}
    
	}
}
