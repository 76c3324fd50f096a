namespace belmevel.Internal
{
	/// <summary>
	/// The dlStatus of the sync manager's download-completed events: Available when new files came down.
	/// </summary>
	public enum BelmevelDownloadStatus
	{
		UpToDate = 0,
		Available = 1
	}
}
