namespace Zenvoro.Content
{
	/// <summary>
	/// Content config_ analytics.
	/// </summary>
	public interface IContentConfig_Analytics : IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the tracking ID.
		/// </summary>
		/// <value>The tracking ID.</value>
		string TrackingID
		{
			get;
		}

		/// <summary>
		/// Gets the URL.
		/// </summary>
		/// <value>The URL.</value>
		string URL
		{
			// Separate from the inherited Url, which differs only in letter case. Both are visible
			// on this interface.
			get;
		}
		#endregion
	}
}
