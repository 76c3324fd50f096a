/*
 * Adapts a UnityEngine.WWW request to the IDownloadCacheWebBridge interface, passing each property
 * through and returning null, 0 or -1 while no request exists. A bridge holds one request: Start
 * creates it only when none exists, so later Start calls are ignored. StatusCode parses the code
 * from a Status response header, found without regard to case.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenvoro.Content.Cache
{
	/* Service to bridge WWW to abstracted implementation */
	public class WWWBridge : IDownloadCacheWebBridge
	{
		private UnityEngine.WWW www;

		public WWWBridge () : this (null)
		{

		}

		public WWWBridge (UnityEngine.WWW www)
		{
			// A request passed in here counts as started, so neither Start overload will replace
			// it.
			this.www = www;
		}

		/// <summary>
		/// URL of this request.
		/// </summary>
		public string Url {
			get {
				return www == null ? null : www.url;
			}
		}

		/* Has the start sequence been called and is ready to be pumped */
		public bool Started { get { return www != null; } }

		/* Is the operation been completed? Done could mean either succeeded, or failed */
		public bool IsDone { get { return www != null && www.isDone; } }

		public string Error {
			get {
				return www == null ? null : www.error;
			}
		}

		public float Progress {
			get {
				return www == null ? 0f : www.progress;
			}
		}

		public float UploadProgress {
			get {
				return www == null ? 0f : www.uploadProgress;
			}
		}

		public int Size {
			get {
				return www == null ? 0 : www.size;
			}
		}

		public int BytesDownloaded {
			get {
				return www == null ? 0 : www.bytesDownloaded;
			}
		}

		public string Text {
			get {
				return www == null ? null : www.text;
			}
		}

		public byte[] Bytes {
			get {
				return www == null ? null : www.bytes;
			}
		}

		public Dictionary<string, string> ResponseHeaders {
			get {
				return www == null ? null : www.responseHeaders;
			}
		}

		public int StatusCode {
			get { 
				if (www == null) {
					return -1;
				}
				Dictionary<string, string> headers = www.responseHeaders;
				if (headers == null) {
					return -1;
				}
				string statusRes; 
				if (TryGetValueCaseInsensitive (headers, out statusRes, "Status")) {
					// The status line is split on spaces and its second token parsed, so HTTP/1.1
					// 404 Not Found gives 404. A line with one token, or with a non-numeric second
					// token, gives -1.
					string[] parts = statusRes.Split (new string[] {" "}, System.StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 1) {
						int statusCode = 0;
						if (int.TryParse (parts [1], out statusCode)) {
							return statusCode;
						}
					}
				}
				return -1;
			}
		}

		public void Start (string url)
		{
			if (www == null) {
				www = new UnityEngine.WWW (url);
			}
		}

		public void Start (string url, byte[] postData, Dictionary<string, string> headers)
		{
			if (www == null) {
				www = new UnityEngine.WWW (url, postData, headers);
			}
		}

		private bool TryGetValueCaseInsensitive<TValue> (IDictionary<string, TValue> fromDic, out TValue val, string key)
		{
			if (fromDic == null) {
				val = default(TValue);
				return false;
			} else if (key == null) {
				try {
					fromDic.TryGetValue (key, out val);
					return true;
				} catch {
					val = default(TValue);
					return false;
				}
			} else {
				try {
					// First throws when no key matches, and the catch turns that into false with a
					// default value. If several keys differ only in case, the first in enumeration
					// order wins.
					KeyValuePair<string, TValue> kp = fromDic.First (delegate(KeyValuePair<string, TValue> kp_search) {
						return kp_search.Key != null && kp_search.Key.ToLower () == key.ToLower ();
					});
					val = kp.Value;
					return true;
				} catch {
					val = default(TValue);
					return false;
				}
			}
		}
	}
}
