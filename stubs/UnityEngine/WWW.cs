// Stand-in for the Unity engine's WWW: http(s) over HttpClient (which honours the http_proxy setting)
// and file:// from disk. Response headers carry a "STATUS" line as Unity gives them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine {

	public class WWW : IDisposable {
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		byte[] data;
		long expected = -1;
		long received;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
			this.url = url;
			this.task = Task.Run(() => this.Fetch(postData, headers));
		}

		public string url { get; }
		public bool isDone { get { return this.task.IsCompleted; } }
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
		public float progress { get { return this.isDone ? 1f : this.expected > 0 ? (float)this.received / this.expected : 0f; } }
		/// <summary>
		/// This stays at 0 until the whole request is done, unlike Unity, which reports how much of
		/// the upload has been sent so far.
		/// </summary>
		public float uploadProgress { get { return this.isDone ? 1f : 0f; } }
		public int size { get { return this.isDone && this.data != null ? this.data.Length : 0; } }
		public int bytesDownloaded { get { return (int)this.received; } }
		public byte[] bytes { get { return this.isDone ? this.data ?? new byte[0] : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(this.bytes); } }
		public Texture2D texture {
			get {
				var t = new Texture2D(2, 2);
				t.LoadImage(this.bytes);
				return t;
			}
		}
		/// <summary>A clip of the downloaded sound: its length is read from a WAV header, other formats give no length.</summary>
		public AudioClip GetAudioClip(bool threeD) {
			byte[] b = this.bytes;
			var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(this.url) };
			if (b.Length < 44 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return clip;
			clip.channels = BitConverter.ToInt16(b, 22);
			clip.frequency = BitConverter.ToInt32(b, 24);
			int frameBytes = Math.Max(1, clip.channels * BitConverter.ToInt16(b, 34) / 8);
			for (int i = 12; i + 8 <= b.Length && i >= 12; i += 8 + BitConverter.ToInt32(b, i + 4)) {
				if (System.Text.Encoding.ASCII.GetString(b, i, 4) != "data") continue;
				clip.samples = BitConverter.ToInt32(b, i + 4) / frameBytes;
				clip.length = (float)clip.samples / Math.Max(1, clip.frequency);
				break;
			}
			return clip;
		}
		public AssetBundle assetBundle { get { return this.isDone ? AssetBundle.CreateFromMemory(this.bytes).assetBundle : null; } }
		/// <summary>
		/// The body is empty, so the request keeps running and its data stays. In Unity, Dispose
		/// aborts a download that is still in progress.
		/// </summary>
		public void Dispose() { }

		async Task Fetch(byte[] postData, Dictionary<string, string> headers) {
			try {
				if (this.url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) || !this.url.Contains("://")) {
					string path = this.url.Contains("://") ? Uri.UnescapeDataString(this.url.Substring(7)) : this.url;
					if (!File.Exists(path)) { this.error = "Couldn't open file " + path; return; }
					this.data = File.ReadAllBytes(path);
					this.received = this.data.Length;
					this.responseHeaders["STATUS"] = "HTTP/1.1 200 OK";
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, this.url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null) {
					foreach (KeyValuePair<string, string> h in headers) {
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
				using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead)) {
					var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					hs["STATUS"] = string.Format("HTTP/{0} {1} {2}", resp.Version, (int)resp.StatusCode, resp.ReasonPhrase);
					foreach (var h in resp.Headers.Concat(resp.Content.Headers)) hs[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					this.expected = resp.Content.Headers.ContentLength ?? -1;
					using (Stream s = await resp.Content.ReadAsStreamAsync())
					using (var ms = new MemoryStream()) {
						var buf = new byte[65536];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0) { ms.Write(buf, 0, n); this.received += n; }
						this.data = ms.ToArray();
					}
					this.responseHeaders = hs;
					if ((int)resp.StatusCode >= 400) this.error = string.Format("{0} {1}", (int)resp.StatusCode, resp.ReasonPhrase);
				}
			}
			catch (Exception e) {
				this.error = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}
}
