/*
 * Adds five tuning values to a component config. Each one is nullable, so an absent value stays
 * distinct from false or zero.
 */
namespace Zenvoro.Content
{
	/// <summary>
	/// Gyro compass config.
	/// </summary>
	public interface IGyroCompassConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		bool? WaitForIdle
		{
			get;
		}

		float? CalculateOffsetDuration
		{
			get;
		}

		float? OffsetRate
		{
			get;
		}

		float? OffsetJumpAngle
		{
			get;
		}

		float? IdleAngleThreshold
		{
			get;
		}
		#endregion
	}
}
