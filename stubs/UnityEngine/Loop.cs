// Stand-in for the Unity engine: the scene, the frame loop, coroutines, levels and time.
// Engine holds the settings (folders, platform) that a real player gets from its build, and the start
// program or a test steps it a frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public static class Engine {
		public static string DataPath = Setting("ZENVORO_DATA_PATH", Directory.GetCurrentDirectory());
		public static string PersistentDataPath = Setting("ZENVORO_PERSISTENT_PATH", Path.Combine(Path.GetTempPath(), "zenvoro", "persistent"));
		public static string TemporaryCachePath = Setting("ZENVORO_CACHE_PATH", Path.Combine(Path.GetTempPath(), "zenvoro", "cache"));
		public static string StreamingAssetsPath = Setting("ZENVORO_STREAMING_PATH", null);
		public static RuntimePlatform Platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Setting("ZENVORO_PLATFORM", "OSXEditor"));
		/// <summary>The stand-ins that read console lines (ConsoleInput): each returns true when it took the line.</summary>
		public static readonly List<Func<string, bool>> ConsoleReaders = new List<Func<string, bool>>();
		public static bool QuitRequested;

		static readonly List<GameObject> scene = new List<GameObject>();
		static readonly List<KeyValuePair<string, Action>> levels = new List<KeyValuePair<string, Action>>();
		static readonly List<Tuple<Object, float>> pendingDestroy = new List<Tuple<Object, float>>();
		static readonly List<Action> pendingLevelLoads = new List<Action>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static int frame;
		internal static float frameTime, lastFrameTime;
		internal static List<MonoBehaviour> wakeAfterLoad;
		internal static int loadedLevel = -1;
		internal static string loadedLevelName = "";

		public static string Setting(string name, string fallback) {
			string v = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(v) ? fallback : v;
		}

		public static void RegisterLevel(string name, Action build) { levels.Add(new KeyValuePair<string, Action>(name, build)); }

		/// <summary>Destroys every object and forgets the frames: a fresh player.</summary>
		public static void Reset() {
			foreach (GameObject go in scene.ToArray()) if (go.transform.parent == null) go.DestroyNow();
			scene.Clear();
			pendingDestroy.Clear();
			pendingLevelLoads.Clear();
			levels.Clear();
			ConsoleReaders.Clear();
			ConsoleInput.Clear();
			loadedLevel = -1;
			loadedLevelName = "";
		}

		/// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, end-of-frame coroutines, destroys, level loads.</summary>
		public static void Step() {
			System.Threading.Thread.Sleep(1);
			frame++;
			lastFrameTime = frameTime;
			frameTime = (float)clock.Elapsed.TotalSeconds;
			ConsoleInput.Dispatch();
			foreach (MonoBehaviour mb in Behaviours()) {
				if (!mb.started) { mb.started = true; Call(mb, "Start"); }
			}
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, "Update");
			foreach (GameObject go in scene.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Animation anim in go.components.OfType<Animation>().ToArray()) if (anim && anim.enabled) anim.Advance();
			}
			StepCoroutines(false);
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, "LateUpdate");
			// OnGUI runs once per frame here, after LateUpdate and with no GUI event. Unity may
			// call it several times in one frame, once for each GUI event such as layout and
			// repaint.
			foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnGUI");
			StepCoroutines(true);
			foreach (Tuple<Object, float> d in pendingDestroy.ToArray()) {
				if (d.Item2 > Time.time) continue;
				pendingDestroy.Remove(d);
				if (d.Item1) d.Item1.DestroyNow();
			}
			foreach (Action load in pendingLevelLoads.ToArray()) { pendingLevelLoads.Remove(load); load(); }
		}

		/// <summary>Steps frames until the condition holds or the time runs out; true when it held.</summary>
		public static bool StepUntil(Func<bool> done, float seconds) {
			var sw = Stopwatch.StartNew();
			while (!done()) {
				if (sw.Elapsed.TotalSeconds > seconds) return false;
				Step();
			}
			return true;
		}

		static void StepCoroutines(bool endOfFrame) {
			foreach (MonoBehaviour mb in Behaviours(true)) {
				foreach (Coroutine co in mb.coroutines.ToArray()) {
					if (co.Finished || !mb.coroutines.Contains(co)) continue;
					if (co.WaitsForEndOfFrame == endOfFrame && co.Ready()) co.Step();
				}
			}
		}

		static IEnumerable<MonoBehaviour> Behaviours(bool includeDisabled = false) {
			foreach (GameObject go in scene.ToArray()) {
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.components.ToArray()) {
					var mb = c as MonoBehaviour;
					if (mb && mb.awoken && (includeDisabled || mb.enabled) && go.activeInHierarchy) yield return mb;
				}
			}
		}

		internal static IEnumerable<GameObject> SceneObjects() { return scene.Where(g => g && !g.isPrefab).ToArray(); }
		internal static void Register(GameObject go) { scene.Add(go); }
		internal static void Unregister(GameObject go) { scene.Remove(go); }
		internal static void DestroyLater(Object obj, float t) { pendingDestroy.Add(Tuple.Create(obj, Time.time + t)); }

		/// <summary>Marks a game object as an asset (a prefab): it is not in the scene until instantiated.</summary>
		public static GameObject MakePrefab(GameObject go) {
			go.isPrefab = true;
			foreach (Component c in go.components) if (c is MonoBehaviour mb) mb.awoken = false;
			return go;
		}
		internal static GameObject Prefab(string name) { return scene.FirstOrDefault(g => g && g.isPrefab && g.name == name); }

		internal static void LoadLevel(object level, bool additive) {
			int index = level is int i ? i : levels.FindIndex(l => l.Key == (string)level);
			if (index < 0 || index >= levels.Count) { Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been added to the build settings."); return; }
			pendingLevelLoads.Add(() => {
				if (!additive) {
					foreach (GameObject go in scene.ToArray()) if (go && go.transform.parent == null && !go.keepOnLoad && !go.isPrefab) go.DestroyNow();
				}
				loadedLevel = index;
				loadedLevelName = levels[index].Key;
				wakeAfterLoad = new List<MonoBehaviour>();
				try { levels[index].Value(); }
				finally {
					List<MonoBehaviour> woken = wakeAfterLoad;
					wakeAfterLoad = null;
					foreach (MonoBehaviour mb in woken) if (mb && !mb.awoken && mb.gameObject.activeInHierarchy) mb.Wake();
				}
			});
		}

		internal static MethodInfo FindMethod(Type type, string name) {
			lock (methods) {
				if (!methods.TryGetValue(type, out Dictionary<string, MethodInfo> byName)) methods[type] = byName = new Dictionary<string, MethodInfo>();
				if (!byName.TryGetValue(name, out MethodInfo m)) {
					for (Type t = type; t != null && m == null; t = t.BaseType) {
						m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
							.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
					}
					byName[name] = m;
				}
				return m;
			}
		}

		internal static void Call(MonoBehaviour mb, string name) {
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null || m.GetParameters().Length != 0) return;
			try {
				object r = m.Invoke(mb, null);
				if (r is IEnumerator routine && mb) mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}
	}

	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction {
		internal Func<bool> done = () => true;
		public bool isDone { get { return this.done(); } }
	}

	public sealed class Coroutine : YieldInstruction {
		readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitingOn;
		float resumeAt;
		int steppedFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.Routine = routine; this.stack.Push(routine); }

		internal IEnumerator Routine { get; }
		internal bool Finished { get; private set; }
		internal bool WaitsForEndOfFrame { get { return this.waitingOn is WaitForEndOfFrame; } }

		internal void Stop() { this.Finished = true; this.owner.coroutines.Remove(this); }

		internal bool Ready() {
			switch (this.waitingOn) {
				case null: return this.steppedFrame != Engine.frame;
				case WaitForSeconds _: return Time.time >= this.resumeAt;
				case Coroutine c: return c.Finished;
				case AsyncOperation op: return op.isDone;
				case WWW www: return www.isDone;
				default: return this.steppedFrame != Engine.frame;
			}
		}

		/// <summary>Runs the routine up to its next yield; nested routines run in place of the yield.</summary>
		internal void Step() {
			this.steppedFrame = Engine.frame;
			while (!this.Finished) {
				IEnumerator top = this.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) {
					Debug.LogException(e);
					this.Stop();
					return;
				}
				if (!more) {
					this.stack.Pop();
					if (this.stack.Count == 0) { this.Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested) { this.stack.Push(nested); continue; }
				this.waitingOn = y;
				if (y is WaitForSeconds w) this.resumeAt = Time.time + w.seconds;
				return;
			}
		}
	}

	public static class Time {
		public static float time { get { return Engine.frameTime; } }
		/// <summary>
		/// The gap between frames has a floor of 0.0001 s but no ceiling, so a long pause between
		/// steps gives one large deltaTime here. In Unity, deltaTime never exceeds
		/// Time.maximumDeltaTime, which is a third of a second by default.
		/// </summary>
		public static float deltaTime { get { return Engine.frame <= 1 ? 0.02f : Math.Max(Engine.frameTime - Engine.lastFrameTime, 0.0001f); } }
		public static float realtimeSinceStartup { get { return (float)Engine.clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get { return Engine.frame; } }
	}
}
