namespace belmevel.Internal
{
	/// <summary>The dlStatus of a finished channel or scene download: whether a newer version was there and fetched.</summary>
	public enum BelmevelDownloadStatus
	{
		Unavailable = 0,
		Available = 1
	}
}
