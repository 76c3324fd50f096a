// Stand-in for the analytics services that the app reaches through the http_proxy setting: Mixpanel
// (api.mixpanel.com track/import/engage, base64 JSON in `data`) answers 1, Google Analytics
// (www.google-analytics.com/__utm.gif) answers a 1x1 GIF. Each hit is a line of the hits file:
// `mixpanel track {decoded JSON}` or `google /__utm.gif?{unescaped query}`.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Zenvoro.Server {

	public static class AnalyticsHits {
		static readonly byte[] Gif = Convert.FromBase64String("R0lGODlhAQABAIAAAP///wAAACH5BAEAAAAALAAAAAABAAEAAAICRAEAOw==");
		static readonly object fileLock = new object();

		/// <summary>Answers and records a request for an analytics host; false for any other host.</summary>
		public static bool Answer(HttpListenerContext ctx, string hitsFile) {
			Uri url = ctx.Request.Url;
			string host = url.Host.ToLowerInvariant();
			string hit;
			byte[] body;
			if (host.EndsWith("mixpanel.com")) {
				string data = url.Query.TrimStart('?').Split('&').Where(p => p.StartsWith("data=")).Select(p => p.Substring(5)).FirstOrDefault() ?? "";
				hit = "mixpanel " + url.AbsolutePath.Trim('/') + " " + Encoding.UTF8.GetString(Convert.FromBase64String(Uri.UnescapeDataString(data)));
				body = Encoding.ASCII.GetBytes("1");
				ctx.Response.ContentType = "text/plain";
			}
			else if (host.EndsWith("google-analytics.com")) {
				hit = "google " + Uri.UnescapeDataString(url.PathAndQuery);
				body = Gif;
				ctx.Response.ContentType = "image/gif";
			}
			else {
				return false;
			}
			lock (fileLock) {
				File.AppendAllText(hitsFile, hit.Replace('\n', ' ') + "\n");
			}
			ctx.Response.ContentLength64 = body.Length;
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
			return true;
		}
	}
}
