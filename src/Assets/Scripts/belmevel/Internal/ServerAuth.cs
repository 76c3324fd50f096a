/*
 * Holds the server address, API token, URL segments and unlock code, and rebuilds the page list
 * and channel list request URLs from them on every read. Changing the unlock code raises an event.
 */
using System;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	public class ServerAuth : IServerAuth, IServerAuthController
	{
		/// <summary>
		/// A null or empty format drops the data_format parameter from both URLs.
		/// </summary>
		public string FormatParam = ARPDownloadHelper.JsonFormatOption;

		private string unlockCode;

		public ServerAuth()
		{
			ServerURL = ARPDownloadHelper.ARPDefaultServerURL;
			ApiToken = ARPDownloadHelper.ARPDefaultApiToken;
			PageListURLSegment = ARPDownloadHelper.ARPDefaultPageListURLSegment;
			ChannelListURLSegment = ARPDownloadHelper.ARPDefaultChannelListURLSegement;
			Platform = string.Empty;
			UnlockCode = ARPDownloadHelper.ARPDefaultUnlockCode;
		}

		#region IServerAuthDetails implementation

		string IServerAuth.PageListRequestURL { get { return GeneratePageListRequestURL(); } }

		string IServerAuth.ChannelListURL { get { return GenerateChannelListRequestURL(); } }

		string IServerAuth.UnlockCode { get { return UnlockCode; } }
		
		#endregion

		#region IServerAuthConfig implementation
		
		public event IServerAuthDelegate UnlockCodeChangedEvent;

		public string ServerURL { get; set; }

		public string PageListURLSegment { get; set; }

		public string ChannelListURLSegment { get; set; }

		public string ApiToken { get; set; }

		public string Platform { get; set; }

		/// <summary>
		/// The getter never returns null, which keeps Uri.EscapeDataString in the channel URL from
		/// throwing. The setter treats null and empty as equal, so null to "" raises nothing, while
		/// "" to "ABC" raises UnlockCodeChangedEvent once.
		/// </summary>
		public string UnlockCode
		{
			get
			{
				if (unlockCode == null)
				{
					return string.Empty;
				}
				return unlockCode;
			}
			set
			{
				if (unlockCode == value)
				{
					return;
				}
				if (string.IsNullOrEmpty(unlockCode) && string.IsNullOrEmpty(value))
				{
					// both empty strings
					return;
				}
				unlockCode = value;
				RaiseUnlockCodeChangedEvent(this);
			}
		}

		#endregion

		private void RaiseUnlockCodeChangedEvent(IServerAuth auth)
		{
			if (UnlockCodeChangedEvent != null)
			{
				UnlockCodeChangedEvent(auth);
			}
		}

		private string GeneratePageListRequestURL()
		{
			// CombineUrl joins the two parts with one slash, so "host/" and "/pages" give
			// "host/pages"; if either side is empty, the other is returned unchanged.
			string url = CombineUrl(ServerURL, PageListURLSegment);
			string paramStr = string.Empty;
			var auth = this as IServerAuth;
			var token = auth.ApiToken;
      var format = FormatParam;
			var paramFormat = "{0}={1}";
			// Each present parameter is appended with a trailing "&", giving for example
			// "api_token=T&data_format=F&" before AppendParams and MergeStandardParams take it.
			paramStr += (string.IsNullOrEmpty(token) ? string.Empty : string.Format(paramFormat, "api_token", token) + "&");
			paramStr += (string.IsNullOrEmpty(format) ? string.Empty : string.Format(paramFormat, "data_format", format) + "&");
			paramStr += string.Empty;
			var fullUrl = ARPDownloadHelper.AppendParams(url, paramStr);
			fullUrl = ARPDownloadHelper.MergeStandardParams(fullUrl);
			return fullUrl;
		}

		private string GenerateChannelListRequestURL()
		{
			// Unlike the page list URL, this URL carries the unlock code, escaped so that reserved
			// characters survive in the query string.
			string url = CombineUrl(ServerURL, ChannelListURLSegment);
			string paramStr = string.Empty;
			var auth = this as IServerAuth;
			var token = auth.ApiToken;
			var unlockCode = Uri.EscapeDataString(auth.UnlockCode);
      var format = FormatParam;
			var paramFormat = "{0}={1}";
			paramStr += (string.IsNullOrEmpty(token) ? string.Empty : string.Format(paramFormat, "api_token", token) + "&");
			paramStr += (string.IsNullOrEmpty(unlockCode) ? string.Empty : string.Format(paramFormat, "unlock_code", unlockCode) + "&");
			paramStr += (string.IsNullOrEmpty(format) ? string.Empty : string.Format(paramFormat, "data_format", format) + "&");
			paramStr += string.Empty;
			var fullUrl = ARPDownloadHelper.AppendParams(url, paramStr);
			fullUrl = ARPDownloadHelper.MergeStandardParams(fullUrl);
			return fullUrl;
		}

		private static string CombineUrl(string url1, string url2)
		{
			if (string.IsNullOrEmpty(url1))
			{
				return url2;
			}
			if (string.IsNullOrEmpty(url2))
			{
				return url1;
			}
			return string.Format("{0}/{1}", url1.TrimEnd('/'), url2.TrimStart('/'));
		}
		
	}
}
