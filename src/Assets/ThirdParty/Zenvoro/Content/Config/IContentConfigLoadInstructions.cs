namespace Zenvoro.Content
{
	/// <summary>
	/// Content config load instructions.
	/// </summary>
	public interface IContentConfigLoadInstructions
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets a value indicating whether this instance can auto load.
		/// </summary>
		/// <value><c>true</c> if this instance can auto load; otherwise, <c>false</c>.</value>
		bool? AutoLoad
		{
			// Nullable, so "not specified" is distinct from false. A reader has to choose its own
			// default for null.
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be activated after load.
		/// </summary>
		/// <value><c>true</c> if this instance can activate after load; otherwise, <c>false</c>.</value>
		bool? ActivateAfterLoad
		{
			// Nullable in the same way as AutoLoad.
			get;
		}

		/// <summary>
		/// Gets the maximum number instances to load of content instigated by the particular config,
		/// if null - any amount of times this config will be triggered, load will be called.
		/// </summary>
		/// <value>The max number.</value>
		int? MaxNum
		{
			// Zero is not null, so a value of 0 is a cap, not "unlimited".
			get;
		}
		#endregion
	}
}
