using System.Collections.Generic;


namespace Zenvoro.Content.Cache
{
	/* A web request the download cache starts and polls: WWW, UniWeb or another client */
	public interface IDownloadCacheWebBridge
	{
		string Url { get; }
		bool Started { get; }
		bool IsDone { get; }
		string Error { get; }
		float Progress { get; }
		float UploadProgress { get; }
		int Size { get; }
		int BytesDownloaded { get; }
		string Text { get; }
		byte[] Bytes { get; }
		Dictionary<string, string> ResponseHeaders { get; }
		/// <summary>
		/// 304 is read as not modified and keeps the cached file.
		/// </summary>
		int StatusCode { get; }
		
		void Start( string url );
		/// <summary>
		/// postData may be null.
		/// </summary>
		void Start( string url, byte[] postData, Dictionary<string, string> headers );
	}
}
