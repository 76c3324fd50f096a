/*
 * Hosts the contents of one AR scene on a GameObject and loads and unloads them a little each
 * frame. Configs are registered as LoadMap entries. Starting a load queues a map in loadingMaps,
 * and each Update first steps the queued load operations, adding finished content to
 * sceneContents, then steps the unload operations queued in unloadingMaps, removing finished
 * content. Unload() starts a whole-scene unload: it queues every content, waits for pending loads,
 * reports overall progress and ends in the unloaded state, after which no configs or content are
 * accepted. Interaction requests arrive by a direct call, from a content or from the shared
 * MessageManager; each is logged and passed to the contents, and the SceneController and AR
 * categories are also handled here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using belmevel;
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// One component implements both the controller and the player interfaces; the controller's
	/// Player property returns this same object.
	/// </summary>
	public class ARPScenePlayer : MonoBehaviour, IARPSceneController, IARPScenePlayer
	{
		/// <summary>
		/// Loaded contents owned by the scene. AddContent refuses null and duplicates, but
		/// RemoveAllContents still handles null entries.
		/// </summary>
		List<ISceneContent> sceneContents = new List<ISceneContent> ();
		/// <summary>
		/// One LoadMap per AddConfig call. The same config added twice yields two maps, and
		/// RemoveConfig drops all of them.
		/// </summary>
		List<LoadMap> configMaps = new List<LoadMap> ();
		/// <summary>
		/// Maps whose load is queued or running, in start order. Only the front maxLoadOps entries
		/// are stepped each frame.
		/// </summary>
		List<LoadMap> loadingMaps = new List<LoadMap> ();
		/// <summary>
		/// Contents with a queued or running unload. IsUnloadingContent scans this list so a
		/// content is not queued twice.
		/// </summary>
		List<UnloadMap> unloadingMaps = new List<UnloadMap> ();

		/// <summary>
		/// Number of load operations stepped per frame; zero or less steps every queued map. With
		/// 1, loads run one after another in queue order.
		/// </summary>
		int maxLoadOps = 1;
		/// <summary>
		/// Cap on unload operations queued and stepped at once; 0 means no cap.
		/// </summary>
		int maxUnloadOps = 0;

		/// <summary>
		/// Used by AddConfig when neither the caller nor the load instructions say whether to start
		/// loading.
		/// </summary>
		bool autoLoadByDefault = false;
		/// <summary>
		/// Three states: null while the scene is live, true from Unload() until teardown ends,
		/// false once every content is gone. Loading is refused in both non-null states; AddContent
		/// is refused only in the false state.
		/// </summary>
		bool? isUnloading = null;
		/// <summary>
		/// Shared arguments for the whole-scene unload events, created on the first pump after
		/// Unload(). Its NumContent fixes the denominator of the progress.
		/// </summary>
		ARPScenePlayerUnloadEventArgs unloadArgs = null;

		/// <summary>
		/// Visibility applied to contents that are added without a forced active state.
		/// </summary>
		bool isVisible = false;
		string sceneName = string.Empty;

		public event ARPScenePlayerVisibilityChangedDelegate VisibilityChangedEvent;
		public event SceneContentInteractionDelegate SceneContentInteractionEvent;

		public event ARPSceneControllerContentLoadDelegate SceneContentLoadStartedEvent;
		public event ARPSceneControllerContentLoadDelegate SceneContentLoadFailedEvent;
		public event ARPSceneControllerContentLoadDelegate SceneContentLoadProgressEvent;
		public event ARPSceneControllerContentLoadDelegate SceneContentLoadFinishedEvent;

		public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadStartedEvent;
		public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFailedEvent;
		public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadProgressEvent;
		public event ARPSceneControllerContentUnloadDelegate SceneContentUnloadFinishedEvent;

		public event ARPSceneControllerUnloadDelegate UnloadStartedEvent;
		public event ARPSceneControllerUnloadDelegate UnloadFailedEvent;
		public event ARPSceneControllerUnloadDelegate UnloadProgressEvent;
		public event ARPSceneControllerUnloadDelegate UnloadFinishedEvent;

		IARPScenePlayer IARPSceneController.Player { 
			get { 
				return this; 
			} 
		}

		string IARPScenePlayer.SceneName { 
			get { 
				return SceneName; 
			}
		}

		List<ISceneContent> currentContents { 
			get { 
				return sceneContents; 
			} 
		}

		#region Static

		/// <summary>
		/// Creates a new GameObject with the player attached; the SceneName setter then renames
		/// that object to "Scene: " plus the name.
		/// </summary>
		public static ARPScenePlayer Create(string sceneName)
		{
			GameObject go = new GameObject(sceneName);
			ARPScenePlayer player = go.AddComponent<ARPScenePlayer>();
			player.SceneName = sceneName;
			return player;
		}

		#endregion

		#region Propertiecs

		public string SceneName {
			get {
				return sceneName;
			}
			// Null becomes an empty string. The this != null test uses Unity's destroyed-object
			// comparison, so the GameObject is not renamed once the component is destroyed.
			set {
				sceneName = value == null ? string.Empty : value; 
				if (this != null)
				{
					this.name = "Scene: " + sceneName; 
				}
			}
		}


		/// <summary>
		/// True only between Unload() and the end of the whole-scene unload.
		/// </summary>
		public bool IsUnloading { 
			get { 
				return isUnloading.HasValue && isUnloading.Value; 
			} 
		}

		/// <summary>
		/// True once the whole-scene unload has completed; false while the scene is live or still
		/// unloading.
		/// </summary>
		public bool IsUnloaded { 
			get { 
				return isUnloading.HasValue && !isUnloading.Value; 
			} 
		}


		/// <summary>
		/// Whole-scene progress from 0 to 1; reads 0 until the first unload pump has created the
		/// arguments.
		/// </summary>
		public float UnloadProgress { 
			get { 
				return unloadArgs == null ? 0f : unloadArgs.Progress; 
			} 
		}

		#endregion

		#region Unity Methods

		void Awake()
		{
			// Subscribes to the shared message manager so requests sent from elsewhere reach this
			// scene's contents.
			MessageManager.SharedInstance.InteractionRequestReceivedEvent += OnInteractionRequest;
		}

		void OnDestroy()
		{
			// Unsubscribes so the shared manager no longer calls into a destroyed player.
			MessageManager.SharedInstance.InteractionRequestReceivedEvent -= OnInteractionRequest;
		}

		void Update()
		{
			// Loads are pumped before unloads, and PumpUnloaders returns early while any load is
			// queued, so unloading makes no progress until the load queue is empty.
			PumpLoaders();
			PumpUnloaders();
		}

		#endregion

		#region Accessors

		public void Show()
		{
			SwitchVisibilityState(true);
		}

		public void Hide()
		{
			SwitchVisibilityState(false);
		}

		public bool IsShown {
			get {
				return isVisible;
			}
		}

		#endregion

		#region IARPSceneController Methods
		
		/// <summary>
		/// Routes a request to the contents and then to the player itself. The parameter text is
		/// built only for the log: [1, null] becomes "'1', '&lt;NULL&gt;'", an empty array stays
		/// empty and a null array is shown as null.
		/// </summary>
		public void InteractionRequest(string contentName, string category, string methodName, params object[] parameters)
		{
			string strParams;
			if (parameters != null)
			{
				strParams = string.Empty;
				for (int i = 0; i < parameters.Length; i++)
				{
					strParams += ", '" + (parameters[i] == null ? "<NULL>" : parameters[i].ToString()) + "'";
				}
				if (!string.IsNullOrEmpty(strParams))
				{
					// Drops the leading ", " added before the first item.
					strParams = strParams.Substring(2);
				}
			}
			else
			{
				strParams = "null";
			}
			Debug.Log(string.Format("ARPScenePlayer.InteractionRequest('{0}', '{1}', '{2}', Params:'{3}'",
						contentName,
						category,
			            methodName,
			            strParams
						));

			bool callParent = false;
			string parentNameString = null;
			string childSearchString = null;
			// The query is split into parent and child selector strings. The full content list
			// comes back, and those strings decide which contents are addressed.
			IEnumerable<ISceneContent> foundContents = FindCurrentContents(contentName, out callParent, out parentNameString, out childSearchString);

			SceneContent.PerformContentInteractionRequests(
				foundContents, 
				parentNameString, 
				callParent, 
				childSearchString, 
				category,
				methodName,
				parameters
				);

			// The scene handles SceneController requests only when no content name is given or the
			// name equals this scene's name.
			if (category == "SceneController")
			{
				if (string.IsNullOrEmpty(contentName) || sceneName == contentName)
				{
					HandleControllerRequest(methodName, parameters);
				}
			}

			if (category == "AR")
			{
				//Target Control
				if (methodName == "ActivateTriggerMode" ||
				             methodName == "ActivateTrackingMode" ||
				             methodName == "ResetTrackingMode")
				{
					// If parameters are given, the first must be a non-empty string that names the
					// target; any other first value leaves target null and nothing happens. With
					// no parameters the current module target is used.
					ITarget target = null;
					if (parameters != null && parameters.Length > 0)
					{
						string tName = parameters[0] as string;
						if (!string.IsNullOrEmpty(tName))
						{
							target = ARPQCARBridge.SharedInstance.TargetForName(tName); 
						}
					}
					else
					{
						target = ARPQCARBridge.SharedInstance.CurrentModuleTarget; 
					}

					if (target != null)
					{
						if (methodName == "ActivateTriggerMode")
						{
							ARPQCARBridge.SharedController.ActivateTargetTriggerMode(target);
						}
						else if (methodName == "ActivateTrackingMode")
						{
							ARPQCARBridge.SharedController.ActivateTargetTrackingMode(target);
						}
						else if (methodName == "ResetTrackingMode")
						{
							ARPQCARBridge.SharedController.ResetTargetTrackingMode(target);
						}
					}
				}
			}
		}

		#endregion

		#region Content Management

		public bool AddContent (ISceneContent content)
		{
			return AddContent(content, null);
		}

		/// <summary>
		/// Subscribes to the content's events and reparents it under this player's transform
		/// through a Transform/SetParent request. Refused for null, for duplicates, and after the
		/// scene has finished unloading; still allowed while an unload is in progress.
		/// </summary>
		public bool AddContent (ISceneContent content, bool? forcedActiveState)
		{
			if (content != null && !sceneContents.Contains(content) && isUnloading != false)
			{
				content.ContentInteractionEvent += OnContent_InteractionEvent;
				content.ContentInteractionRequest += OnContent_InteractionRequest;

				// A forced state wins; otherwise the content follows the scene's current
				// visibility, so content added to a hidden scene starts inactive.
				if (forcedActiveState != null)
				{
					content.IsActive = forcedActiveState.Value;
				}
				else
				{
					if (!isVisible)
					{
						content.IsActive = false;
					}
					else
					{
						content.IsActive = true;
					}
				}

				sceneContents.Add(content);

				content.InteractionRequest(true, "**", "Transform", "SetParent", this.transform);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Undoes AddContent: unsubscribes and detaches the content by passing null as the new
		/// parent. Returns false for null or unknown content.
		/// </summary>
		public bool RemoveContent (ISceneContent content)
		{
			if (content != null && sceneContents.Contains(content))
			{
				content.ContentInteractionEvent -= OnContent_InteractionEvent;
				content.ContentInteractionRequest -= OnContent_InteractionRequest;

				content.InteractionRequest(true, "**", "Transform", "SetParent", null);

				return sceneContents.Remove(content);
			}
			return false;
		}

		/// <summary>
		/// Always works on the first entry. Null entries are removed directly because RemoveContent
		/// rejects null, and the loop would otherwise never end.
		/// </summary>
		public void RemoveAllContents()
		{
			while (sceneContents.Count > 0)
			{
				if (sceneContents[0] != null)
				{
					RemoveContent(sceneContents[0]);
				}
				else
				{
					sceneContents.RemoveAt(0);
				}
			}
		}

		public ISceneContent[] GetAllContent()
		{
			return sceneContents.ToArray();
		}

		#endregion

		#region Loading Management

		public bool AddConfig (IContentConfig config)
		{
			return AddConfig(config, null, null);
		}

		public bool AddConfig (IContentConfig config, bool? startLoading)
		{
			return AddConfig(config, startLoading, null);
		}

		/// <summary>
		/// Registers a config and decides whether to start loading: an explicit startLoading wins,
		/// then the instructions' AutoLoad, then autoLoadByDefault. Refused once Unload() has been
		/// called. Returns true when the config is registered, even if loading could not start.
		/// </summary>
		public bool AddConfig (IContentConfig config, bool? startLoading, IContentConfigLoadInstructions instructions)
		{
			if (config == null)
			{
				return false;
			}

			if (isUnloading != null)
			{
				return false;
			}

			LoadMap map = new LoadMap(config, instructions);

			configMaps.Add(map);

			if (startLoading == null)
			{
				IContentConfigLoadInstructions instr = map.FoundInstructions;
				if (instr != null && instr.AutoLoad != null)
				{
					startLoading = instr.AutoLoad.Value;
				}
				else
				{
					startLoading = autoLoadByDefault;
				}
			}

			if (startLoading.Value)
			{
				PerformStartLoading(map);
			}

			return true;
		}

		/// <summary>
		/// Removes every map for the config. A map that is already in loadingMaps stays there and
		/// keeps loading.
		/// </summary>
		public bool RemoveConfig (IContentConfig config)
		{
			if (config == null)
			{
				return false;
			}

			int count = configMaps.RemoveAll(m => m.Config == config);
			return count != 0;
		}

		/// <summary>
		/// Starts every registered map whose config has this name.
		/// </summary>
		public bool StartLoadingContent (string withName)
		{
			return PerformStartLoading(withName);
		}

		public bool StartLoadingContent (IContentConfig forConfig)
		{
			return PerformStartLoading(forConfig);
		}

		#endregion

		#region Unloading Management

		/// <summary>
		/// Only marks the start of the whole-scene unload; later calls, including calls after
		/// completion, are ignored. PumpUnloaders does the work on later frames, once no load is
		/// queued.
		/// </summary>
		public void Unload()
		{
			if (isUnloading == null)
			{
				isUnloading = true;
			}
		}

		/// <summary>
		/// Mutable arguments kept for the whole unload, so every Unload event receives the same
		/// instance with its Progress and Error updated. NumContent records how many contents
		/// existed when the unload began.
		/// </summary>
		class ARPScenePlayerUnloadEventArgs : ARPSceneControllerUnloadEventArgs
		{
			public ARPScenePlayerUnloadEventArgs () : this(0f, null)
			{
			}

			public ARPScenePlayerUnloadEventArgs(float Progress, string Error) : base(Progress, Error)
			{
			}

			public int NumContent { get; private set; }

			public void SetProgress(float Progress)
			{
				this.Progress = Progress;
			}

			public void SetError(string Error)
			{
				this.Error = Error;
			}

			public void SetNumContent(int NumContent)
			{
				this.NumContent = NumContent;
			}
		}

		#endregion

		#region Event Handlers

		/// <summary>
		/// Adapter for the shared message manager; a caller that is not an ISceneContent is passed
		/// on as null.
		/// </summary>
		void OnInteractionRequest (object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
		{
			OnContent_InteractionRequest(callingObject as ISceneContent, contentName, categoryName, methodName, parameters);
		}

		/// <summary>
		/// Logs the request with the sender's path, then routes it like a direct
		/// InteractionRequest, so a content can address other contents, the scene or AR targets.
		/// </summary>
		void OnContent_InteractionRequest (ISceneContent fromContent, string forContentName, string category, string methodName, object[] parameters)
		{
			string contentFullPath = fromContent == null ? "<NULL>" : fromContent.FullPath;
			string strParams;
			if (parameters != null)
			{
				strParams = string.Empty;
				for (int i = 0; i < parameters.Length; i++)
				{
					strParams += ", '" + (parameters[i] == null ? "<NULL>" : parameters[i].ToString()) + "'";
				}
				if (!string.IsNullOrEmpty(strParams))
				{
					strParams = strParams.Substring(2);
				}
			}
			else
			{
				strParams = "null";
			}
			Debug.Log(string.Format("ARPScenePlayer.OnContent_InteractionRequest('{0}', '{1}', '{2}', '{3}', Params:'{4}'",
						contentFullPath,
						forContentName,
						category,
			            methodName,
			            strParams
						));

			InteractionRequest(forContentName, category, methodName, parameters);
		}

		/// <summary>
		/// Re-broadcasts a content's event through the message manager, tagged with the content's
		/// full path (empty for a null sender), then raises it on this player.
		/// </summary>
		void OnContent_InteractionEvent (ISceneContent fromContent, string category, string eventName, params object[] parameters)
		{
			MessageManager.SharedInstance.SendContentMessage(fromContent, fromContent == null ? string.Empty : fromContent.FullPath, category, eventName, parameters);

			RaiseSceneContentInteractionEvent(fromContent, category, eventName, parameters);
		}

		#endregion

		#region Event Raising

		/// <summary>
		/// Each Raise method invokes its event only when the event has subscribers.
		/// </summary>
		void RaiseVisibilityChangedEvent (IARPScenePlayer player, bool toState)
		{
			if (VisibilityChangedEvent != null)
			{
				VisibilityChangedEvent(player, toState);
			}
		}

		void RaiseSceneContentInteractionEvent (ISceneContent content, string category, string eventName, params object[] parameters)
		{
			if (SceneContentInteractionEvent != null)
			{
				SceneContentInteractionEvent(content, category, eventName, parameters);
			}
		}

		void RaiseSceneContentLoadStartedEvent (IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
		{
			if (SceneContentLoadStartedEvent != null)
			{
				SceneContentLoadStartedEvent(controller, args);
			}
		}

		void RaiseSceneContentLoadFailedEvent (IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
		{
			if (SceneContentLoadFailedEvent != null)
			{
				SceneContentLoadFailedEvent(controller, args);
			}
		}

		void RaiseSceneContentLoadProgressEvent (IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
		{
			if (SceneContentLoadProgressEvent != null)
			{
				SceneContentLoadProgressEvent(controller, args);
			}
		}

		void RaiseSceneContentLoadFinishedEvent (IARPSceneController controller, ARPSceneControllerContentLoadEventArgs args)
		{
			if (SceneContentLoadFinishedEvent != null)
			{
				SceneContentLoadFinishedEvent(controller, args);
			}
		}

		void RaiseSceneContentUnloadStartedEvent (IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
		{
			if (SceneContentUnloadStartedEvent != null)
			{
				SceneContentUnloadStartedEvent(controller, args);
			}
		}

		void RaiseSceneContentUnloadFailedEvent (IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
		{
			if (SceneContentUnloadFailedEvent != null)
			{
				SceneContentUnloadFailedEvent(controller, args);
			}
		}

		void RaiseSceneContentUnloadProgressEvent (IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
		{
			if (SceneContentUnloadProgressEvent != null)
			{
				SceneContentUnloadProgressEvent(controller, args);
			}
		}

		void RaiseSceneContentUnloadFinishedEvent (IARPSceneController controller, ARPSceneControllerContentUnloadEventArgs args)
		{
			if (SceneContentUnloadFinishedEvent != null)
			{
				SceneContentUnloadFinishedEvent(controller, args);
			}
		}

		void RaiseUnloadStartedEvent (IARPSceneController controller, ARPSceneControllerUnloadEventArgs args)
		{
			if (UnloadStartedEvent != null)
			{
				UnloadStartedEvent(controller, args);
			}
		}

		void RaiseUnloadFailedEvent (IARPSceneController controller, ARPSceneControllerUnloadEventArgs args)
		{
			if (UnloadFailedEvent != null)
			{
				UnloadFailedEvent(controller, args);
			}
		}

		void RaiseUnloadProgressEvent (IARPSceneController controller, ARPSceneControllerUnloadEventArgs args)
		{
			if (UnloadProgressEvent != null)
			{
				UnloadProgressEvent(controller, args);
			}
		}

		void RaiseUnloadFinishedEvent (IARPSceneController controller, ARPSceneControllerUnloadEventArgs args)
		{
			if (UnloadFinishedEvent != null)
			{
				UnloadFinishedEvent(controller, args);
			}
		}
		#endregion

		#region Private methods

		/// <summary>
		/// Acts only on a real change: every non-null content is set active or inactive to match,
		/// then listeners are told.
		/// </summary>
		void SwitchVisibilityState (bool toState)
		{
			if (isVisible != toState)
			{
				isVisible = toState;

				foreach (ISceneContent content in currentContents)
				{
					if (content != null)
					{
						content.IsActive = isVisible;
					}
				}

				RaiseVisibilityChangedEvent(this, isVisible);
			}
		}

		/// <summary>
		/// LoadContent takes a content name as the first parameter. UnloadContent takes a name and
		/// an optional instance ID as the second. Values are converted with ToString, and an empty
		/// parameter list makes the request do nothing.
		/// </summary>
		void HandleControllerRequest (string methodName, params object[] parameters)
		{
			if (methodName == "LoadContent")
			{
				if (parameters != null && parameters.Length > 0)
				{
					PerformStartLoading(parameters[0] == null ? null : parameters[0].ToString());
				}
			}
			else if (methodName == "UnloadContent")
			{
				if (parameters != null && parameters.Length > 0)
				{
					string contentName = parameters[0] == null ? null : parameters[0].ToString();
					string instanceID = parameters.Length > 1 && parameters[1] != null ? parameters[1].ToString() : null;
					PerformStartUnloading(contentName, instanceID);
				}
			}
		}

		/// <summary>
		/// Starts every map whose config name matches and returns true if at least one started. The
		/// already-loading check runs for each item, so a second map that shares the config of a
		/// map started earlier in this loop is skipped.
		/// </summary>
		bool PerformStartLoading (string contentName)
		{
			if (string.IsNullOrEmpty(contentName))
			{
				return false;
			}

			IEnumerable<LoadMap> maps = configMaps.Where(m => m.Config.Name == contentName);
			int started = 0;
			foreach (LoadMap map in maps)
			{
				IContentConfig cfg = map.Config;

				//Already loading
				if (loadingMaps.Count(m => m.Config == cfg) > 0)
				{
					continue;
				}

				if (PerformStartLoading(map))
				{
					started++;
				}
			}
			return started > 0;
		}

		/// <summary>
		/// Uses only the first map registered for the config; returns false if the config is
		/// unknown or already loading.
		/// </summary>
		bool PerformStartLoading (IContentConfig cfg)
		{
			if (cfg == null)
			{
				return false;
			}

			//Already loading
			if (loadingMaps.Count(m => m.Config == cfg) > 0)
			{
				return false;
			}

			LoadMap map = null;
			for (int m = 0; m < configMaps.Count; m++)
			{
				if (configMaps[m].Config == cfg)
				{
					map = configMaps[m];
					break;
				}
			}

			return PerformStartLoading(map);
		}

		/// <summary>
		/// Last check before queuing. Refused during or after an unload, when the map is already
		/// queued, or when enough contents with this name already exist. The load operation itself
		/// is created on the next PumpLoaders.
		/// </summary>
		bool PerformStartLoading (LoadMap map)
		{
			if (map == null)
			{
				return false;
			}
			
			if (map.Config == null)
			{
				return false;
			}
			
			if (isUnloading != null)
			{
				return false;
			}
			
			if (loadingMaps.Contains(map))
			{
				return false;
			}

			IContentConfigLoadInstructions instructions = map.FoundInstructions;

			// MaxNum defaults to 1, and a value of 0 or less removes the cap. Example: with MaxNum
			// 2 and two loaded contents named like the config, a third load is refused.
			int maxNum = 1;
			if (instructions != null)
			{
				if (instructions.MaxNum != null)
				{
					maxNum = instructions.MaxNum.Value;
				}
			}

			if (maxNum > 0 && sceneContents.Where(s => s.Name == map.Config.Name).Count() >= maxNum)
			{
				return false;
			}

			loadingMaps.Add(map);

			RaiseSceneContentLoadStartedEvent(this, GenerateLoadEventArgs(map));
			
			return true;
		}
		
		/// <summary>
		/// When an instance ID is given, contents are selected by ID and the name is ignored;
		/// otherwise every content with the name is selected. Contents already unloading are
		/// skipped, and the result is true if any unload started.
		/// </summary>
		bool PerformStartUnloading (string name, string instanceID)
		{
			if (string.IsNullOrEmpty(name) && string.IsNullOrEmpty(instanceID))
			{
				return false;
			}

			IEnumerable<ISceneContent> obj = null;
			if (!string.IsNullOrEmpty(instanceID))
			{
				obj = sceneContents.Where(sc => sc.InstanceID == instanceID);
			}
			else
			{
				obj = sceneContents.Where(sc => sc.Name == name);
			}

			int started = 0;
			// Enumerating sceneContents lazily works here because starting an unload only appends
			// to unloadingMaps.
			foreach (ISceneContent sc in obj)
			{
				//Already unloading, skip
				if (IsUnloadingContent(sc))
				{
					continue;
				}

				if (PerformStartUnloading(sc))
				{
					started++;
				}
			}
			return started > 0;
		}

		/// <summary>
		/// Wraps the content in a new UnloadMap without looking for an existing one, so callers
		/// test IsUnloadingContent first.
		/// </summary>
		bool PerformStartUnloading (ISceneContent content)
		{
			if (content == null)
			{
				return false;
			}
			
			UnloadMap map = new UnloadMap();
			map.Content = content;
			
			return PerformStartUnloading(map);
		}

		/// <summary>
		/// Queues the map and raises the per-content started event; the content supplies its unload
		/// operation on a later PumpUnloaders call. Unlike loading, this is not blocked by the
		/// scene's unload state.
		/// </summary>
		bool PerformStartUnloading (UnloadMap map)
		{
			if (map == null)
			{
				return false;
			}
			
			if (map.Content == null)
			{
				return false;
			}
			
			unloadingMaps.Add(map);
			
			RaiseSceneContentUnloadStartedEvent(this, GenerateUnloadEventArgs(map));
			
			return true;
		}

		/// <summary>
		/// Each load operation is created from its config on first use, advanced with MoveNext, and
		/// removed when MoveNext returns false or no operation could be created. The bound is
		/// recomputed after a removal, so a finished load lets the next map take its slot in the
		/// same frame: with maxLoadOps 1 and two maps, the first one finishing moves op back to 0
		/// and the second is stepped at once.
		/// </summary>
		void PumpLoaders()
		{
			int op = 0;

			while (op < Mathf.Min(loadingMaps.Count, maxLoadOps <= 0 ? loadingMaps.Count : maxLoadOps))
			{
				LoadMap map = loadingMaps[op];

				IContentLoadOp loadOp = map.LoadOp;

				string error = null;
				if (loadOp == null)
				{
					IContentLoadOp lOp = null;
					try
					{
						// A constructor failure is caught and turned into error text that joins
						// the messages of the exception and its inner exceptions, one per line.
						lOp = new SceneContentLoadOp(map.Config);
					}
					catch (Exception ex)
					{
						lOp = null;
						string exStr = string.Empty;
						while (ex != null)
						{
							exStr += (!string.IsNullOrEmpty(exStr) ? "\n" : string.Empty) + ex.Message;

							ex = ex.InnerException;
						}
						error = "Failed to find load operation for content: " + map.Config + "\nError: " + exStr;
					}

					if (lOp != null)
					{
						map.LoadOp = lOp;
						loadOp = map.LoadOp;
					}
					else
					{
						if (error == null)
						{
							error = "Failed to find load operation for content: " + map.Config;
						}
					}
				}

				// MoveNext returning true means the operation is still running.
				if (loadOp != null && loadOp.MoveNext()) //Progress, keep loading
				{
					RaiseSceneContentLoadProgressEvent(this, GenerateLoadEventArgs(map));
				}
				else //End of loading, either failed or successful
				{
					// LoadOp is cleared before the event arguments are built, so the finished and
					// failed events report progress 0 and receive their content or error
					// explicitly.
					map.LoadOp = null;
					loadingMaps.RemoveAt(op--);

					//Error from LoadOp
					if (loadOp != null && loadOp.Error != null)
					{
						error = loadOp.Error;
					}

					if (error != null) //Failed
					{
						RaiseSceneContentLoadFailedEvent(this, GenerateLoadEventArgs(map, null, error));
					}
					else //Successfully Loaded
					{
						// Reached only with a non-null operation, because a missing operation
						// always leaves an error set. An ActivateAfterLoad of null lets AddContent
						// fall back to the scene's visibility.
						ISceneContent contentLoaded = loadOp.LoadedContent;
						IContentConfigLoadInstructions instructions = map.FoundInstructions;
						bool? activeOnLoad = null;
						if (instructions != null)
						{
							activeOnLoad = instructions.ActivateAfterLoad;
						}

						AddContent(loadOp.LoadedContent, activeOnLoad);

						RaiseSceneContentLoadFinishedEvent(this, GenerateLoadEventArgs(map, contentLoaded));
					}
				}
				
				op++;
			}
		}

		/// <summary>
		/// Runs both per-content unloads and the whole-scene unload. During a scene unload it
		/// raises the started event once, queues contents that are not yet unloading, steps the
		/// queued operations, and then either completes the scene unload or reports its progress.
		/// </summary>
		void PumpUnloaders()
		{
			if (unloadingMaps.Count == 0 && !IsUnloading)
			{
				return;
			}

			if (loadingMaps.Count > 0)
			{
				return;
			}

			if (isUnloading != null && unloadArgs == null)
			{
				// Created only once per unload. NumContent is the content count at this moment and
				// stays the progress denominator.
				unloadArgs = new ARPScenePlayerUnloadEventArgs();
				unloadArgs.SetNumContent(sceneContents.Count);
				unloadArgs.SetProgress(0f);

				RaiseUnloadStartedEvent(this, unloadArgs);
			}

			if (isUnloading != null)
			{
				int op = 0;
				// Queues contents in list order. It stops when every content already has a map or
				// when maxUnloadOps maps are queued. op advances before the continue, so skipped
				// contents do not stall the loop.
				while (op < sceneContents.Count)
				{
					if (unloadingMaps.Count >= sceneContents.Count)
					{
						break;
					}

					if (maxUnloadOps > 0)
					{
						if (unloadingMaps.Count >= maxUnloadOps)
						{
							break;
						}
					}
					
					int oldOp = op;
					op++;

					if (IsUnloadingContent(sceneContents[oldOp]))
					{
						continue;
					}
					
					PerformStartUnloading(sceneContents[oldOp]);
				}

			}

			// Progress starts as the number of contents already removed since the scene unload
			// began; this base is taken before this frame's removals, so nothing is counted twice.
			// Outside a scene unload it is 0.
			float progress = (unloadArgs == null ? 0 : unloadArgs.NumContent - sceneContents.Count);
			// Only the first maxUnloadOps maps are stepped, or all of them when it is 0. The i--
			// after a removal keeps the index on the next map.
			for (int i = 0; i < Mathf.Min(unloadingMaps.Count, maxUnloadOps > 0 ? maxUnloadOps : unloadingMaps.Count); i++)
			{
				UnloadMap map = unloadingMaps[i];
				
				IContentUnloadOp unloadOp = map.UnloadOp;
				
				string error = null;
				if (unloadOp == null)
				{
					IContentUnloadOp uOp = null;
					try
					{
						// The content supplies its own unload operation. If it returns null
						// without throwing, no error is set and the content counts as unloaded at
						// once.
						uOp = map.Content.GetUnloadOp();
					}
					catch (Exception ex)
					{
						uOp = null;
						string exStr = string.Empty;
						while (ex != null)
						{
							exStr += (string.IsNullOrEmpty(exStr) ? string.Empty : "\n") + ex.Message;
							
							ex = ex.InnerException;
						}
						error = "Failed to find unload operation for content: " + map.Content + "\nError: " + exStr;
					}
					
					if (uOp != null)
					{
						map.UnloadOp = uOp;
						unloadOp = map.UnloadOp;
					}
				}

				// A running operation adds its own fraction, and a finished or failed one counts
				// as one whole content. Example: NumContent 4, one content removed earlier, one
				// operation at 0.5 and one finishing now gives 1 + 0.5 + 1 = 2.5, or 0.625 after
				// the division below.
				if (unloadOp != null && unloadOp.MoveNext()) //Progress, keep unloading
				{
					progress += unloadOp.Progress;

					RaiseSceneContentUnloadProgressEvent(this, GenerateUnloadEventArgs(map));
				}
				else //End of unloading, either failed or successful
				{
					progress += 1f;

					map.UnloadOp = null;
					unloadingMaps.RemoveAt(i--);
					
					//Error from UnloadOp
					if (unloadOp != null && unloadOp.Exception != null)
					{
						error = unloadOp.Error;
					}
					
					if (error != null) //Failed
					{
						RaiseSceneContentUnloadFailedEvent(this, GenerateUnloadEventArgs(map, error));

						if (unloadArgs != null)
						{
							unloadArgs.SetError(error);
						}

						// During a scene unload a failed content is still removed, so the scene
						// can reach the unloaded state. A failed per-content unload leaves the
						// content in the scene.
						if (isUnloading != null)
						{
							RemoveContent(map.Content);
						}
					}
					else //Successfully Unloaded
					{
						RemoveContent(map.Content);

						RaiseSceneContentUnloadFinishedEvent(this, GenerateUnloadEventArgs(map));
					}
				}
			}

			if (unloadArgs != null && unloadArgs.NumContent > 0)
			{
				progress /= unloadArgs.NumContent;
			}

			// unloadArgs is not null here, because it was created above whenever isUnloading is
			// set.
			if (isUnloading != null)
			{
				// The scene unload ends when nothing is queued and no content remains. Any error
				// recorded along the way makes it end with the failed event instead of the
				// finished event.
				if (unloadingMaps.Count == 0 && sceneContents.Count == 0)
				{
					unloadArgs.SetProgress(1f);
					isUnloading = false;

					if (!string.IsNullOrEmpty(unloadArgs.Error))
					{
						RaiseUnloadFailedEvent(this, unloadArgs);
					}
					else
					{
						RaiseUnloadFinishedEvent(this, unloadArgs);
					}
				}
				else
				{
					unloadArgs.SetProgress(progress);

					RaiseUnloadProgressEvent(this, unloadArgs);
				}
			}
		}

		private ARPSceneControllerContentLoadEventArgs GenerateLoadEventArgs (LoadMap forMap, ISceneContent forcedContent = null, string forcedError = null)
		{
			// Content comes from forcedContent when given, else from the running operation.
			// Progress is 0 and the error is null when the map has no operation.
			ISceneContent content = forcedContent ?? (forMap.LoadOp == null ? null : forMap.LoadOp.LoadedContent);
			return new ARPSceneControllerContentLoadEventArgs(forMap.Config.Name, content, forMap.Config,
				forMap.LoadOp == null ? 0f : forMap.LoadOp.Progress,
				forcedError ?? (forMap.LoadOp == null ? null : forMap.LoadOp.Error));
		}

		private ARPSceneControllerContentUnloadEventArgs GenerateUnloadEventArgs (UnloadMap forMap, string forcedError = null)
		{
			// Progress and error come from the running operation, or 0 and null when it has none;
			// a forced error takes precedence.
			return new ARPSceneControllerContentUnloadEventArgs(forMap.Content.Name, forMap.Content,
				forMap.UnloadOp == null ? 0f : forMap.UnloadOp.Progress,
				forcedError ?? (forMap.UnloadOp == null ? null : forMap.UnloadOp.Error));
		}

		bool IsUnloadingContent (ISceneContent content)
		{
			// Identity search of the unload queue; null content never counts as unloading.
			if (unloadingMaps.Count == 0)
			{
				return false;
			}

			if (content == null)
			{
				return false;
			}

			for (int u = 0; u < unloadingMaps.Count; u++)
			{
				if (unloadingMaps[u].Content == content)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Parse a given name to appropriately find the selected current content
		/// If the given name contains a '/' signifies this is a search on a child(ren)'s name instead;
		/// also passes object to perform search on child(ren) or parent appropriately.
		/// </summary>
		/// <returns>The current contents.</returns>
		/// <param name="forNameQuery">For name query.</param>
		private IEnumerable<ISceneContent> FindCurrentContents(
			string forNameQuery,
			out bool callParent,
			out string parentNameString,
			out string childSearchString
			)
		{
			// Examples: "Parent/Child" gives parent "Parent" and child "Child" with callParent
			// false. Only the first slash splits, so "a/b/c" gives child "b/c", and "/x" gives an
			// empty parent. "Box**" gives "Box" with "**", "Box*" gives "Box" with "*", and a bare
			// name selects only itself.
			if (string.IsNullOrEmpty(forNameQuery))
			{
				parentNameString = string.Empty;
				childSearchString = null;
				callParent = true;
			}
			else if (forNameQuery.Contains("/"))
			{
				int sep = forNameQuery.IndexOf('/');

				parentNameString = sep > 0 ? forNameQuery.Substring(0, sep) : string.Empty;
				childSearchString = sep + 1 < forNameQuery.Length ? forNameQuery.Substring(sep + 1) : string.Empty;
				callParent = false;
			}
			else if (forNameQuery.EndsWith("**")) //Get self and all child as selector
			{
				// The "**" test comes before "*" because a name ending in "**" also ends in "*". A
				// slash anywhere takes precedence over both suffixes.
				int sep = forNameQuery.Length - 2;

				parentNameString = sep > 0 ? forNameQuery.Substring(0, sep) : string.Empty;
				childSearchString = "**";
				callParent = true;
			}
			else if (forNameQuery.EndsWith("*")) //Get self and first children as selector
			{
				int sep = forNameQuery.Length - 1;
				
				parentNameString = sep > 0 ? forNameQuery.Substring(0, sep) : string.Empty;
				childSearchString = "*";
				callParent = true;
			}
			else //Get self only
			{
				parentNameString = forNameQuery;
				childSearchString = null;
				callParent = true;
			}

			// The full, unfiltered list is returned for every query form.
			return currentContents;
		}
		
		private IEnumerable<ISceneContent> FindCurrentContents(string forName, string forCategory)
		{
			// Returns a snapshot array of the contents that accept the category: all of them when
			// no name is given, otherwise only those with the exact name.
			if(string.IsNullOrEmpty(forName))
			{
				return (from c in currentContents
					where c.CanHandleInteraction(forCategory)
					select c).ToArray();
			}
			
			return (from c in currentContents
				where c.Name == forName &&
					c.CanHandleInteraction(forCategory)
					select c).ToArray();
		}
		#endregion
	}
}
