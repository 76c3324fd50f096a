// The camera rig of the standard camera viewer: gyro, compass and their drift correction, webcam.
using System.Collections;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;

namespace eldalio.Tests
{
	[QnDTestFixture]
	public class MotionTests
	{
		[QnDTest]
		public IEnumerator GyroCompassCameraTurnsToTheCompassBearing()
		{
			GyroCompassConfig gyroCompass = new GyroCompassConfig();
			// Idle waiting and offset smoothing are turned off so the bearing can reach the
			// compass reading within the three frames below.
			gyroCompass.WaitForIdle = false;
			gyroCompass.OffsetRate = 0f;
			gyroCompass.CalculateOffsetDuration = 0f;
			ICameraBridge cam = CameraBridgeFactory.CameraForComponentConfigs("Cam", null, new GyroConfig(), new CompassConfig(), gyroCompass, new WebCamConfig());
			ICamRotationController rotation = cam.GetController<ICamRotationController>();
			// One frame lets the camera rig's components start before any device input arrives.
			yield return null;

			// Device lines are typed as if from the sensors: a gyro attitude, then a compass
			// reading of 120.
			ARTrackingTests.Type("gyro 90 30 0");
			ARTrackingTests.Type("compass 120");
			for (int i = 0; i < 3; i++)
			{
				yield return null;
			}
			// The bearing must follow the compass, within 0.01 degrees.
			Assert.AreEqual(120f, rotation.Bearing, 0.01f);

			IWebCamController webCam = cam.GetController<IWebCamController>();
			Assert.True(webCam.Enabled);
			webCam.Enabled = false;
			Assert.False(webCam.Enabled);
		}
	}
}
