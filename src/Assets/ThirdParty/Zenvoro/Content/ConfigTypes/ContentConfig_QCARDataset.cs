namespace Zenvoro.Content
{
	/* A Vuforia dataset: its Path is the dataset's XML file, the DAT file lies beside it */
	public class ContentConfig_QCARDataset : ContentConfig, IContentConfig_QCARDataset
	{
		public ContentConfig_QCARDataset(ContentConfig from) : base(from, ContentType.QCARDataset)
		{
		} // End of ContentConfig_QCARDataset.ContentConfig_QCARDataset

		public string DataSetName { get; set; }
		public IMarkerConfig[] MarkerConfigs { get; set; }
		public string XMLFilepath { get { return FullFilePath; } }
		public string DatFilepath { get { return System.IO.Path.ChangeExtension(FullFilePath, ".dat"); } }
	} // End of ContentConfig_QCARDataset
} // End of namespace Zenvoro.Content
