// Stand-in for the UniWeb HTTP client (HTTP.Request, HTTP.Response): requests sent over HttpClient,
// which honours the http_proxy setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP {

	public class Headers {
		readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public List<string> Keys { get { return this.values.Keys.ToList(); } }
		public string Get(string name) { return this.values.TryGetValue(name, out string v) ? v : null; }
		public void Set(string name, string value) { this.values[name] = value; }
	}

	public class Response {
		public int status { get; internal set; }
		public Headers headers { get; } = new Headers();
		public byte[] Bytes { get; internal set; }
		public string Text { get { return this.Bytes == null ? null : System.Text.Encoding.UTF8.GetString(this.Bytes); } }
	}

	public class Request {
		static readonly HttpClient client = new HttpClient();
		readonly string method;
		long expected = -1;
		long received;
		volatile bool done;

		public Request(string method, string uri, bool useCache) {
			this.method = method;
			this.uri = new Uri(uri);
		}

		public Uri uri { get; }
		public Headers headers { get; } = new Headers();
		public byte[] Bytes { get; set; }
		public Response response { get; private set; }
		public Exception exception { get; private set; }
		public bool isDone { get { return this.done; } }
		public float Progress { get { return this.done ? 1f : this.expected > 0 ? (float)this.received / this.expected : 0f; } }
		public float UploadProgress { get { return this.response != null || this.done ? 1f : 0f; } }

		public void Send() {
			Task.Run(this.Fetch);
		}

		async Task Fetch() {
			try {
				var req = new HttpRequestMessage(new HttpMethod(this.method), this.uri);
				if (this.Bytes != null) req.Content = new ByteArrayContent(this.Bytes);
				foreach (string key in this.headers.Keys) {
					if (!req.Headers.TryAddWithoutValidation(key, this.headers.Get(key)) && req.Content != null) req.Content.Headers.TryAddWithoutValidation(key, this.headers.Get(key));
				}
				using (HttpResponseMessage resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead)) {
					var r = new Response { status = (int)resp.StatusCode };
					foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.headers.Set(h.Key, string.Join(", ", h.Value));
					this.expected = resp.Content.Headers.ContentLength ?? -1;
					using (Stream s = await resp.Content.ReadAsStreamAsync())
					using (var ms = new MemoryStream()) {
						var buf = new byte[65536];
						int n;
						while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0) { ms.Write(buf, 0, n); this.received += n; }
						r.Bytes = ms.ToArray();
					}
					this.response = r;
				}
			}
			catch (Exception e) {
				this.exception = e.InnerException ?? e;
			}
			finally {
				this.done = true;
			}
		}
	}
}
