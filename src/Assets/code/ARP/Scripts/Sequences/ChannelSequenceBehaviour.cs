/*
 * Queues requests to load and unload a channel and its scenes (ARPs) as coroutines, and runs them
 * one at a time through a single runner, so each request sees the state the previous one left.
 * Loading a channel first unloads any current one, checks that it is downloaded, reads every scene
 * manifest to report progress and shows the channel's UI. Loading a scene first unloads the
 * current scene, switches the viewer, then creates a player and waits for its content. Each step
 * raises the matching C# event and then tells the page. CurrentState, LoadedChannel and the loaded
 * player are the state the requests share.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using belmevel.Internal;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Loads the downloaded channel that AppSequenceBehaviour asks for, and one scene (ARP) of it at a time into an
	/// ARPScenePlayer after switching to the viewer that the scene's manifest names. Requests run one after another;
	/// the listeners and the page are told of each step, and the player's content events reach the page as
	/// SceneController messages.
	/// </summary>
	public class ChannelSequenceBehaviour : MonoBehaviour, IChannelSequenceManager
	{
		/// <summary>
		/// Optional. When it is left unset, Awake looks one up in the scene; if it is still null,
		/// the viewer switch and unload steps are skipped.
		/// </summary>
		public SceneViewerManager ViewerManager;

		/// <summary>
		/// Pending requests in the order they were asked for; RunRequests takes them from the
		/// front.
		/// </summary>
		private List<IEnumerator> requests = new List<IEnumerator>();
		/// <summary>
		/// True while a RunRequests coroutine is draining the queue, so Enqueue does not start a
		/// second runner.
		/// </summary>
		private bool runningRequests;
		/// <summary>
		/// Set when the channel's ChannelUI config was shown, so unloading the channel knows to
		/// remove that UI.
		/// </summary>
		private bool channelUILoaded;
		/// <summary>
		/// The loaded scene's player and id; LoadARPRequest sets both together and UnloadARPRequest
		/// clears both together.
		/// </summary>
		private ARPScenePlayer loadedPlayer;
		private string loadedARPID;

		#region Events

		public event ChannelDelegate ChannelLoadStartedEvent;
		public event ChannelProgressDelegate ChannelLoadProgressEvent;
		public event ChannelLoadedDelegate ChannelLoadedEvent;
		public event ChannelErrorDelegate ChannelLoadFailedEvent;

		public event ChannelDelegate ChannelUnloadStartedEvent;
		public event ChannelProgressDelegate ChannelUnloadProgressEvent;
		public event ChannelDelegate ChannelUnloadedEvent;
		public event ChannelErrorDelegate ChannelUnloadFailedEvent;

		public event ARPDelegate ARPLoadStartedEvent;
		public event ARPProgressDelegate ARPLoadProgressEvent;
		public event ARPLoadedDelegate ARPLoadedEvent;
		public event ARPLoadFailedDelegate ARPLoadFailedEvent;

		public event ARPDelegate ARPUnloadStartedEvent;
		public event ARPProgressDelegate ARPUnloadProgressEvent;
		public event ARPDelegate ARPUnloadedEvent;
		public event ARPErrorDelegate ARPUnloadFailedEvent;

		#endregion

		#region Properties

		public ChannelState CurrentState { get; private set; }

		public IChannelDBEntry CurrentChannel { get; private set; }

		public ILoadedChannel LoadedChannel { get; private set; }

		public IARPScenePlayer LoadedARPPlayer
		{
			get { return this.loadedPlayer; }
		}

		public float ChannelLoadProgress { get; private set; }

		public float ARPLoadProgress { get; private set; }

		public float ARPUnloadProgress { get; private set; }

		private static IARPCoherentController Page
		{
			get { return ARPCoherentControllerManager.SharedInstance; }
		}

		#endregion

		#region Unity Methods

		void Awake()
		{
			if (this.ViewerManager == null)
			{
				this.ViewerManager = FindObjectOfType<SceneViewerManager>();
			}
		}

		void OnDisable()
		{
			// Lets the next Enqueue start a new runner, which also picks up any requests still
			// left in the list.
			this.runningRequests = false;
		}

		#endregion

		#region Requests

		public void StartLoadingChannelRequest(IChannelDBEntry channel)
		{
			this.Enqueue(this.LoadChannelRequest(channel));
		}

		public void StartUnloadingChannelRequest()
		{
			this.Enqueue(this.UnloadChannelRequest());
		}

		public void StartLoadingARPContentsRequest(string arpID)
		{
			this.Enqueue(this.LoadARPRequest(arpID));
		}

		public void StartUnloadingARPContentsRequest()
		{
			this.Enqueue(this.UnloadARPRequest());
		}

		private void Enqueue(IEnumerator request)
		{
			this.requests.Add(request);
			if (!this.runningRequests)
			{
				this.runningRequests = true;
				this.StartCoroutine(this.RunRequests());
			}
		}

		/// <summary>
		/// Steps each request by hand, because C# forbids yield return inside a try that has a
		/// catch. An exception from a request is logged and ends only that request, and the loop
		/// moves on to the next one. Whatever a request yields (null or a wait object) is passed on
		/// to Unity unchanged.
		/// </summary>
		private IEnumerator RunRequests()
		{
			while (this.requests.Count > 0)
			{
				IEnumerator request = this.requests[0];
				this.requests.RemoveAt(0);
				for (; ; )
				{
					try
					{
						if (!request.MoveNext())
						{
							break;
						}
					}
					catch (Exception ex)
					{
						Debug.LogException(ex);
						break;
					}
					yield return request.Current;
				}
			}
			this.runningRequests = false;
		}

		#endregion

		#region Channel

		/// <summary>
		/// A null channel ends the request without raising any event. A channel that is already
		/// loaded or loading is unloaded first, inline, so its frames belong to this request and no
		/// other request runs in between.
		/// </summary>
		private IEnumerator LoadChannelRequest(IChannelDBEntry channel)
		{
			if (channel == null)
			{
				yield break;
			}
			if (this.CurrentState != ChannelState.Unloaded)
			{
				IEnumerator unload = this.UnloadChannelRequest();
				while (unload.MoveNext())
				{
					yield return unload.Current;
				}
			}

			this.CurrentChannel = channel;
			this.CurrentState = ChannelState.Loading;
			this.ChannelLoadProgress = 0f;
			if (this.ChannelLoadStartedEvent != null)
			{
				this.ChannelLoadStartedEvent(channel);
			}
			Page.NotifyChannelLoadStarted(channel.ID);
			// Gives listeners one frame after the start notification before the channel is opened.
			yield return null;

			string error = null;
			LoadedChannel loaded = null;
			if (!ARPAppHelper.HasUnpackedChannel(channel.ID, true))
			{
				error = "Channel '" + channel.ID + "' is not downloaded";
			}
			else
			{
				try
				{
					loaded = new LoadedChannel(channel);
				}
				catch (Exception ex)
				{
					error = ex.Message;
				}
			}
			// On failure nothing is kept: CurrentChannel is cleared and the state returns to
			// Unloaded, so the failed channel is never seen as loaded.
			if (error != null)
			{
				this.CurrentChannel = null;
				this.CurrentState = ChannelState.Unloaded;
				if (this.ChannelLoadFailedEvent != null)
				{
					this.ChannelLoadFailedEvent(channel, error);
				}
				Page.NotifyChannelLoadFailed(channel.ID, error);
				yield break;
			}

			// Reads each scene manifest once, one per frame, to drive progress. A manifest that
			// cannot be read is only logged, and the channel still loads. Progress is (i + 1) /
			// count, so 4 scenes report 0.25, 0.5, 0.75 and 1; with no scenes the loop is skipped.
			string[] arpNames = loaded.ARPNames;
			for (int i = 0; i < arpNames.Length; i++)
			{
				try
				{
					loaded.ManifestForARP(arpNames[i]);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("ChannelSequenceBehaviour: cannot read the manifest of scene '" + arpNames[i] + "': " + ex.Message);
				}
				this.ChannelLoadProgress = (i + 1f) / arpNames.Length;
				if (this.ChannelLoadProgressEvent != null)
				{
					this.ChannelLoadProgressEvent(channel, this.ChannelLoadProgress);
				}
				Page.NotifyChannelLoadProgress(channel.ID, this.ChannelLoadProgress);
				yield return null;
			}

			// Only the first ChannelUI config is shown. A channel with no manifest or no such
			// config loads without a UI.
			IContentConfig channelUI = loaded.ChannelManifest == null ? null : loaded.ChannelManifest.GetAllContentConfigs(ContentType.ChannelUI).FirstOrDefault();
			if (channelUI != null)
			{
				Page.LoadChannelUI(channelUI.Url);
				this.channelUILoaded = true;
			}

			// LoadedChannel is set only at the end, so a scene request made before completion
			// fails its channel check.
			this.LoadedChannel = loaded;
			this.ChannelLoadProgress = 1f;
			this.CurrentState = ChannelState.Loaded;
			if (this.ChannelLoadedEvent != null)
			{
				this.ChannelLoadedEvent(loaded);
			}
			Page.NotifyChannelLoadCompleted(channel.ID);
		}

		/// <summary>
		/// Does nothing when no channel is loaded. The channel is captured first because
		/// CurrentChannel is cleared before the final events, which still need it.
		/// </summary>
		private IEnumerator UnloadChannelRequest()
		{
			if (this.CurrentState == ChannelState.Unloaded)
			{
				yield break;
			}
			IChannelDBEntry channel = this.CurrentChannel;
			this.CurrentState = ChannelState.Unloading;
			if (this.ChannelUnloadStartedEvent != null)
			{
				this.ChannelUnloadStartedEvent(channel);
			}
			Page.NotifyChannelUnloadStarted(channel.ID);

			// Any loaded scene is unloaded before the channel UI and the channel itself.
			IEnumerator unloadARP = this.UnloadARPRequest();
			while (unloadARP.MoveNext())
			{
				yield return unloadARP.Current;
			}
			if (this.channelUILoaded)
			{
				Page.UnloadChannelUI();
				this.channelUILoaded = false;
			}
			if (this.ChannelUnloadProgressEvent != null)
			{
				this.ChannelUnloadProgressEvent(channel, 1f);
			}
			Page.NotifyChannelUnloadProgress(channel.ID, 1f);

			this.LoadedChannel = null;
			this.CurrentChannel = null;
			this.CurrentState = ChannelState.Unloaded;
			if (this.ChannelUnloadedEvent != null)
			{
				this.ChannelUnloadedEvent(channel);
			}
			Page.NotifyChannelUnloadCompleted(channel.ID);
		}

		#endregion

		#region ARP

		/// <summary>
		/// The scene must belong to the loaded channel; otherwise the load fails at once and the
		/// scene currently shown stays in place.
		/// </summary>
		private IEnumerator LoadARPRequest(string arpID)
		{
			if (this.LoadedChannel == null || !this.LoadedChannel.ARPNames.Contains(arpID))
			{
				this.FailARPLoad(arpID, "Scene '" + arpID + "' is not in the loaded channel");
				yield break;
			}
			// The current scene is always unloaded first, even when it has the same id, so
			// requesting the scene already shown reloads it.
			IEnumerator unload = this.UnloadARPRequest();
			while (unload.MoveNext())
			{
				yield return unload.Current;
			}

			this.ARPLoadProgress = 0f;
			if (this.ARPLoadStartedEvent != null)
			{
				this.ARPLoadStartedEvent(arpID);
			}
			Page.NotifyARPLoadStarted(arpID);

			IContentManifest manifest = null;
			string error = null;
			try
			{
				manifest = this.LoadedChannel.ManifestForARP(arpID);
			}
			catch (Exception ex)
			{
				error = ex.Message;
			}
			// A null manifest fails the load with the exception's message if reading threw, or
			// with a generic message otherwise.
			if (manifest == null)
			{
				this.FailARPLoad(arpID, error ?? "Scene '" + arpID + "' has no manifest");
				yield break;
			}

			// Waits out any running switch, listens for a failure only during this switch, and
			// switches to the manifest's first view config. A reported failure ends the load
			// before any player exists.
			if (this.ViewerManager != null)
			{
				string viewerError = null;
				SceneViewer_ErrorDelegate onViewerFailed = (viewer, code, msg) =>
				{
					viewerError = "Viewer failed (" + code + "): " + msg;
				};
				while (this.ViewerManager.IsSwitchingViewer)
				{
					yield return null;
				}
				this.ViewerManager.ViewerSwitchFailedEvent += onViewerFailed;
				this.ViewerManager.SwitchAndLoadViewer(manifest.GetAllViewConfigs().FirstOrDefault());
				while (this.ViewerManager.IsSwitchingViewer)
				{
					yield return null;
				}
				this.ViewerManager.ViewerSwitchFailedEvent -= onViewerFailed;
				if (viewerError != null)
				{
					this.FailARPLoad(arpID, viewerError);
					yield break;
				}
			}

			// The player is stored before its content loads, so an unload request queued later can
			// still find it.
			ARPScenePlayer player = ARPScenePlayer.Create(arpID);
			this.loadedPlayer = player;
			this.loadedARPID = arpID;
			ListenToPlayer(player, arpID);

			// total counts content loads that have started; pending counts those not yet finished
			// or failed. Progress is (total - pending) / total, so 4 started with 1 pending gives
			// 0.75. The wait ends at the first check where pending is zero, so loads that have not
			// raised their start event by then are not waited for.
			int total = 0;
			int pending = 0;
			ARPSceneControllerContentLoadDelegate onStarted = (controller, args) => { total++; pending++; };
			ARPSceneControllerContentLoadDelegate onEnded = (controller, args) => { pending--; };
			player.SceneContentLoadStartedEvent += onStarted;
			player.SceneContentLoadFinishedEvent += onEnded;
			player.SceneContentLoadFailedEvent += onEnded;
			foreach (IContentConfig config in manifest.GetAllContentConfigs())
			{
				IContentConfigLoadInstructions instructions = config.Instructions;
				// Content loads on its own unless its instructions set AutoLoad; missing
				// instructions or an unset AutoLoad count as true.
				player.AddConfig(config, instructions != null && instructions.AutoLoad != null ? instructions.AutoLoad : true);
			}
			while (pending > 0)
			{
				float progress = (float)(total - pending) / total;
				// Listeners and the page are told only of changes, not on every frame.
				if (progress != this.ARPLoadProgress)
				{
					this.ARPLoadProgress = progress;
					if (this.ARPLoadProgressEvent != null)
					{
						this.ARPLoadProgressEvent(arpID, progress);
					}
					Page.NotifyARPLoadProgress(arpID, progress);
				}
				yield return null;
			}
			// Only the counting handlers are removed; the ListenToPlayer handlers stay for the
			// player's whole life.
			player.SceneContentLoadStartedEvent -= onStarted;
			player.SceneContentLoadFinishedEvent -= onEnded;
			player.SceneContentLoadFailedEvent -= onEnded;

			this.ARPLoadProgress = 1f;
			// The shared bridge hears that the scene started before the loaded event is raised,
			// and the page is told both completed and ready.
			ARPQCARBridge.SharedController.NotifySceneStarted(arpID);
			if (this.ARPLoadedEvent != null)
			{
				this.ARPLoadedEvent(arpID, player);
			}
			Page.NotifyARPLoadCompleted(arpID);
			Page.NotifyARPReady(arpID);
		}

		/// <summary>
		/// Does nothing when no scene is loaded. The player and id are copied into locals because
		/// the fields are cleared before the final events.
		/// </summary>
		private IEnumerator UnloadARPRequest()
		{
			ARPScenePlayer player = this.loadedPlayer;
			string arpID = this.loadedARPID;
			if (player == null)
			{
				yield break;
			}

			this.ARPUnloadProgress = 0f;
			if (this.ARPUnloadStartedEvent != null)
			{
				this.ARPUnloadStartedEvent(arpID);
			}
			Page.NotifyARPUnloadStarted(arpID);
			// The bridge hears that the scene finished before the player starts unloading.
			ARPQCARBridge.SharedController.NotifySceneFinished(arpID);

			string error = null;
			// An unload failure is only recorded here. The player is still destroyed and the
			// viewer still unloaded, and the recorded error decides at the end whether failed or
			// completed is raised.
			player.UnloadFailedEvent += (controller, args) => { error = args.Error; };
			player.Unload();
			while (player != null && !player.IsUnloaded)
			{
				if (player.UnloadProgress != this.ARPUnloadProgress)
				{
					this.ARPUnloadProgress = player.UnloadProgress;
					if (this.ARPUnloadProgressEvent != null)
					{
						this.ARPUnloadProgressEvent(arpID, this.ARPUnloadProgress);
					}
					Page.NotifyARPUnloadProgress(arpID, this.ARPUnloadProgress);
				}
				yield return null;
			}
			// The fields are cleared before the player's GameObject is destroyed, so
			// LoadedARPPlayer never returns the destroyed player.
			this.loadedPlayer = null;
			this.loadedARPID = null;
			if (player != null)
			{
				Destroy(player.gameObject);
			}

			// The viewer is unloaded only after the player is gone, waiting for any running switch
			// both before and after.
			if (this.ViewerManager != null)
			{
				while (this.ViewerManager.IsSwitchingViewer)
				{
					yield return null;
				}
				this.ViewerManager.UnloadCurrentViewer();
				while (this.ViewerManager.IsSwitchingViewer)
				{
					yield return null;
				}
			}

			this.ARPUnloadProgress = 1f;
			if (error != null)
			{
				if (this.ARPUnloadFailedEvent != null)
				{
					this.ARPUnloadFailedEvent(arpID, error);
				}
				Page.NotifyARPUnloadFailed(arpID, error);
			}
			else
			{
				if (this.ARPUnloadedEvent != null)
				{
					this.ARPUnloadedEvent(arpID);
				}
				Page.NotifyARPUnloadCompleted(arpID);
			}
		}

		private void FailARPLoad(string arpID, string error)
		{
			if (this.ARPLoadFailedEvent != null)
			{
				this.ARPLoadFailedEvent(arpID, false, error);
			}
			Page.NotifyARPLoadFailed(arpID, error);
		}

		/// <summary>
		/// The player's content load and unload events go to the page as SceneController messages
		/// (content name, instance ID, progress or error), its visibility as scene shown and hidden.
		/// </summary>
		private static void ListenToPlayer(ARPScenePlayer player, string arpID)
		{
			player.SceneContentLoadStartedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentLoadStarted", a.Name);
			player.SceneContentLoadProgressEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentLoadProgress", a.Name, a.Progress);
			player.SceneContentLoadFinishedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentLoadFinished", a.Name, InstanceIDOf(a.Content));
			player.SceneContentLoadFailedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentLoadFailed", a.Name, a.Error);
			player.SceneContentUnloadStartedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentUnloadStarted", a.Name, InstanceIDOf(a.Content));
			player.SceneContentUnloadProgressEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentUnloadProgress", a.Name, InstanceIDOf(a.Content), a.Progress);
			player.SceneContentUnloadFinishedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentUnloadFinished", a.Name, InstanceIDOf(a.Content));
			player.SceneContentUnloadFailedEvent += (c, a) => SendSceneControllerMessage(player, "SceneContentUnloadFailed", a.Name, InstanceIDOf(a.Content), a.Error);
			player.VisibilityChangedEvent += (p, isVisible) =>
			{
				if (isVisible)
				{
					Page.NotifyARPShown(arpID);
				}
				else
				{
					Page.NotifyARPHidden(arpID);
				}
			};
		}

		/// <summary>
		/// Sends the message to the player's scene under the SceneController target, with the
		/// parameters in the order given.
		/// </summary>
		private static void SendSceneControllerMessage(ARPScenePlayer player, string eventName, params object[] parameters)
		{
			MessageManager.SharedInstance.SendContentMessage(player, player.SceneName, "SceneController", eventName, parameters);
		}

		/// <summary>
		/// Gives null for null content, so messages about content without an instance are still
		/// sent.
		/// </summary>
		private static string InstanceIDOf(ISceneContent content)
		{
			return content == null ? null : content.InstanceID;
		}

		#endregion
	}
}
