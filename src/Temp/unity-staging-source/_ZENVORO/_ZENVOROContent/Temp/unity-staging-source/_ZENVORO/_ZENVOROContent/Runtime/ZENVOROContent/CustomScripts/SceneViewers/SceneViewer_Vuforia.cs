/*
 * Runs Vuforia as a scene viewer through four coroutine stages. InitOperation subscribes to
 * tracking and init events, starts Vuforia and polls each frame until it reports initialized or an
 * error, which it turns into a ViewerException; it then builds a background camera carrying
 * SimpleARCamIniter. LoadOperation loads every dataset named in the config, registers matching
 * targets with ARPQCARBridge and activates them, while UnloadOperation and UninitOperation undo
 * these steps. Trackable events from Vuforia are forwarded to the bridge, and the bridge's
 * tracking events come back to recompute isTracking, which raises the change event only when the
 * value flips.
 */
namespace Zenvoro.Content
{
	using UnityEngine;
	using System.Collections;
	using System.Collections.Generic;
	
	using eldalio.Misc;
	using eldalio.Modules;
	using Zenvoro.AR;
	using Zenvoro.AR.QCAR;
	using Zenvoro.Rendering;
	using Zenvoro.Content.ARP;
	
	[SceneViewerFactory(ViewType.Vuforia)]
	public class SceneViewer_Vuforia : SceneViewer, ISceneViewer_Vuforia
	{
		#region Members
		
		/// <summary>
		/// An array of currently active datasets
		/// Might not equal number of datasets currently loaded.
		/// </summary>
		private List<Vuforia.DataSet> activeDataSets;
		/// <summary>
		/// Local check to see if we're tracking an AR scene.
		/// </summary>
		private bool isTracking;
		/// <summary>
		/// Real time of the last successful autofocus trigger on Android.
		/// </summary>
		private float refocusTime;
		/// <summary>
		/// Set by the init error callback with any code other than success; it stays null until an
		/// error arrives, and the init wait loop polls it.
		/// </summary>
		private Vuforia.QCARUnity.InitError? initError;
		#endregion
		
		#region Public Properties
		
		/// <summary>
		/// Null when the assigned config is not an IViewConfig_Vuforia.
		/// </summary>
		public IViewConfig_Vuforia Config
		{
			get { return base.Config as IViewConfig_Vuforia; }
		}
		
		public override bool IsTrackingScene
		{
			get { return isTracking; }
		}
		
		#endregion		
		
		public override bool CanHandleConfig(IViewConfig config)
		{
			if(config is IViewConfig_Vuforia)
				return true;
			
			return false;
		}
		
		protected override void Update()
		{
			base.Update();
			
			// While nothing is tracked on Android, autofocus is triggered once more than 4 seconds
			// of real time have passed; refocusTime moves only on success, so a failed attempt is
			// retried the next frame.
			if(	Application.platform == RuntimePlatform.Android &&
				isTracking == false &&
				(Time.realtimeSinceStartup - refocusTime) > 4.0f &&
				AttemptToSetFocusMode(Vuforia.CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO) == true)
			{
				refocusTime = Time.realtimeSinceStartup;
			}
		}
		
		#region Module Operation
		
