/*
 * Adapts a single HTTP.Request to the IDownloadCacheWebBridge interface, so download-cache code
 * can read status, progress, text, bytes and headers without touching the request type. The
 * request is either handed to the constructor or created on the first Start call. Until a request
 * exists, every property returns a neutral value. UseCache and UsePost are only read while Start
 * builds the request.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zenvoro.Content;
using Zenvoro.Misc;

namespace Zenvoro.Content.Cache
{
	public class UniWebBridge : IDownloadCacheWebBridge
	{
        /// <summary>
        /// Only read when Start creates the request, where it is passed to the HTTP.Request
        /// constructor as its cache flag, so it must be set before calling Start.
        /// </summary>
        public bool UseCache = false;
        /// <summary>
        /// Chooses POST over GET through RequestMethod; like UseCache, it only has an effect if it
        /// is set before Start creates the request.
        /// </summary>
        public bool UsePost = false;
        /// <summary>
        /// Null until it is supplied to the constructor or created by Start; each property below
        /// checks it and returns null, 0, empty text or -1 while it is null.
        /// </summary>
        private HTTP.Request request = null;

        public UniWebBridge()
            : this(null)
        { }
        public UniWebBridge(HTTP.Request request)
        {
            this.request = request;
        }

        private string RequestMethod { get { return (!UsePost) ? "GET" : "POST"; } }

        private HTTP.Response RequestResponse
        {
            get { return (request == null) ? null : request.response; }
        }

        public string Url { get { return (request == null) ? null : request.uri.AbsoluteUri; } }
        public bool Started { get { return request != null; } }
        public bool IsDone { get { return request != null && request.isDone; } }
        public string Error { get { return (request == null) ? null : ((request.exception == null) ? null : request.exception.Message); } }
        public float Progress { get { return (request == null) ? 0.0f : request.Progress; } }
        public float UploadProgress { get { return (request == null) ? 0.0f : request.UploadProgress; } }
        public int Size { get { return 0; } }
        public int BytesDownloaded { get { return (request == null) ? 0 : (int)(request.Progress * Size); } }
        public string Text { get { return (RequestResponse == null) ? string.Empty : RequestResponse.Text; } }
        public byte[] Bytes { get { return (RequestResponse == null) ? null : RequestResponse.Bytes; } }
        /// <summary>
        /// Builds a new dictionary on every read, one entry per key with the value headers.Get
        /// returns for it; returns null when there is no response yet or the response has no header
        /// collection.
        /// </summary>
        public Dictionary<string, string> ResponseHeaders
        {
            get
            {
                if (RequestResponse == null)
                {
                    return null;
                }
                var headers = RequestResponse.headers;
                if (headers == null)
                {
                    return null;
                }

                var dic = new Dictionary<string, string>();
                foreach (var headerKey in headers.Keys)
                {
                    dic[headerKey] = headers.Get(headerKey);
                }
                return dic;
            }
        }
        public int StatusCode { get { return (RequestResponse == null) ? (-1) : RequestResponse.status; } }

        public void Start(string url)
        {
            Start(url, null, null);
        }
        /// <summary>
        /// Does nothing once a request exists, including one passed to the constructor, so a bridge
        /// sends at most one request of its own. postData is assigned even for GET, and every
        /// header pair is set on the request before Send.
        /// </summary>
        public void Start(string url, byte[] postData, Dictionary<string, string> headers)
        {
            if (request == null)
            {
                request = new HTTP.Request(RequestMethod, url, UseCache);
                request.Bytes = postData;
                if (headers != null)
                {
                    foreach (var kp in headers)
                    {
                        request.headers.Set(kp.Key, kp.Value);
                    }
                }
                request.Send();
            }
        }
        
        /// <summary>
        /// Matches keys by comparing their lowercased forms and takes the first pair that matches,
        /// so when keys differ only in case the one earliest in enumeration order wins. First
        /// throws when nothing matches, and the catch turns that into false with a default value.
        /// </summary>
        private bool TryGetValueCaseInsensitive<TValue>(IDictionary<string, TValue> fromDic, out TValue val, string key)
        {
            if (fromDic == null)
            {
                val = default(TValue);
                return false;
            }

            if (key == null)
            {
                try
                {
                    fromDic.TryGetValue(key, out val);
                    return true;
                }
                catch
                {
                    val = default(TValue);
                    return false;
                }
            }

            try
            {
                var kp = fromDic.First(p => p.Key != null && p.Key.ToLower() == key.ToLower());
                val = kp.Value;
                return true;
            }
            catch
            {
                val = default(TValue);
                return false;
            }
        }
	}
}
