/*
 * Shows or hides the player of the loaded scene depending on whether the current scene viewer is
 * tracking a scene. It follows the viewer manager's viewer switches, moving its tracking-state
 * subscription to whichever viewer is current. It also sets visibility on each newly loaded player
 * from the tracking state at the moment the player loads. All subscriptions are made in OnEnable
 * and undone in OnDisable.
 */
using UnityEngine;

namespace Zenvoro.Content.ARP {
	public class ARPSceneViewerEventHandlerBehaviour : MonoBehaviour {

		public SceneViewerManager ViewerManager = null;
		/// <summary>
		/// Holds the only viewer whose tracking-state event is subscribed to; it is changed only
		/// through SetCurrentViewer.
		/// </summary>
		private ISceneViewer currentViewer = null;
		private IChannelSequenceManager ChannelManager = null;

		void Awake() {
			// If no ChannelSequenceBehaviour is in the scene, this stays null, and the load event
			// and loaded-player visibility are skipped.
			ChannelManager = Object.FindObjectOfType<ChannelSequenceBehaviour>();

			if (ViewerManager == null) {
				ViewerManager = GetComponent<SceneViewerManager>();

				if (ViewerManager == null) {
					Debug.LogWarning("No ViewerManager attached.");
					Destroy(this);
				}
			}
		}

		void OnEnable() {
			if (ViewerManager != null) {
				ViewerManager.ViewerSwitchedEvent += OnViewerSwitchedEvent;
				SetCurrentViewer(ViewerManager.CurrentViewer);
			}
			if (ChannelManager != null) {
				ChannelManager.ARPLoadedEvent += OnARPLoadedEvent;
			}
		}

		void OnDisable() {
			if (ViewerManager != null) {
				ViewerManager.ViewerSwitchedEvent -= OnViewerSwitchedEvent;
			}
			// Passing null detaches from the old viewer's tracking event without attaching to
			// another.
			SetCurrentViewer(null);
			if (ChannelManager != null) {
				ChannelManager.ARPLoadedEvent -= OnARPLoadedEvent;
			}
		}

		/// <summary>
		/// The old viewer is unsubscribed before the new one is assigned, so at most one viewer
		/// ever calls back into this handler.
		/// </summary>
		private void SetCurrentViewer(ISceneViewer toViewer) {
			if (currentViewer != null) {
				currentViewer.TrackingSceneStateChangedEvent -= OnTrackingSceneStateChangedEvent;
			}

			currentViewer = toViewer;

			if (currentViewer != null) {
				currentViewer.TrackingSceneStateChangedEvent += OnTrackingSceneStateChangedEvent;
			}
		}

		private void AttemptToSetLoadedPlayerVisibility(bool toState) {
			if (ChannelManager == null) {
				return;
			}

			AttemptToSetPlayerVisibility(ChannelManager.LoadedARPPlayer, toState);
		}

		private void AttemptToSetPlayerVisibility(IARPScenePlayer player, bool toState) {
			if (player == null) {
				return;
			}

			if (toState) {
				player.Show();
			} else {
				player.Hide();
			}
		}


		private void OnViewerSwitchedEvent(ISceneViewer viewer) {
			SetCurrentViewer(viewer);
		}

		private void OnARPLoadedEvent(string id, IARPSceneController loadedController) {
			IARPScenePlayer player = loadedController.Player;
			// A freshly loaded player is hidden unless a current viewer exists and is tracking a
			// scene.
			AttemptToSetPlayerVisibility(player, (currentViewer != null && currentViewer.IsTrackingScene));
		}

		/// <summary>
		/// The event's own viewer argument is ignored; the change is applied to whatever player the
		/// channel manager currently reports as loaded.
		/// </summary>
		private void OnTrackingSceneStateChangedEvent(ISceneViewer viewer, bool isTrackingScene) {
			AttemptToSetLoadedPlayerVisibility(isTrackingScene);
		}
	}

}