		protected override IEnumerator InitOperation (LoaderModuleProgressCB progressCB)
		{
			// Cleared before listeners are registered, so an error left from an earlier run cannot
			// end the wait below.
			initError = null;
			RegisterListeners();
			
			QCARHelper.AttemptToInitialise();
			
			// Yields once per frame with no timeout; the loop ends only on initialization or an
			// error callback.
			while(QCARHelper.Initialized == false && initError == null)
			{
				yield return false;
			}
			
			if(initError != null)
			{
				string msg;
				ViewerErrorCode errorCode;
				// Several init errors share one ViewerErrorCode: no camera access and an
				// unsupported device both report Init_CameraAccessDenied, just like a denied
				// camera.
				switch(initError.Value)
				{
				case Vuforia.QCARUnity.InitError.INIT_NETWORK_CONNECTION_REQUIRED:
				case Vuforia.QCARUnity.InitError.INIT_NO_NETWORK_CONNECTION:
					msg = "Network access required: " + initError.Value;
					errorCode = ViewerErrorCode.Init_NetworkNotFound;
					break;
				case Vuforia.QCARUnity.InitError.INIT_LICENSE_ERROR_INVALID_KEY:
				case Vuforia.QCARUnity.InitError.INIT_LICENSE_ERROR_KEY_EXPIRED:
					msg = "Invalid API key: " + initError.Value;;
					errorCode = ViewerErrorCode.Init_LicenceKeyInvalid;
					break;
				case Vuforia.QCARUnity.InitError.INIT_LICENSE_ERROR_MISSING_KEY:
					msg = "Missing API key: " + initError.Value;
					errorCode = ViewerErrorCode.Init_LicenceKeyMissing;
					break;
				case Vuforia.QCARUnity.InitError.INIT_NO_CAMERA_ACCESS:
				case Vuforia.QCARUnity.InitError.INIT_DEVICE_NOT_SUPPORTED:
					msg = "Unable to function on this device: " + initError.Value;
					errorCode = ViewerErrorCode.Init_CameraAccessDenied;
					break;
				case Vuforia.QCARUnity.InitError.INIT_CAMERA_ACCESS_DENIED:
					msg = "Camera access appears to be denied.";
					errorCode = ViewerErrorCode.Init_CameraAccessDenied;
					break;
				default:
					msg = "Unknown error occured: " + initError.Value;
					errorCode = ViewerErrorCode.Init_UnknownError;
					break;
				}
				
				throw new ViewerException(msg, errorCode);
			}
			
			// The background camera draws only the ReservedLayer_BG layer, clears depth but not
			// colour, and sits one depth step below the render camera so it draws first. The
			// render camera then drops that layer from its own mask; e.g. if the layer were 8, the
			// mask would be 256 and the render camera would lose bit 256.
			if(QCARHelper.ARCam != null)
			{
				Camera renderCamera = QCARHelper.ARCam;
				Camera vuforiaCamera = new GameObject("BGCam").AddComponent<Camera>();
				vuforiaCamera.gameObject.layer = LayerMask.NameToLayer("ReservedLayer_BG");
				vuforiaCamera.cullingMask = 1 << vuforiaCamera.gameObject.layer;
				vuforiaCamera.clearFlags = CameraClearFlags.Depth;
				vuforiaCamera.backgroundColor = new Color(0f, 0f, 0f, 1f);
				vuforiaCamera.transform.parent = renderCamera.transform;
				vuforiaCamera.depth = (renderCamera.depth - 1f);
				// set up culling to ignore vuforia camera
				renderCamera.cullingMask = (renderCamera.cullingMask & ~vuforiaCamera.cullingMask);
	
				// SimpleARCamIniter sits on the background camera, so its plane takes
				// ReservedLayer_BG and only that camera sees it.
				SimpleARCamIniter camIniter = vuforiaCamera.gameObject.AddComponent<SimpleARCamIniter>();
				camIniter.RenderCam = vuforiaCamera;
				camIniter.PlaneMaterial = new Material(Shader.Find("Unlit/Texture"));
				
				// The background camera gets a CameraEventBroadcaster only when such a display
				// exists.
				var ACDisplay = FindObjectOfType<belmevel.Internal.BelmevelCameraAccessDisplay>();
				if (ACDisplay != null) ACDisplay.SetBroadcaster(vuforiaCamera.gameObject.AddComponent<CameraEventBroadcaster>());
			}
				
			// Reached whether or not an AR camera was found.
			QCARHelper.SetState(true);
		}
		
		/// <summary>
		/// Runs without yielding and returns null instead of an enumerator; listeners are removed
		/// before Vuforia is stopped and destroyed.
		/// </summary>
		protected override IEnumerator UninitOperation (LoaderModuleProgressCB progressCB)
		{
			UnregisterListeners();
			QCARHelper.SetState(false);
			QCARHelper.AttemptToDestroy();
			
			activeDataSets = null;
			
			return null;
		}
		
