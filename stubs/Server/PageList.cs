// Stand-in for the app server's page list (GET apps/loading_page): for each page folder of the data folder
// (pages/loading/ for the pre-landing page, pages/landing/ for the landing page) its version, zip url (the folder
// served zipped), update time (its newest file) and zip size; plus the fields of apps/analytics.json (the analytics configs).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Zenvoro.Server {

	public static class PageList {
		public const string Path = "apps/loading_page";

		public static byte[] Json(string dataDir, string serverUrl) {
			var json = new StringBuilder("{");
			foreach (string page in new[] { "loading", "landing" }) {
				string dir = System.IO.Path.Combine(dataDir, "pages", page);
				string[] files = Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories) : new string[0];
				if (files.Length == 0) continue;
				DateTime updated = files.Select(File.GetLastWriteTimeUtc).Max();
				string stamp = updated.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
				json.AppendFormat("\"{0}_page_version\":\"{1}\",\"{0}_page_zip_url\":{2},\"{0}_page_zip_updated_at\":\"{3}\",\"{0}_page_zip_file_size\":{4},",
					page, updated.Ticks / TimeSpan.TicksPerSecond, JsonSerializer.Serialize(serverUrl + "/pages/" + page + ".zip"), stamp, AppServer.Zip(dir, files).Length);
			}
			string analytics = System.IO.Path.Combine(dataDir, "apps", "analytics.json");
			if (File.Exists(analytics)) {
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(analytics))) {
					foreach (JsonProperty p in doc.RootElement.EnumerateObject()) json.Append(JsonSerializer.Serialize(p.Name)).Append(':').Append(p.Value.GetRawText()).Append(',');
				}
			}
			if (json.Length > 1) json.Length--;
			return Encoding.UTF8.GetBytes(json.Append('}').ToString());
		}
	}
}
