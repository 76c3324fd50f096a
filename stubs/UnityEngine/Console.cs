// Stand-in for the device's screen and touch input: the player's console. One thread reads standard input;
// Engine.Step hands one line per frame to the stand-ins that read the console (Engine.ConsoleReaders: the
// Coherent UI page, Vuforia targets, ...); a line that none of them claims is reported. What the stand-ins
// show (page events, dialogs) is printed through WriteLine. Three lines are the console's own: "wait SECONDS"
// holds the lines after it for that long, "wait NAME [SECONDS]" until a line starting with NAME is printed (or
// was, since the line before it was taken), and "key NAME" presses a key (KeyCode NAME) for that frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace UnityEngine {

	public static class ConsoleInput {
		static readonly ConcurrentQueue<string> pending = new ConcurrentQueue<string>();
		static readonly object printLock = new object();
		static readonly List<string> printedSinceLastLine = new List<string>();
		static string waitFor;
		static float waitUntil = -1f;

		/// <summary>Where printed lines go: standard output unless set.</summary>
		public static TextWriter Output;
		public static bool InputClosed { get; private set; }
		public static bool Idle { get { return InputClosed && pending.IsEmpty && waitUntil < 0f; } }

		public static void ReadStandardInput() {
			var reader = new Thread(() => {
				string line;
				while ((line = Console.In.ReadLine()) != null) pending.Enqueue(line);
				InputClosed = true;
			}) { IsBackground = true, Name = "console" };
			reader.Start();
		}

		/// <summary>Queues a line as if it was typed.</summary>
		public static void Type(string line) { pending.Enqueue(line); }

		public static void WriteLine(string line) {
			lock (printLock) {
				TextWriter o = Output ?? Console.Out;
				o.WriteLine(line);
				o.Flush();
				printedSinceLastLine.Add(line);
				if (waitFor != null && (line == waitFor || line.StartsWith(waitFor + " ", StringComparison.Ordinal))) { waitFor = null; waitUntil = -1f; }
			}
		}

		internal static void Clear() {
			while (pending.TryDequeue(out string _)) { }
			lock (printLock) printedSinceLastLine.Clear();
			waitFor = null;
			waitUntil = -1f;
		}

		internal static void Dispatch() {
			if (waitUntil >= 0f) {
				if (Time.realtimeSinceStartup < waitUntil) return;
				if (waitFor != null) Debug.LogWarning("Console: stopped waiting for " + waitFor);
				waitFor = null;
				waitUntil = -1f;
			}
			if (!pending.TryDequeue(out string line)) return;
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			bool printed;
			lock (printLock) {
				printed = words.Length > 1 && printedSinceLastLine.Exists(l => l == words[1] || l.StartsWith(words[1] + " ", StringComparison.Ordinal));
				printedSinceLastLine.Clear();
			}
			if (words[0] == "wait" && words.Length > 1) {
				float seconds;
				bool timed = float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds);
				if (timed && words.Length == 2) waitUntil = Time.realtimeSinceStartup + seconds;
				else if (!printed) {
					waitFor = words[1];
					waitUntil = Time.realtimeSinceStartup + (timed ? seconds : 60f);
				}
				return;
			}
			if (words[0] == "key" && words.Length == 2 && Enum.TryParse(words[1], true, out KeyCode key)) {
				Input.Press(key);
				return;
			}
			foreach (Func<string, bool> reader in Engine.ConsoleReaders.ToArray()) {
				if (reader(line)) return;
			}
			WriteLine("Unknown event: " + line);
		}
	}
}