		protected override IEnumerator LoadOperation(LoaderModuleProgressCB progressCB)
		{
			// Uses the base class config field; a missing config and a non-Vuforia config each
			// fail the load with their own error code.
			if(config == null)
				throw new ViewerException("No config found to load", ViewerErrorCode.Load_NoConfigProvided);
			
			IViewConfig_Vuforia customConfig = config as IViewConfig_Vuforia;
			if(customConfig == null)
				throw new ViewerException("Config does not appear to be of the correct type: " + config.Type, ViewerErrorCode.Load_InvalidConfig);
			
			IContentConfig_QCARDataset[] datasetConfigs = customConfig.DataSetConfigs;
			List<Vuforia.DataSet> loadedDatasets = new List<Vuforia.DataSet>();
			
			// The first pass loads every dataset, pumping each load op one step per frame; any
			// null entry or load error throws before any target is registered. Since every config
			// either adds one dataset or throws, loadedDatasets[i] lines up with datasetConfigs[i]
			// in the second pass.
			for(int i = 0; i < datasetConfigs.Length; i++)
			{
				if(datasetConfigs[i] == null)
				{
					throw new ViewerException("Failed to find a dataset in vuforia config.", ViewerErrorCode.Load_NoContentFound);
				}
				
				QCARDataSetLoadOp loadOp = new QCARDataSetLoadOp( datasetConfigs[i].XMLFilepath );
				while(!loadOp.IsDone)
				{
					loadOp.MoveNext();
					yield return false;
				}
				
				if(string.IsNullOrEmpty(loadOp.Error) == false)
				{
					throw new ViewerException("Failed to load dataset: " + datasetConfigs[i].DataSetName,
											ViewerErrorCode.Load_ContentInvalid, loadOp.Exception);
				}
				
				Vuforia.DataSet curDataSet = loadOp.LoadedDataSet;
	
				loadedDatasets.Add(curDataSet);
			}
			
			for(int i = 0; i < loadedDatasets.Count; i++)
			{
				Vuforia.DataSet curDataSet = loadedDatasets[i];
				
				// The second pass attaches ARModuleTrackableEventHandler to each dataset's
				// trackables, registers targets for trackables that match a marker config, renames
				// trackables to marker_ plus their name, and activates the dataset.
				DataSetHelper.SharedInstance.AddEventHandlers<ARModuleTrackableEventHandler>(curDataSet, true);
				Vuforia.TrackableBehaviour[] tbs = DataSetHelper.SharedInstance.GetTrackableBehavioursInDataSet(curDataSet);
				Target[] targetsToRegister = GenerateMatchingTargetsWithTrackables(tbs, datasetConfigs[i].MarkerConfigs);
				
				foreach(Target t in targetsToRegister)
				{
					ARPQCARBridge.SharedController.AddTarget(t);
				}
				
				// set names of trackables for debugging
				for(int tbi = 0; tbi < tbs.Length; tbi++)
					tbs[tbi].name = "marker_" + tbs[tbi].TrackableName;
				
				// Only datasets that activate are remembered, so unloading destroys just those; a
				// dataset that fails to activate keeps its registered targets until ClearTargets.
				if(DataSetHelper.SharedInstance.ActivateDataSet(curDataSet, false) == true)
				{
					if(activeDataSets == null)
						activeDataSets = new List<Vuforia.DataSet>();
					
					activeDataSets.Add(curDataSet);
				}
			}
		}
		
		protected override IEnumerator UnloadOperation(LoaderModuleProgressCB progressCB)
		{
			if(activeDataSets != null)
			{
				// RemoveAt(i--) keeps the index at 0 and drains the list from the front: with
				// three datasets, index 0 is destroyed and removed three times.
				for(int i = 0; i < activeDataSets.Count; i++)
				{
					DataSetHelper.SharedInstance.DestroyDataSet(activeDataSets[i], true);
					activeDataSets.RemoveAt(i--);
				}
				
				activeDataSets = null;
			}
			
			// Targets are cleared even when no dataset was active.
			ARPQCARBridge.SharedController.ClearTargets();
			
			return null;
		}
		
		#endregion
		
