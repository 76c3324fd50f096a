// Starts the app server stand-in: ZenvoroServer [--port N] [--data DIR] [--hits FILE]
// (settings ZENVORO_SERVER_PORT, default 8765, ZENVORO_SERVER_DATA, default ./data, and
// ZENVORO_SERVER_HITS, the analytics hits file, default ./analytics-hits.log).
using System;
using System.Threading;

namespace Zenvoro.Server {

	public static class Program {
		public static void Main(string[] args) {
			int port = int.Parse(Setting(args, "--port", "ZENVORO_SERVER_PORT", "8765"));
			using (var server = new AppServer(port, Setting(args, "--data", "ZENVORO_SERVER_DATA", "data"))) {
				server.HitsFile = Setting(args, "--hits", "ZENVORO_SERVER_HITS", server.HitsFile);
				server.Start();
				Console.WriteLine("serving {0} on http://127.0.0.1:{1}/", server.DataDir, port);
				Thread.Sleep(Timeout.Infinite);
			}
		}

		static string Setting(string[] args, string flag, string env, string fallback) {
			int i = Array.IndexOf(args, flag);
			return i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable(env) ?? fallback;
		}
	}
}
