using System.Collections;
using System.IO;
using belmevel.Internal;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Coherent;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class SceneViewerTests
	{
		private SceneViewerManager manager;
		private ISceneViewer switched;
		private ViewerErrorCode? failed;
		private RuntimePlatform platform;

		[QnDSetup]
		public void Setup()
		{
			platform = Engine.Platform;
			manager = new GameObject("Viewers").AddComponent<SceneViewerManager>();
			manager.ViewerSwitchedEvent += (viewer) => switched = viewer;
			manager.ViewerSwitchFailedEvent += (viewer, error, msg) => failed = error;
		}

		[QnDTearDown]
		public void TearDown()
		{
			ConsoleInput.Output = null;
			Engine.Platform = platform;
			manager.ResetViewers();
			Engine.StepUntil(() => !manager.IsSwitchingViewer, 5f);
		}

		private IEnumerator SwitchTo(IViewConfig config)
		{
			Assert.True(manager.SwitchAndLoadViewer(config));
			while (manager.IsSwitchingViewer)
			{
				yield return null;
			}
		}

		private static ViewConfig_Vuforia VuforiaConfig(string xmlPath)
		{
			MarkerConfig stones = new MarkerConfig();
			stones.MarkerName = "stones";
			stones.RelevantARPName = "Scene1";
			ContentConfig_QCARDataset dataSet = new ContentConfig_QCARDataset(new ContentConfig("Markers", xmlPath));
			dataSet.MarkerConfigs = new IMarkerConfig[] { stones };
			ViewConfig_Vuforia config = new ViewConfig_Vuforia();
			config.Name = "AR";
			config.AddConfig(dataSet);
			return config;
		}

		[QnDTest]
		public IEnumerator VuforiaViewerTracksTheSceneOfItsTargets()
		{
			ARPUnpackOp op = ARPUnpackOp.ParseOpForUnpackedARP(ARPAppInfo.SupportAll, Application.dataPath + "/Tests/Zenvoro/Data/I/ARP/marker");
			while (op.MoveNext()) {}
			yield return SwitchTo(op.UnpackedManifest.GetAllViewConfigs()[0]);
			Assert.IsInstanceOf<ISceneViewer_Vuforia>(switched);
			CollectionAssert.AreEqual(new[] { "stones" }, ARPQCARBridge.SharedInstance.TargetNames);
			bool? tracking = null;
			switched.TrackingSceneStateChangedEvent += (viewer, isTracking) => tracking = isTracking;
			yield return null;

			ARTrackingTests.Type("track stones");
			Assert.AreEqual(true, tracking);
			ITarget target = ARPQCARBridge.SharedInstance.CurrentModuleTarget;
			Assert.AreEqual("marker", target.RelevantContentName);
			ARTrackingTests.Type("lose stones");
			Assert.AreEqual(false, tracking);

			Assert.True(ARPQCARBridge.SharedController.ActivateTargetTriggerMode(target));
			Assert.AreEqual(true, tracking);
			Assert.True(ARPQCARBridge.SharedInstance.TargetIsInTriggerMode(target));
			Assert.True(ARPQCARBridge.SharedController.ResetTargetTrackingMode(target));
			Assert.AreEqual(false, tracking);
		}

		[QnDTest]
		public IEnumerator StandardCameraMovesOnRequestAndReportsItsBearing()
		{
			StringWriter page = new StringWriter();
			ConsoleInput.Output = page;
			PlayerPrefs.SetString("CoherentUIResources", "../uiresources");
			CoherentUIView view = new GameObject("PlatformView", typeof(Camera), typeof(CoherentUIView)).GetComponent<CoherentUIView>();
			view.Page = "coui://uiresources/platform.html";
			ARPCoherentControllerManager.SetCoherentBridge(CoherentBridgeManager.BridgeFor(view));
			while (!page.ToString().Contains("FinishLoad"))
			{
				yield return null;
			}
			ConsoleInput.Type("DocumentReady");
			new GameObject("JSMessageBridge").AddComponent<JSMessageBridgeBehaviour>();

			TransformConfig transform = new TransformConfig();
			transform.Position = new Vector3(0f, 1.5f, 0f);
			ViewConfig_StandardCamera config = new ViewConfig_StandardCamera();
			config.Name = "Cam";
			config.ShouldGenerateCamera = true;
			config.ComponentConfigs = new IComponentConfig[] { transform, new CompassConfig() };
			yield return SwitchTo(config);
			Assert.IsInstanceOf<ISceneViewer_StandardCamera>(switched);

			ConsoleInput.Type("compass 45");
			ConsoleInput.Type("InteractionReqP2 Cam Viewer SetCameraPosition 3 4");
			while (!page.ToString().Contains("\"Viewer_Bearing\":45"))
			{
				yield return null;
			}
			Assert.AreEqual(new Vector3(3f, 1.5f, 4f), GameObject.Find("SceneViewer_StandardCamera-Cam").transform.position);
		}

		[QnDTest]
		public IEnumerator MissingDataSetFailsTheSwitchWithItsLoadError()
		{
			yield return SwitchTo(VuforiaConfig(ARTrackingTests.Markers + ".missing"));
			Assert.AreEqual(ViewerErrorCode.Load_ContentInvalid, failed);
		}

		[QnDTest]
		public IEnumerator VuforiaInitErrorFailsTheSwitch()
		{
			Engine.Platform = RuntimePlatform.LinuxPlayer;
			yield return SwitchTo(VuforiaConfig(ARTrackingTests.Markers));
			Assert.AreEqual(ViewerErrorCode.Init_CameraAccessDenied, failed);
		}
	}
}
