/*
 * Keeps the device screen awake while a scene group is loaded or a group sync sequence is running,
 * and hands sleep control back to the system when the group unloads or the sync fails or finishes.
 * Handlers on one viewer manager and on the static SceneEventBroadcaster events all write through
 * the SleepTimeOutAllowed property. SetSleepTimeOutAllowed applies each value to both Unity's
 * Screen.sleepTimeout and Vuforia's sleep mode, then caches it in a nullable field.
 */
using UnityEngine;

namespace belmevel.Internal {
	public class DeviceSleepBehaviour : MonoBehaviour {

		public Zenvoro.Content.ARP.SceneViewerManager ViewManager;
		/// <summary>
		/// The first read takes its value from Screen.sleepTimeout: anything other than NeverSleep
		/// counts as allowed. That value goes through the setter, so even a first read writes the
		/// current state back to Screen and Vuforia.
		/// </summary>
		public bool SleepTimeOutAllowed {
			get {
				if(!this.sleepTimeOutAllowed.HasValue) {
					this.SleepTimeOutAllowed = (UnityEngine.Screen.sleepTimeout != UnityEngine.SleepTimeout.NeverSleep);
				}
				return this.sleepTimeOutAllowed.Value;
			}
			set {
				this.SetSleepTimeOutAllowed(value);

			}
		}

		/// <summary>
		/// Null until the property is first read or set.
		/// </summary>
		private bool? sleepTimeOutAllowed = null;

		/// <summary>
		/// OnEnable has already registered by now; registering again does not duplicate handlers
		/// because RegisterListeners unsubscribes first. Startup then forces sleep to be allowed.
		/// </summary>
		void Start() {
			RegisterListeners();

			SleepTimeOutAllowed = true;
		}

		void OnEnable() {
			RegisterListeners();
		}

		void OnDisable() {
			UnregisterListeners();
		}

		private void RegisterListeners() {
			// Removing first keeps handlers from being attached twice when both OnEnable and Start
			// register. Removing a handler that is not attached has no effect.
			UnregisterListeners();

			// Falls back to a scene search only when no manager was assigned. If none is found,
			// only the static broadcaster events are hooked.
			if(this.ViewManager == null)
				this.ViewManager = UnityEngine.Object.FindObjectOfType<Zenvoro.Content.ARP.SceneViewerManager>();
			if(this.ViewManager != null) {
				this.ViewManager.ViewerSwitchedEvent += this.HandleViewerSwitchedEvent;
			}

			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupUnloadedEvent += this.HandleGroupUnloadedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupLoadedEvent += this.HandleGroupLoadedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceStartedEvent += this.HandleGroupSyncSequenceStartedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceFailedEvent += this.HandleGroupSyncSequenceFailedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceFinishedEvent += this.HandleGroupSyncSequenceFinishedEvent;
		}

		private void UnregisterListeners() {

			if(this.ViewManager != null) {
				this.ViewManager.ViewerSwitchedEvent -= this.HandleViewerSwitchedEvent;
			}

			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupUnloadedEvent -= this.HandleGroupUnloadedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupLoadedEvent -= this.HandleGroupLoadedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceStartedEvent -= this.HandleGroupSyncSequenceStartedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceFailedEvent -= this.HandleGroupSyncSequenceFailedEvent;
			Zenvoro.Content.ARP.SceneEventBroadcaster.GroupSyncSequenceFinishedEvent -= this.HandleGroupSyncSequenceFinishedEvent;
		}

		void HandleGroupUnloadedEvent(string id, float seconds) {
			this.SleepTimeOutAllowed = true;
		}

		void HandleGroupLoadedEvent(string id, float seconds) {
			this.SleepTimeOutAllowed = false;
		}

		/// <summary>
		/// Reapplies the cached value to both Screen and Vuforia whenever the viewer changes.
		/// </summary>
		void HandleViewerSwitchedEvent(Zenvoro.Content.ISceneViewer viewer) {
			SetSleepTimeOutAllowed(this.SleepTimeOutAllowed);
		}

		void HandleGroupSyncSequenceStartedEvent(string id) {
			this.SleepTimeOutAllowed = false;
		}
		void HandleGroupSyncSequenceFailedEvent(string id, string error) {
			this.SleepTimeOutAllowed = true;
		}
		void HandleGroupSyncSequenceFinishedEvent(string id, float seconds) {
			this.SleepTimeOutAllowed = true;
		}

		/// <summary>
		/// True restores the system timeout and resets Vuforia's sleep mode. False sets NeverSleep
		/// and disables it. The cache is written only after both calls.
		/// </summary>
		void SetSleepTimeOutAllowed(bool val) {
			if(val) {
				UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;
				Vuforia.QCARRuntimeUtilities.ResetSleepMode();
			} else {
				UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
				Vuforia.QCARRuntimeUtilities.DisableSleepMode();
			}
			this.sleepTimeOutAllowed = val;

		}
	}
}
