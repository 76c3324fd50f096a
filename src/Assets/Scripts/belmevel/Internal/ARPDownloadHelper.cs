using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using belmevel.Internal;
using Zenvoro.Content.Cache;

namespace Zenvoro.Content.ARP
{
	/// <summary>Server defaults and the request shaping shared by every download from the app server.</summary>
	public class ARPDownloadHelper
	{
		public const string JsonFormatOption = "json";

		/// <summary>The app server; the setting ZENVORO_SERVER_URL overrides it.</summary>
		public static string ARPDefaultServerURL
		{
			get { return Environment.GetEnvironmentVariable("ZENVORO_SERVER_URL") ?? "http://127.0.0.1:8765/apps"; }
		}

		public const string ARPDefaultApiToken = "YOUR_API_TOKEN";
		public const string ARPDefaultPageListURLSegment = "loading_page";
		public const string ARPDefaultChannelListURLSegement = "channel_list";
		public const string ARPDefaultUnlockCode = "";

		/// <summary>Appends "k=v&amp;..." (a trailing '&amp;' is dropped) to the url's query.</summary>
		public static string AppendParams(string url, string paramStr)
		{
			paramStr = (paramStr ?? string.Empty).Trim('&');
			if (string.IsNullOrEmpty(paramStr))
				return url;
			return url + (url.Contains("?") ? "&" : "?") + paramStr;
		}

		/// <summary>Adds the device and build params the server expects (at, d, platform, sd, so, vb) to the url's query, keys in order.</summary>
		public static string MergeStandardParams(string url)
		{
			int q = url.IndexOf('?');
			string baseUrl = q < 0 ? url : url.Substring(0, q);
			var ps = new SortedDictionary<string, string>(StringComparer.Ordinal);
			if (q >= 0)
			{
				foreach (string pair in url.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
				{
					int eq = pair.IndexOf('=');
					ps[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? string.Empty : pair.Substring(eq + 1);
				}
			}
			var standard = new Dictionary<string, string>
			{
				{ "at", Zenvoro.Analytics.MixpanelAnalytics.SecondsSinceEpochTime(DateTime.UtcNow).ToString() },
				{ "d", SystemInfo.deviceUniqueIdentifier },
				{ "platform", ZenvoroVersion.GetCurrentPlatformName() },
				{ "sd", SystemInfo.deviceModel },
				{ "so", SystemInfo.operatingSystem },
				{ "vb", ZenvoroVersion.VersionBuildNumber.ToString() }
			};
			foreach (KeyValuePair<string, string> p in standard)
			{
				if (!ps.ContainsKey(p.Key) && !string.IsNullOrEmpty(p.Value))
					ps[p.Key] = Uri.EscapeDataString(p.Value).Replace("%20", "+");
			}
			return AppendParams(baseUrl, string.Join("&", ps.Select(p => p.Key + "=" + p.Value).ToArray()));
		}

		/// <summary>Download cache preparation: the standard params go on the requested url.</summary>
		public static void DownloadPreparationLogic(ref string url, ref byte[] postData, ref Dictionary<string, string> headers)
		{
			url = MergeStandardParams(url);
		}

		/// <summary>A text request; when prepared, sent after DownloadPreparationLogic through the bridge the download cache uses for the url.</summary>
		public static TextRequestOp CreateTextRequestOp(string url, bool prepareRequest)
		{
			if (!prepareRequest)
				return new TextRequestOp(url);
			return new TextRequestOp(url, (string forUrl) =>
			{
				IDownloadCacheWebBridge bridge = DownloadCacheEntry.URLIsLocal(forUrl) ? (IDownloadCacheWebBridge)new WWWBridge() : new UniWebBridge();
				byte[] postData = null;
				Dictionary<string, string> headers = null;
				DownloadPreparationLogic(ref forUrl, ref postData, ref headers);
				if (postData == null && headers == null)
					bridge.Start(forUrl);
				else
					bridge.Start(forUrl, postData, headers);
				return bridge;
			});
		}
	}
}
