using UnityEngine;

namespace Zenvoro.Content
{
	/* The camera components of a StandardCamera viewer, as read from the manifest: an unset value keeps the default */

	public class TransformConfig : ITransformConfig
	{
		public Vector3? Position { get; set; }
		public Quaternion? Rotation { get; set; }
	} // End of TransformConfig

	public class CameraConfig : ICameraConfig
	{
		public bool? Orthographic { get; set; }
		public float? OrthographicSize { get; set; }
		public float? FOV { get; set; }
		public float? NearClip { get; set; }
		public float? FarClip { get; set; }
		public Color? BgColor { get; set; }
	} // End of CameraConfig

	public class GyroConfig : IGyroConfig
	{
		public bool? WorldRotation { get; set; }
		public bool? BearingOnly { get; set; }
		public float? Rate { get; set; }
		public bool? RateIsDegrees { get; set; }
		public bool? RespectInitialRotation { get; set; }
	} // End of GyroConfig

	public class CompassConfig : ICompassConfig
	{
		public Vector3? RotationAxis { get; set; }
		public bool? UseTrueHeading { get; set; }
		public bool? UseMagneticHeading { get; set; }
		public bool? UseGravityVector { get; set; }
		public float? UpdateStep { get; set; }
		public float? Rate { get; set; }
		public float? OffsetJumpAngle { get; set; }
	} // End of CompassConfig

	public class GyroCompassConfig : IGyroCompassConfig
	{
		public bool? WaitForIdle { get; set; }
		public float? CalculateOffsetDuration { get; set; }
		public float? OffsetRate { get; set; }
		public float? OffsetJumpAngle { get; set; }
		public float? IdleAngleThreshold { get; set; }
	} // End of GyroCompassConfig

	public class WebCamConfig : IWebCamConfig
	{
		public bool? AutoEnable { get; set; }
		public bool? FlipX { get; set; }
		public bool? FlipY { get; set; }
	} // End of WebCamConfig
} // End of namespace Zenvoro.Content
