/*
 * Vuforia viewer settings: the datasets to load, with their XML and DAT file paths, and a web-page
 * overlay with its URL.
 */
namespace Zenvoro.Content
{
	public interface IViewConfig_Vuforia : IViewConfig
	{
		#region === Get/Set Fields ===

		IContentConfig_QCARDataset[] DataSetConfigs
		{
			get;
		}

		IContentConfig_WebPage OverlayConfig
		{
			get;
		}

		string[] XMLFilepaths
		{
			get;
		}

		string[] DatFilepaths
		{
			get;
		}

		string OverlayURL
		{
			get;
		}
		#endregion
	}
}
