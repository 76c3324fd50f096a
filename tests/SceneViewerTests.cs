using System.Collections;
using NUnit.Framework;
using UnityEngine;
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
			yield return SwitchTo(VuforiaConfig(ARTrackingTests.Markers));
			Assert.IsInstanceOf<ISceneViewer_Vuforia>(switched);
			CollectionAssert.AreEqual(new[] { "stones" }, ARPQCARBridge.SharedInstance.TargetNames);
			bool? tracking = null;
			switched.TrackingSceneStateChangedEvent += (viewer, isTracking) => tracking = isTracking;
			yield return null;

			ARTrackingTests.Type("track stones");
			Assert.AreEqual(true, tracking);
			ITarget target = ARPQCARBridge.SharedInstance.CurrentModuleTarget;
			Assert.AreEqual("Scene1", target.RelevantContentName);
			ARTrackingTests.Type("lose stones");
			Assert.AreEqual(false, tracking);

			Assert.True(ARPQCARBridge.SharedController.ActivateTargetTriggerMode(target));
			Assert.AreEqual(true, tracking);
			Assert.True(ARPQCARBridge.SharedInstance.TargetIsInTriggerMode(target));
			Assert.True(ARPQCARBridge.SharedController.ResetTargetTrackingMode(target));
			Assert.AreEqual(false, tracking);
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
