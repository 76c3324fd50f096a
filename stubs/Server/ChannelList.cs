// Stand-in for the app server's channel list (GET apps/channel_list?unlock_code=CODE): the list kept in the data
// folder as channels/CODE.json in the legacy format ChannelListRequestOp reads, [] for an unknown code. A relative
// url becomes one on this server, and a channel or scene without last_modified gets the time of what its url serves.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Zenvoro.Server {

	public static class ChannelList {
		public const string Path = "apps/channel_list";

		public static byte[] Json(string dataDir, string serverUrl, string unlockCode) {
			string file = System.IO.Path.Combine(dataDir, "channels", unlockCode + ".json");
			if (string.IsNullOrEmpty(unlockCode) || unlockCode.IndexOfAny(new[] { '/', '\\' }) >= 0 || !File.Exists(file)) return Encoding.UTF8.GetBytes("[]");
			JsonArray channels = JsonNode.Parse(File.ReadAllText(file)).AsArray();
			foreach (JsonNode channel in channels) {
				Complete(channel, dataDir, serverUrl);
				foreach (JsonNode scene in (channel["scenes"] as JsonArray) ?? new JsonArray()) Complete(scene, dataDir, serverUrl);
			}
			return Encoding.UTF8.GetBytes(channels.ToJsonString());
		}

		static void Complete(JsonNode item, string dataDir, string serverUrl) {
			string url = (string)item["url"];
			if (url == null || url.Contains("://")) return;
			item["url"] = serverUrl + "/" + url;
			string path = System.IO.Path.Combine(dataDir, url);
			string folder = path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 4) : path;
			DateTime? modified = File.Exists(path) ? File.GetLastWriteTimeUtc(path)
				: Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(File.GetLastWriteTimeUtc).DefaultIfEmpty(Directory.GetLastWriteTimeUtc(folder)).Max() : (DateTime?)null;
			if (item["last_modified"] == null && modified != null) item["last_modified"] = modified.Value.ToString("r");
		}
	}
}
