// Stand-in for the Vuforia (QCAR) Unity extension: the AR camera, the object tracker, datasets, trackables
// and the video background. Initialising refuses for want of a licence key (see CheckInitializationError); only a test's
// own call can set KeyHeldForTests (internal, visible to the test assembly alone), and the player never does. A dataset
// reads its target names from its XML file; while the camera runs, a console line "track NAME" finds the target of an
// active dataset and "lose NAME" loses it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Vuforia {

	public static class QCARUnity {
		public enum InitError {
			INIT_LICENSE_ERROR_INVALID_KEY = -5, INIT_LICENSE_ERROR_KEY_EXPIRED = -4, INIT_LICENSE_ERROR_MISSING_KEY = -3, INIT_NO_CAMERA_ACCESS = -2,
			INIT_DEVICE_NOT_SUPPORTED = -1, INIT_SUCCESS = 1, INIT_NETWORK_CONNECTION_REQUIRED = 2, INIT_NO_NETWORK_CONNECTION = 3, INIT_CAMERA_ACCESS_DENIED = 4
		}

		public enum StorageType { STORAGE_APP, STORAGE_APPRESOURCE, STORAGE_ABSOLUTE }

		/// <summary>Set by a test's own call only (the test assembly alone sees it): the tests begin behind the licence check.</summary>
		internal static bool KeyHeldForTests;

		/// <summary>Vuforia runs on the devices and in the editors (with a webcam), nowhere else, and only with the app's
		/// licence key, which the AR camera of the scene file held: this repository holds none and the stand-in makes
		/// none, so it refuses with a missing key; a test that sets KeyHeldForTests is answered as a device holding the key.</summary>
		public static InitError CheckInitializationError() {
			switch (Application.platform) {
				case RuntimePlatform.Android: case RuntimePlatform.IPhonePlayer: case RuntimePlatform.OSXEditor: case RuntimePlatform.WindowsEditor:
					return KeyHeldForTests ? InitError.INIT_SUCCESS : InitError.INIT_LICENSE_ERROR_MISSING_KEY;
				default:
					return InitError.INIT_DEVICE_NOT_SUPPORTED;
			}
		}

		internal static string Resolve(string path, StorageType type) {
			switch (type) {
				case StorageType.STORAGE_APP: return Path.Combine(Application.persistentDataPath, path);
				case StorageType.STORAGE_APPRESOURCE: return Path.Combine(Application.streamingAssetsPath, path);
				default: return path;
			}
		}
	}

	public static class QCARRuntimeUtilities {
		public static void DisableSleepMode() { Screen.sleepTimeout = SleepTimeout.NeverSleep; }
		public static void ResetSleepMode() { Screen.sleepTimeout = SleepTimeout.SystemSetting; }
	}

	public class QCARManager {
		public static readonly QCARManager Instance = new QCARManager();
		public bool Initialized { get; private set; }
		public Transform ARCameraTransform { get; private set; }

		internal void Init(Transform arCamera) { this.ARCameraTransform = arCamera; this.Initialized = true; }
		/// <summary>Deinitialising Vuforia drops the tracker's datasets.</summary>
		internal void Deinit() {
			this.ARCameraTransform = null;
			this.Initialized = false;
			ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
			if (tracker != null) foreach (DataSet d in tracker.GetDataSets()) { tracker.DeactivateDataSet(d); tracker.DestroyDataSet(d, true); }
		}
	}

	public interface IVideoBackgroundEventHandler { void OnVideoBackgroundConfigChanged(); }

	/// <summary>The AR camera: initialises Vuforia in Start; while enabled the device camera runs.</summary>
	public class QCARBehaviour : MonoBehaviour {
		readonly List<IVideoBackgroundEventHandler> videoBgHandlers = new List<IVideoBackgroundEventHandler>();
		readonly List<Action<QCARUnity.InitError>> initErrorHandlers = new List<Action<QCARUnity.InitError>>();

		public bool VideoBackGroundMirrored { get { return Application.isEditor; } }

		public void RegisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { this.videoBgHandlers.Add(handler); }
		public bool UnregisterVideoBgEventHandler(IVideoBackgroundEventHandler handler) { return this.videoBgHandlers.Remove(handler); }
		public void RegisterQCARInitErrorCallback(Action<QCARUnity.InitError> handler) { this.initErrorHandlers.Add(handler); }
		public void UnregisterQCARInitErrorCallback(Action<QCARUnity.InitError> handler) { this.initErrorHandlers.Remove(handler); }

		void Start() {
			QCARUnity.InitError error = QCARUnity.CheckInitializationError();
			if (error != QCARUnity.InitError.INIT_SUCCESS) {
				foreach (var handler in this.initErrorHandlers.ToArray()) handler(error);
				return;
			}
			QCARManager.Instance.Init(this.transform);
			this.OnEnable();
		}

		void OnEnable() {
			if (!QCARManager.Instance.Initialized || CameraDevice.Instance.running) return;
			CameraDevice.Instance.running = true;
			foreach (var handler in this.videoBgHandlers.ToArray()) handler.OnVideoBackgroundConfigChanged();
		}

		void OnDisable() {
			CameraDevice.Instance.running = false;
			TrackerManager.Instance.GetStateManager().Lose(b => true);
		}

		void OnDestroy() {
			if (QCARManager.Instance.ARCameraTransform == this.transform) QCARManager.Instance.Deinit();
		}
	}

	public class CameraDevice {
		public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO }
		public static readonly CameraDevice Instance = new CameraDevice();
		internal bool running;

		public bool SetFocusMode(FocusMode mode) { return this.running; }
	}

	public class QCARRenderer {
		public struct Vec2I { public int x, y; public Vec2I(int x, int y) { this.x = x; this.y = y; } }
		public struct VideoTextureInfo { public Vec2I textureSize; public Vec2I imageSize; }

		public static readonly QCARRenderer Instance = new QCARRenderer();
		public Texture2D VideoBackgroundTexture { get; private set; }

		public bool IsVideoBackgroundInfoAvailable() { return CameraDevice.Instance.running; }
		public bool SetVideoBackgroundTexture(Texture2D texture, int nativeTextureID) { this.VideoBackgroundTexture = texture; return true; }
		/// <summary>The camera delivers 640x480 frames into a power-of-two texture.</summary>
		public VideoTextureInfo GetVideoTextureInfo() {
			return new VideoTextureInfo { imageSize = new Vec2I(640, 480), textureSize = new Vec2I(1024, 512) };
		}
	}

	public class Trackable {
		public int ID { get; internal set; }
		public string Name { get; internal set; }
	}

	public interface ITrackableEventHandler {
		void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
	}

	public class TrackableBehaviour : MonoBehaviour {
		public enum Status { NOT_FOUND = -1, DETECTED = 2, TRACKED = 3 }
		readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
		internal DataSet dataSet;

		public Trackable Trackable { get; internal set; }
		public string TrackableName { get { return this.Trackable == null ? null : this.Trackable.Name; } }
		public Status CurrentStatus { get; private set; } = Status.NOT_FOUND;

		public void RegisterTrackableEventHandler(ITrackableEventHandler handler) { this.handlers.Add(handler); }

		internal void SetStatus(Status status) {
			Status prev = this.CurrentStatus;
			if (prev == status) return;
			this.CurrentStatus = status;
			foreach (var handler in this.handlers.ToArray()) handler.OnTrackableStateChanged(prev, status);
		}
	}

	public class DataSet {
		static int nextTrackableID = 1;
		readonly List<Trackable> trackables = new List<Trackable>();

		public string Path { get; private set; }

		public static bool Exists(string path, QCARUnity.StorageType storageType) { return File.Exists(QCARUnity.Resolve(path, storageType)); }

		/// <summary>Reads the targets (the named elements under Tracking) and gives each a trackable behaviour.</summary>
		public bool Load(string path, QCARUnity.StorageType storageType) {
			XElement tracking;
			try { tracking = XDocument.Load(QCARUnity.Resolve(path, storageType)).Root.Element("Tracking"); }
			catch (Exception) { return false; }
			if (tracking == null) return false;
			this.Path = path;
			foreach (XElement target in tracking.Elements()) {
				string name = (string)target.Attribute("name");
				if (string.IsNullOrEmpty(name)) continue;
				var trackable = new Trackable { ID = nextTrackableID++, Name = name };
				this.trackables.Add(trackable);
				TrackableBehaviour behaviour = new GameObject("New Game Object").AddComponent<TrackableBehaviour>();
				behaviour.Trackable = trackable;
				behaviour.dataSet = this;
				TrackerManager.Instance.GetStateManager().behaviours.Add(behaviour);
			}
			return true;
		}

		public IEnumerable<Trackable> GetTrackables() { return this.trackables.ToArray(); }
	}

	public abstract class Tracker { }

	public class ObjectTracker : Tracker {
		readonly List<DataSet> dataSets = new List<DataSet>();
		internal readonly List<DataSet> active = new List<DataSet>();

		public DataSet CreateDataSet() { var d = new DataSet(); this.dataSets.Add(d); return d; }
		public IEnumerable<DataSet> GetDataSets() { return this.dataSets.ToArray(); }
		public IEnumerable<DataSet> GetActiveDataSets() { return this.active.ToArray(); }

		public bool ActivateDataSet(DataSet dataSet) {
			if (!this.dataSets.Contains(dataSet)) return false;
			if (!this.active.Contains(dataSet)) this.active.Add(dataSet);
			if (!Engine.ConsoleReaders.Contains(StateManager.ReadLine)) Engine.ConsoleReaders.Add(StateManager.ReadLine);
			return true;
		}

		public bool DeactivateDataSet(DataSet dataSet) {
			if (!this.active.Remove(dataSet)) return false;
			TrackerManager.Instance.GetStateManager().Lose(b => b.dataSet == dataSet);
			return true;
		}

		/// <summary>An active dataset can't be destroyed.</summary>
		public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables) {
			if (this.active.Contains(dataSet) || !this.dataSets.Remove(dataSet)) return false;
			if (destroyTrackables) {
				foreach (Trackable t in dataSet.GetTrackables()) TrackerManager.Instance.GetStateManager().DestroyTrackableBehavioursForTrackable(t, true);
			}
			return true;
		}
	}

	public class StateManager {
		internal readonly List<TrackableBehaviour> behaviours = new List<TrackableBehaviour>();

		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() { this.behaviours.RemoveAll(b => !b); return this.behaviours.ToArray(); }

		public void DestroyTrackableBehavioursForTrackable(Trackable trackable, bool destroyGameObjects) {
			foreach (TrackableBehaviour b in this.GetTrackableBehaviours().Where(b => b.Trackable == trackable)) {
				this.behaviours.Remove(b);
				if (destroyGameObjects) UnityEngine.Object.Destroy(b.gameObject); else UnityEngine.Object.Destroy(b);
			}
		}

		internal void Lose(Func<TrackableBehaviour, bool> which) {
			foreach (TrackableBehaviour b in this.GetTrackableBehaviours().Where(which)) b.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
		}

		/// <summary>Console: "track NAME" / "lose NAME" for the targets of the active datasets.</summary>
		internal static bool ReadLine(string line) {
			string[] words = line.Split(new[] { ' ' }, 2);
			if (words.Length < 2 || (words[0] != "track" && words[0] != "lose")) return false;
			ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
			TrackableBehaviour[] found = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours()
				.Where(b => b.TrackableName == words[1].Trim() && tracker != null && tracker.active.Contains(b.dataSet)).ToArray();
			if (found.Length == 0) Debug.LogWarning("Vuforia: no active target named " + words[1]);
			else if (!CameraDevice.Instance.running) Debug.LogWarning("Vuforia: the camera is not running");
			else foreach (TrackableBehaviour b in found) b.SetStatus(words[0] == "track" ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
			return true;
		}
	}

	public class TrackerManager {
		public static readonly TrackerManager Instance = new TrackerManager();
		readonly StateManager stateManager = new StateManager();
		ObjectTracker objectTracker;

		public T GetTracker<T>() where T : Tracker { return this.objectTracker as T; }
		public T InitTracker<T>() where T : Tracker {
			if (typeof(T) == typeof(ObjectTracker) && this.objectTracker == null) this.objectTracker = new ObjectTracker();
			return this.GetTracker<T>();
		}
		public StateManager GetStateManager() { return this.stateManager; }
	}
}