		#region Private Methods
		
		private void RegisterListeners()
		{
			// Unsubscribing first stops a repeated InitOperation from adding handlers twice;
			// removing a delegate that is not subscribed does nothing, and delegates made with new
			// from the same method and target compare equal.
			UnregisterListeners();
			
			ARPQCARBridge.SharedInstance.TrackingFoundEvent 			+= new TrackingDelegate(OnTrackingFoundEvent);
			ARPQCARBridge.SharedInstance.TrackingLostEvent 				+= new TrackingDelegate(OnTrackingLostEvent);

			ARPQCARBridge.SharedInstance.CurrentModuleTargetChangedEvent 	+= new TargetChangedDelegate(OnCurrentModuleConfigChangedEvent);

			ARPQCARBridge.SharedInstance.TrackingModeChangedEvent 		+= new TrackingModeChangedDelegate(OnTrackingModeChangedEvent);
			
			QCARHelper.InitializationError += OnQCARInitializationError;
			
			ARModuleTrackableEventHandler.Trackable_Found 				+= new ARModuleTrackableEventHandler.TrackingEvent(OnTrackable_Found);
			ARModuleTrackableEventHandler.Trackable_Lost 				+= new ARModuleTrackableEventHandler.TrackingEvent(OnTrackable_Lost);
		}
		
		private void UnregisterListeners()
		{
			ARPQCARBridge.SharedInstance.TrackingFoundEvent 			-= new TrackingDelegate(OnTrackingFoundEvent);
			ARPQCARBridge.SharedInstance.TrackingLostEvent 				-= new TrackingDelegate(OnTrackingLostEvent);

			ARPQCARBridge.SharedInstance.CurrentModuleTargetChangedEvent 	-= new TargetChangedDelegate(OnCurrentModuleConfigChangedEvent);

			ARPQCARBridge.SharedInstance.TrackingModeChangedEvent 		-= new TrackingModeChangedDelegate(OnTrackingModeChangedEvent);
			
			QCARHelper.InitializationError -= OnQCARInitializationError;
			
			ARModuleTrackableEventHandler.Trackable_Found 				-= new ARModuleTrackableEventHandler.TrackingEvent(OnTrackable_Found);
			ARModuleTrackableEventHandler.Trackable_Lost 				-= new ARModuleTrackableEventHandler.TrackingEvent(OnTrackable_Lost);
		}
		
		/// <summary>
		/// Vuforia callbacks are wrapped and passed to the bridge controller, which raises the
		/// bridge events handled below.
		/// </summary>
		private void OnTrackable_Found(Vuforia.TrackableBehaviour trackable)
		{
			ARPQCARBridge.SharedController.NotifyTrackingFound(new QCARTrackableBehaviourWrapper(trackable));
		}
		
		private void OnTrackable_Lost(Vuforia.TrackableBehaviour trackable)
		{
			ARPQCARBridge.SharedController.NotifyTrackingLost(new QCARTrackableBehaviourWrapper(trackable));
		}
				
		/// <summary>
		/// Each of the four bridge events only recomputes the tracking state from the bridge's
		/// current targets.
		/// </summary>
		private void OnTrackingFoundEvent(ITarget target, IARTrackable trackable)
		{
			SetIsTrackingScene();
		}
		
		private void OnTrackingLostEvent(ITarget target, IARTrackable trackable)
		{
			SetIsTrackingScene();
		}
		
		private void OnCurrentModuleConfigChangedEvent(ITarget newTarget, ITarget prevTarget)
		{
			SetIsTrackingScene();
		}
		
		private void OnTrackingModeChangedEvent(ITarget target)
		{
			SetIsTrackingScene();
		}
		
		private void SetIsTrackingScene()
		{
			SetIsTrackingScene(CalculateCurrentlyTracking());
		}
		
		/// <summary>
		/// Fires the change event only on a real transition, so repeated events with the same
		/// outcome raise nothing.
		/// </summary>
		private void SetIsTrackingScene(bool toVal)
		{
			if(isTracking != toVal)
			{
				isTracking = toVal;
				RaiseTrackingSceneStateChangedEvent(this, isTracking);
			}
		}
		
