// Stand-in for the AR player's app server: serves the files of a data folder over HTTP on 127.0.0.1
// with Last-Modified, answers 304 to If-Modified-Since, and serves NAME.zip zipped from the folder NAME/;
// the page list (PageList.cs) and the channel list (ChannelList.cs) are made from the data folder.
// It takes any host name (the analytics hosts come through the http_proxy setting), from local clients only.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Zenvoro.Server {

	public class AppServer : IDisposable {
		readonly HttpListener listener = new HttpListener();

		public AppServer(int port, string dataDir) {
			this.Port = port;
			this.DataDir = Path.GetFullPath(dataDir);
			this.listener.Prefixes.Add(string.Format("http://+:{0}/", port));
		}

		public int Port { get; }
		public string DataDir { get; }
		public string HitsFile { get; set; } = "analytics-hits.log";

		public void Start() {
			this.listener.Start();
			Task.Run(this.Listen);
		}

		public void Dispose() {
			this.listener.Close();
		}

		async Task Listen() {
			while (this.listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = await this.listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => this.Answer(ctx));
			}
		}

		void Answer(HttpListenerContext ctx) {
			HttpListenerResponse resp = ctx.Response;
			try {
				if (!IPAddress.IsLoopback(ctx.Request.RemoteEndPoint.Address)) {
					resp.Abort();
					return;
				}
				if (AnalyticsHits.Answer(ctx, this.HitsFile)) {
					return;
				}
				string path = Path.GetFullPath(Path.Combine(this.DataDir, Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath).TrimStart('/')));
				string folder = path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 4) : null;
				DateTime modified;
				if (!path.StartsWith(this.DataDir + Path.DirectorySeparatorChar)) {
					resp.StatusCode = 403;
				}
				else if (path == Path.Combine(this.DataDir, PageList.Path) || path == Path.Combine(this.DataDir, ChannelList.Path)) {
					string server = ctx.Request.Url.GetLeftPart(UriPartial.Authority);
					byte[] json = path == Path.Combine(this.DataDir, PageList.Path) ? PageList.Json(this.DataDir, server) : ChannelList.Json(this.DataDir, server, ctx.Request.QueryString["unlock_code"]);
					resp.ContentType = "application/json";
					resp.ContentLength64 = json.Length;
					resp.OutputStream.Write(json, 0, json.Length);
				}
				else if (File.Exists(path)) {
					modified = File.GetLastWriteTimeUtc(path);
					this.Send(ctx, modified, () => File.ReadAllBytes(path));
				}
				else if (folder != null && Directory.Exists(folder)) {
					string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
					modified = files.Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(Directory.GetLastWriteTimeUtc(folder)).Max();
					this.Send(ctx, modified, () => Zip(folder, files));
				}
				else {
					resp.StatusCode = 404;
				}
			}
			catch (Exception e) {
				Console.Error.WriteLine("server: " + ctx.Request.Url + ": " + e.Message);
				resp.StatusCode = 500;
			}
			resp.Close();
		}

		void Send(HttpListenerContext ctx, DateTime modified, Func<byte[]> body) {
			modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
			ctx.Response.Headers["Last-Modified"] = modified.ToString("r");
			string since = ctx.Request.Headers["If-Modified-Since"];
			DateTime sinceTime;
			if (since != null && DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out sinceTime) && modified <= sinceTime) {
				ctx.Response.StatusCode = 304;
				return;
			}
			byte[] bytes = body();
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		internal static byte[] Zip(string folder, string[] files) {
			using (var ms = new MemoryStream()) {
				using (var zip = new ZipArchive(ms, ZipArchiveMode.Create)) {
					foreach (string f in files) zip.CreateEntryFromFile(f, Path.GetRelativePath(folder, f).Replace('\\', '/'));
				}
				return ms.ToArray();
			}
		}
	}
}
