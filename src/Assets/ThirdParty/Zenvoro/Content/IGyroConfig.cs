namespace Zenvoro.Content
{
	/// <summary>
	/// Gyro config.
	/// </summary>
	public interface IGyroConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets a value indicating whether [world rotation].
		/// </summary>
		/// <value><c>true</c> if [world rotation]; otherwise, <c>false</c>.</value>
		bool? WorldRotation
		{
			get;
		}

		bool? BearingOnly
		{
			get;
		}

		float? Rate
		{
			get;
		}

		/// <summary>
		/// Says which unit Rate is in. When it is null, the unit is not stated here.
		/// </summary>
		bool? RateIsDegrees
		{
			get;
		}

		bool? RespectInitialRotation
		{
			get;
		}
		#endregion
	}
}
