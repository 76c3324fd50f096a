namespace Zenvoro.Content
{
	/// <summary>
	/// Content config_ QC ARD ataset.
	/// </summary>
	public interface IContentConfig_QCARDataset : IContentConfig
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the DataSetName.
		/// </summary>
		string DataSetName
		{
			get;
		}

		/// <summary>
		/// Gets the marker configs.
		/// </summary>
		/// <value>The marker configs.</value>
		IMarkerConfig[] MarkerConfigs
		{
			get;
		}

		/// <summary>
		/// The XML and DAT paths are given separately. Neither is derived from the other here.
		/// </summary>
		string XMLFilepath
		{
			get;
		}

		string DatFilepath
		{
			get;
		}
		#endregion
	}
}