		/// <summary>
		/// Tracking needs a module target. A tracked target whose RelevantContentName differs from
		/// the module's gives false; with nothing tracked, the result is false only if the module's
		/// current rules deactivate on tracking lost. E.g. a module target whose rules do not
		/// deactivate still counts as tracking while nothing is tracked.
		/// </summary>
		private bool CalculateCurrentlyTracking()
		{
			ITarget moduleTarget = ARPQCARBridge.SharedInstance.CurrentModuleTarget;
			ITarget trackingTarget = ARPQCARBridge.SharedInstance.CurrentTrackingTarget;
			
			if(moduleTarget == null)
				return false;
			
			if(trackingTarget != null)
			{
				if(trackingTarget.RelevantContentName != moduleTarget.RelevantContentName)
					return false;
			}
			else
			{
				ITrackingRules curRules = moduleTarget.CurrentRules;
				if(curRules != null && curRules.DeactivateOnTrackingLost)
					return false;
			}
			
			return true;
		}
		
		private bool AttemptToSetFocusMode(Vuforia.CameraDevice.FocusMode desiredFocusModeSetting)
		{
			// False when no camera device exists or the device rejects the mode.
			if((Vuforia.CameraDevice.Instance != null) && 
				(Vuforia.CameraDevice.Instance.SetFocusMode(desiredFocusModeSetting))) 
			{
				return true;
			}
			return false;
		}
		
		private void OnQCARInitializationError(Vuforia.QCARUnity.InitError initError)
		{
			// INIT_SUCCESS comes through the same callback and is ignored, so it never ends the
			// init wait as an error.
			if(initError != Vuforia.QCARUnity.InitError.INIT_SUCCESS)
			{
				Debug.LogWarning("SceneViewer_Vuforia.OnQCARInitializationError: " + initError);
				this.initError = initError;
			}
		}
		
		/// <summary>
		/// Builds one Target per trackable from the first non-null marker config whose MarkerName
		/// equals its TrackableName. Trackables with no match are skipped, an ID already used is
		/// not added twice, and null arrays give an empty result. One TrackingRules object serves
		/// as both the default and current rules, and DisplayName falls back to MarkerName when
		/// empty.
		/// </summary>
		private static Target[] GenerateMatchingTargetsWithTrackables(Vuforia.TrackableBehaviour[] trackables, IMarkerConfig[] configsToCompare)
		{
			List<Target> foundTargets = new List<Target>();
			
			if(trackables != null && configsToCompare != null)
			{
				for(int i = 0; i < trackables.Length; i++)
				{
					Vuforia.TrackableBehaviour curTb = trackables[i];
					
					for(int ci = 0; ci < configsToCompare.Length; ci++)
					{
						IMarkerConfig curMarkerConfig = configsToCompare[ci];
						
						if(curMarkerConfig == null)
							continue;
						
						if(curMarkerConfig.MarkerName != curTb.TrackableName)
							continue;
						
						string id = curTb.Trackable.ID.ToString();					
						if(foundTargets.FindIndex((Target t) => { return t.ID == id; }) != -1)
							continue;
						
						// otherwise, add its target
						Target newTarget = new Target();
						newTarget.ID = id;
						newTarget.Name = curMarkerConfig.MarkerName;
						newTarget.DisplayName = string.IsNullOrEmpty(curMarkerConfig.DisplayName) ? curMarkerConfig.MarkerName : curMarkerConfig.DisplayName;
						newTarget.RelevantContentName = curMarkerConfig.RelevantARPName;
						TrackingRules rules = new TrackingRules();
						rules.CanBeReplacedByOtherModule = curMarkerConfig.CanBeReplacedByOtherModule;
						rules.DeactivateOnTrackingLost = curMarkerConfig.DeactivateOnTrackingLost;
						newTarget.DefaultRules = rules;
						newTarget.CurrentRules = rules;
						
						foundTargets.Add(newTarget);
						
						break;
					}
				}
			}
			
			return foundTargets.ToArray();
		}
		
		#endregion
	}
}
