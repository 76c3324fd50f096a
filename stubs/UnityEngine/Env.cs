// Stand-in for the Unity engine: application, log, preferences, screen, input, sensors and system info.
// Folders and platform come from Engine's settings; sensors only hold the values that a console line sets
// (Input.ReadSensorLines).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {

	public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WP8Player }

	public static class Application {
		public static string dataPath { get { return Engine.DataPath; } }
		public static string persistentDataPath { get { return Dir(Engine.PersistentDataPath); } }
		public static string temporaryCachePath { get { return Dir(Engine.TemporaryCachePath); } }
		public static string streamingAssetsPath { get { return Engine.StreamingAssetsPath ?? dataPath + "/StreamingAssets"; } }
		public static RuntimePlatform platform { get { return Engine.Platform; } }
		public static bool isEditor { get { return Engine.Platform == RuntimePlatform.OSXEditor || Engine.Platform == RuntimePlatform.WindowsEditor; } }
		/// <summary>
		/// A fixed version string; Unity returns the version of the running engine.
		/// </summary>
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static int loadedLevel { get { return Engine.loadedLevel; } }

		public static void LoadLevel(int index) { Engine.LoadLevel(index, false); }
		public static void LoadLevelAdditive(int index) { Engine.LoadLevel(index, true); }
		public static void LoadLevelAdditive(string name) { Engine.LoadLevel(name, true); }

		/// <summary>Opening a URL is recorded on the console: there is no browser to open.</summary>
		public static void OpenURL(string url) { ConsoleInput.WriteLine("[OpenURL] " + url); }

		static string Dir(string path) { Directory.CreateDirectory(path); return path; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug {
		/// <summary>Where log lines go: standard error by default, so that standard output holds only the page events.</summary>
		public static TextWriter Output = Console.Error;
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception e) { Write(LogType.Exception, e); }
		public static void LogException(Exception e, Object context) { Write(LogType.Exception, e); }

		static void Write(LogType type, object message) {
			string line = type == LogType.Log ? Convert.ToString(message) : type + ": " + message;
			lock (Output) Output.WriteLine(line);
		}
	}

	/// <summary>Preferences kept in a file (key TAB kind TAB value per line) in the persistent data folder.</summary>
	public static class PlayerPrefs {
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

		static Dictionary<string, object> Values {
			get {
				if (values != null && loadedFrom == FilePath) return values;
				loadedFrom = FilePath;
				values = new Dictionary<string, object>();
				if (File.Exists(loadedFrom)) {
					foreach (string line in File.ReadAllLines(loadedFrom)) {
						string[] p = line.Split(new[] { '\t' }, 3);
						if (p.Length < 3) continue;
						string v = Uri.UnescapeDataString(p[2]);
						values[Uri.UnescapeDataString(p[0])] = p[1] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[1] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
					}
				}
				return values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetString(string key, string value) { Values[key] = value ?? ""; }

		public static void Save() {
			var lines = Values.Select(kv => string.Join("\t", Uri.EscapeDataString(kv.Key), kv.Value is int ? "i" : kv.Value is float ? "f" : "s",
				Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
			File.WriteAllLines(FilePath, lines);
		}
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight }

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen {
		/// <summary>
		/// Width, height and dpi have setters and fixed starting values here; in Unity they are
		/// read-only and report the real display.
		/// </summary>
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; } = 132f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		/// <summary>
		/// refreshRate is always 60 here, not the display's rate.
		/// </summary>
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
	}

	public enum KeyCode { A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, RightShift = 303, LeftShift = 304 }

	public class Gyroscope {
		bool on;
		public bool enabled { get { return this.on; } set { this.on = value; if (value) Input.ReadSensorLines(); } }
		/// <summary>
		/// attitude and gravity are stored values here that change only when set, as a gyro console
		/// line sets attitude; Unity's are read-only device readings.
		/// </summary>
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public Vector3 gravity { get; set; } = new Vector3(0f, -1f, 0f);
	}

	public class Compass {
		bool on;
		public bool enabled { get { return this.on; } set { this.on = value; if (value) Input.ReadSensorLines(); } }
		public float magneticHeading { get; set; }
		public float trueHeading { get; set; }
		public Vector3 rawVector { get; set; }
		public double timestamp { get; set; }
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running }
	public class LocationService {
		public LocationServiceStatus status { get; set; }
	}

	/// <summary>Input: keys pressed for one frame by a console line ("key NAME"), sensors holding values.</summary>
	public static class Input {
		static readonly Dictionary<KeyCode, int> pressed = new Dictionary<KeyCode, int>();
		public static readonly Gyroscope gyro = new Gyroscope();
		public static readonly Compass compass = new Compass();
		public static readonly LocationService location = new LocationService();
		public static Vector3 mousePosition { get; set; }

		internal static void Press(KeyCode key) { pressed[key] = Engine.frame; }
		public static bool GetKeyDown(KeyCode key) { return pressed.TryGetValue(key, out int f) && f == Engine.frame; }
		/// <summary>
		/// Here GetKey is true only on the frame a key was pressed, like GetKeyDown; Unity's stays
		/// true while the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		/// <summary>
		/// Always false here; Unity reports whether the button is held.
		/// </summary>
		public static bool GetMouseButton(int button) { return false; }

		/// <summary>While a sensor is on, console lines set it: "gyro X Y Z" (attitude, Euler degrees), "compass DEGREES [TRUE_DEGREES]".</summary>
		internal static void ReadSensorLines() {
			if (!Engine.ConsoleReaders.Contains(ReadSensorLine)) Engine.ConsoleReaders.Add(ReadSensorLine);
		}

		static bool ReadSensorLine(string line) {
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var v = new float[w.Length - 1];
			for (int i = 1; i < w.Length; i++) {
				if (!float.TryParse(w[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i - 1])) return false;
			}
			if (w[0] == "gyro" && v.Length == 3) gyro.attitude = Quaternion.Euler(v[0], v[1], v[2]);
			else if (w[0] == "compass" && (v.Length == 1 || v.Length == 2)) {
				compass.magneticHeading = v[0];
				compass.trueHeading = v[v.Length - 1];
				compass.timestamp = Time.realtimeSinceStartup;
			}
			else return false;
			return true;
		}
	}

	public static class SystemInfo {
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		/// <summary>
		/// deviceModel, memory size, graphics values and gyroscope support are fixed values here,
		/// where Unity reports the device's own.
		/// </summary>
		public static string deviceModel { get { return "Stand-in device"; } }
		public static string deviceUniqueIdentifier { get { return "standin-" + Environment.MachineName.GetHashCode().ToString("x8"); } }
		public static int systemMemorySize { get { return 2048; } }
		public static bool supportsShadows { get { return false; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int processorCount { get { return Environment.ProcessorCount; } }
		public static int graphicsShaderLevel { get { return 30; } }
		public static bool supportsGyroscope { get { return true; } }
		public static int graphicsPixelFillrate { get { return -1; } }
		public static int graphicsMemorySize { get { return 256; } }
		public static string graphicsDeviceVendor { get { return "none"; } }
		public static string graphicsDeviceName { get { return "none"; } }
	}

	/// <summary>Resources: assets that the start program registered by path (Engine has no asset folder).</summary>
	public static class Resources {
		public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
		public static Object Load(string path) { return Registered.TryGetValue(path, out Object o) ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		/// <summary>
		/// Unloads nothing and returns a new AsyncOperation; Unity frees unused assets.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public static class Handheld {
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode) {
			// Only prints the path and reports success; no movie is played, unlike Unity on a
			// handheld device.
			Console.WriteLine("[FullScreenMovie] " + path);
			return true;
		}
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode) { return PlayFullScreenMovie(path, bgColor, controlMode); }
	}
	public enum FullScreenMovieControlMode { }
	public enum FullScreenMovieScalingMode { None, AspectFit }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { this.m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
