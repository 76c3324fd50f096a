/*
 * Fetches the channel list from the auth config's ChannelListURL and turns the JSON reply into
 * ChannelCacheInfo records. The coroutine polls a text request and sets ErrorCode to the kind of
 * any failure before throwing. Only on success does it set None and ChannelData. Parsing works
 * top-down: a channel may hold scenes and a manifest, a manifest holds file entries, and the
 * static helpers below parse each level, dropping any record that lacks an ID. In the legacy
 * format, a record without a manifest gets a built override manifest that wraps its single zip
 * url.
 */
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using eldalio.Operations;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace belmevel.Internal
{
	public class ChannelListRequestOp : SimpleOperation<IChannelListRequestOp>, IChannelListRequestOp
	{
		private IServerAuth authDetails;

		/// <summary>
		/// UnlockCode is taken from the auth details now and later copied onto legacy channels that
		/// carry none; null auth gives an empty code.
		/// </summary>
		public ChannelListRequestOp(IServerAuth authDetails)
		{
			ErrorCode = ChannelListRequestErrorType.Unknown;

			this.authDetails = authDetails;
			if(this.authDetails != null) { UnlockCode = this.authDetails.UnlockCode; }
			else { UnlockCode = string.Empty; }

			// This only builds the iterator; the auth check and the request run when the operation
			// is first advanced.
			curOp = RequestPageDataLogic();
		}

		public string UnlockCode { get; private set; }

		public IChannelCacheInfo[] ChannelData { get; private set; }

		public ChannelListRequestErrorType ErrorCode { get; private set; }

		#region Request

		private IEnumerator RequestPageDataLogic()
		{
			if(authDetails == null) { ErrorCode = ChannelListRequestErrorType.Unknown; throw new Exception("Failed to request channel list: no auth config provided."); }

			TextRequestOp tOp = ARPDownloadHelper.CreateTextRequestOp(authDetails.ChannelListURL, true);
			// Each step of the text request is copied into this operation's progress and yields
			// once.
			while(tOp.MoveNext()) { curProgress = tOp.Progress; yield return false; }
			// Failures map to codes in this order: request error, empty body, parse exception,
			// then no usable channels after parsing.
			if(!string.IsNullOrEmpty(tOp.Error)) { ErrorCode = ChannelListRequestErrorType.Request; throw new Exception("Failed to request channel list: " + tOp.Error); }
			if(string.IsNullOrEmpty(tOp.ResponseText)) { ErrorCode = ChannelListRequestErrorType.NoData; throw new Exception("Failed to request channel list: no data appears to have been returned by the server."); }
			ChannelCacheInfo[] parsedChannels;
			try { parsedChannels = ParseServerResponse(tOp.ResponseText); }
			catch(Exception e) { ErrorCode = ChannelListRequestErrorType.ParseFail; throw new Exception("Failed to parse provided data: " + e.Message, e); }
			if(parsedChannels == null || parsedChannels.Length == 0) { ErrorCode = ChannelListRequestErrorType.NoData; throw new Exception("Failed to parse provided data: " + tOp.ResponseText); }

			// None is set just before ChannelData, so a non-null ChannelData always comes with
			// None.
			ErrorCode = ChannelListRequestErrorType.None;
			ChannelData = parsedChannels;
		}

		private ChannelCacheInfo[] ParseServerResponse(string response)
		{
			if(string.IsNullOrEmpty(response)) { return null; }
			JSONObject json = new JSONObject(response);
			if(json.IsNull) { return null; }

			List<ChannelCacheInfo> channels = new List<ChannelCacheInfo>();
			// Legacy is judged from the raw text: any "manifest": key anywhere, even nested, makes
			// the whole reply non-legacy, which the channel parser rejects with
			// NotImplementedException, reported as ParseFail.
			bool legacy = !response.Contains("\"manifest\":");
			// A top-level array yields one channel per element, skipping nulls; a single object
			// yields at most one.
			if(json.IsArray)
			{
				for(int i=0; i<json.Count; i++)
				{
					ChannelCacheInfo fromJSONObject = ChannelCacheInfoFromJSON(json[i], legacy);
					if(fromJSONObject == null) { continue; }
					channels.Add(fromJSONObject);
				}
			}
			else
			{
				ChannelCacheInfo fromJSONObject = ChannelCacheInfoFromJSON(json, legacy);
				if(fromJSONObject != null) { channels.Add(fromJSONObject); }
			}
		
			channels.ForEach(cb_channel =>
			{
				// Only legacy replies are patched; a channel's own unlock_code is kept.
				if(legacy && cb_channel.UnlockCode == null) { cb_channel.UnlockCode = this.UnlockCode; }
			});
			// An empty list becomes null, which the caller reports as NoData.
			return (channels.Count > 0) ? channels.ToArray() : null;
		}

		/// <summary>
		/// Always throws NotImplementedException, because the non-legacy check runs before the null
		/// check.
		/// </summary>
		public static ChannelCacheInfo ChannelCacheInfoFromJSON(JSONObject json)
		{
			return ChannelCacheInfoFromJSON(json, false);
		}

		public static ChannelCacheInfo ChannelCacheInfoFromJSON_Legacy(JSONObject json)
		{
			return ChannelCacheInfoFromJSON(json, true);
		}

		/// <summary>
		/// Field reads ignore missing or mistyped values, so a record can come back partly filled
		/// as long as it has an ID.
		/// </summary>
		private static ChannelCacheInfo ChannelCacheInfoFromJSON(JSONObject json, bool legacy)
		{
			if(!legacy) { throw new NotImplementedException("Cannot currently handle non-legacy requests (waiting on cms discussions and implementation"); }
			if(json == null || json.IsNull) { return null; }
			ChannelCacheInfo value = new ChannelCacheInfo();

			JSONObject field;
			// A present bundle_id wins over id; if bundle_id is not a string, ID stays unset and
			// id is not read.
			if((field = json.GetField("bundle_id")) != null || (field = json.GetField("id")) != null) { if(field.IsString) { value.ID = field.str; } }
			if((field = json.GetField("name")) != null) { if(field.IsString) { value.Name = field.str; } }
			if((field = json.GetField("unlock_code")) != null) { if(field.IsString) { value.UnlockCode = field.str; } }
			if((field = json.GetField("version")) != null) { if(field.IsString) { MajMinBuildInfo version; if(MajMinBuildInfo.TryParse(field.str, out version)) { value.Version = version; } } }
			// A time without an offset is parsed as local and converted to UTC; values that fail
			// to parse are left unset.
			if((field = json.GetField("last_modified")) != null) { if(field.IsString) { DateTime lastMod; if(DateTime.TryParse(field.str, out lastMod)) { value.LastModifiedTime = lastMod.ToUniversalTime(); } } }
			if((field = json.GetField("manifest")) != null) { if(field.IsObject) { value.Manifest = ManifestCacheInfoFromJSON(field); } }
			// Scenes stays unset when the field is not an array or when no element parses.
			if((field = json.GetField("scenes")) != null)
			{
				List<SceneCacheInfo> scenes = new List<SceneCacheInfo>();
				if(field.IsArray)
				{
					for(int i=0; i<field.Count; i++)
					{
						SceneCacheInfo fromJSON = SceneCacheInfoFromJSON(field[i], legacy);
						if(fromJSON != null) { scenes.Add(fromJSON); }
					}
				}
				if(scenes.Count > 0) { value.Scenes = scenes.ToArray(); }
			}

			// legacy specifics
			if(value.Manifest == null)
			{
				if(legacy)
				{
					// In the legacy format, the 'override' came in as a specific file, which we can
					// convert into a manifest to make our lives easier.
					ManifestCacheInfo manifest = new ManifestCacheInfo();
					// For example, channel ID abc gives manifest and file ID override.g.abc; a
					// null ID still builds this, but the record is rejected below.
					manifest.ID = "override.g." + value.ID;
					manifest.IsOverride = true;
					manifest.LastModifiedTime = value.LastModifiedTime;
					ARPFileCacheInfo file = new ARPFileCacheInfo();
					file.ID = manifest.ID;
					file.ItemType = ARPFileDBEntryType.Zip;
					// A legacy channel with neither a manifest nor a url is dropped entirely.
					if((field = json.GetField("url")) == null) { return null; }
					file.Url = field.str;
					file.LastModifiedTime = value.LastModifiedTime;
					manifest.Files = new IARPFileCacheInfo[]{ file };
					value.Manifest = manifest;
				}
			}

			if(string.IsNullOrEmpty(value.ID)) { return null; } // if we don't have an ID, we can't do anything with it.
			
			return value;
		}

		public static SceneCacheInfo SceneCacheInfoFromJSON(JSONObject json)
		{
			return SceneCacheInfoFromJSON(json, false);
		}

		public static SceneCacheInfo SceneCacheInfoFromJSON_Legacy(JSONObject json)
		{
			return SceneCacheInfoFromJSON(json, true);
		}

		/// <summary>
		/// Unlike the channel parser, this accepts non-legacy input, and a scene with no manifest
		/// is returned with Manifest null.
		/// </summary>
		public static SceneCacheInfo SceneCacheInfoFromJSON(JSONObject json, bool legacy)
		{
			if(json == null || json.IsNull) { return null; }
			SceneCacheInfo value = new SceneCacheInfo();

			JSONObject field;
			if((field = json.GetField("bundle_id")) != null || (field = json.GetField("id")) != null) { if(field.IsString) { value.ID = field.str; } }
			if((field = json.GetField("name")) != null) { if(field.IsString) { value.Name = field.str; } }
			if((field = json.GetField("version")) != null) { if(field.IsString) { MajMinBuildInfo version; if(MajMinBuildInfo.TryParse(field.str, out version)) { value.Version = version; } } }
			if((field = json.GetField("last_modified")) != null) { if(field.IsString) { DateTime lastMod; if(DateTime.TryParse(field.str, out lastMod)) { value.LastModifiedTime = lastMod.ToUniversalTime(); } } }
			if((field = json.GetField("manifest")) != null) { if(field.IsObject) { value.Manifest = ManifestCacheInfoFromJSON(field); } }

			// legacy specifics
			if(value.Manifest == null)
			{
				if(legacy)
				{
					// In the legacy format, the 'override' came in as a specific file, which we can
					// convert into a manifest to make our lives easier.
					ManifestCacheInfo manifest = new ManifestCacheInfo();
					// Scene overrides use the override.s. prefix, so they never share an ID with a
					// channel override built from the same ID.
					manifest.ID = "override.s." + value.ID;
					manifest.IsOverride = true;
					manifest.LastModifiedTime = value.LastModifiedTime;
					ARPFileCacheInfo file = new ARPFileCacheInfo();
					file.ID = manifest.ID;
					file.ItemType = ARPFileDBEntryType.Zip;
					if((field = json.GetField("url")) == null) { return null; }
					file.Url = field.str;
					file.LastModifiedTime = value.LastModifiedTime;
					manifest.Files = new IARPFileCacheInfo[]{ file };
					value.Manifest = manifest;
				}
			}

			if(string.IsNullOrEmpty(value.ID)) { return null; }
			
			return value;
		}

		/// <summary>
		/// Manifests read only id, not bundle_id; is_override counts only when it is a JSON
		/// boolean, and Files stays unset if no entry parses.
		/// </summary>
		public static ManifestCacheInfo ManifestCacheInfoFromJSON(JSONObject json)
		{
			if(json == null || json.IsNull) { return null; }
			ManifestCacheInfo value = new ManifestCacheInfo();

			JSONObject field;
			if((field = json.GetField("id")) != null) { if(field.IsString) { value.ID = field.str; } }
			if((field = json.GetField("version")) != null) { if(field.IsString) { MajMinBuildInfo version; if(MajMinBuildInfo.TryParse(field.str, out version)) { value.Version = version; } } }
			if((field = json.GetField("last_modified")) != null) { if(field.IsString) { DateTime lastMod; if(DateTime.TryParse(field.str, out lastMod)) { value.LastModifiedTime = lastMod.ToUniversalTime(); } } }
			if((field = json.GetField("is_override")) != null) { if(field.IsBool) { value.IsOverride = field.b; } }
			if((field = json.GetField("files")) != null)
			{
				List<ARPFileCacheInfo> fileInfos = new List<ARPFileCacheInfo>();
				if(field.IsArray)
				{
					for(int i=0; i<field.Count; i++)
					{
						ARPFileCacheInfo fromJSON = ARPFileCacheInfoFromJSON(field[i]);
						if(fromJSON != null) { fileInfos.Add(fromJSON); }
					}
				}
				if(fileInfos.Count > 0) { value.Files = fileInfos.ToArray(); }
			}

			if(string.IsNullOrEmpty(value.ID)) { return null; }
			
			return value;
		}

		public static ARPFileCacheInfo ARPFileCacheInfoFromJSON(JSONObject json)
		{
			if(json == null || json.IsNull) { return null; }
			ARPFileCacheInfo value = new ARPFileCacheInfo();

			JSONObject field;
			// File records take their ID only from id; a file without one is dropped from its
			// manifest.
			if((field = json.GetField("id")) != null) { if(field.IsString) { value.ID = field.str; } }
			if((field = json.GetField("version")) != null) { if(field.IsString) { MajMinBuildInfo version; if(MajMinBuildInfo.TryParse(field.str, out version)) { value.Version = version; } } }
			if((field = json.GetField("url")) != null) { if(field.IsString) { value.Url = field.str; } }
			if((field = json.GetField("file_type")) != null) { if(field.IsString) {
				// Matching ignores case; any other string maps to Unknown.
				switch(field.str.ToLower())
				{
				case "zip": value.ItemType = ARPFileDBEntryType.Zip; break;
				case "texture": value.ItemType = ARPFileDBEntryType.Texture; break;
				default: value.ItemType = ARPFileDBEntryType.Unknown; break;
				}}}
			if((field = json.GetField("last_modified")) != null) { if(field.IsString) { DateTime lastMod; if(DateTime.TryParse(field.str, out lastMod)) { value.LastModifiedTime = lastMod.ToUniversalTime(); } } }
			// The cast drops any fraction; for example, 1024.7 becomes 1024.
			if((field = json.GetField("size")) != null) { if(field.IsNumber) { value.Size = (int)field.n; } }
			if((field = json.GetField("required")) != null) { if(field.IsBool) { value.Required = field.b; } }
			if((field = json.GetField("min_required_version")) != null) { if(field.IsString) { MajMinBuildInfo mrVersion; if(MajMinBuildInfo.TryParse(field.str, out mrVersion)) { value.MinRequiredVersion = mrVersion; } } }
			// Expiry is converted to UTC like the other times.
			if((field = json.GetField("expires")) != null) { if(field.IsString) { DateTime expiry; if(DateTime.TryParse(field.str, out expiry)) { value.ExpiryDate = expiry.ToUniversalTime(); } } }

			if(string.IsNullOrEmpty(value.ID)) { return null; }
			
			return value;
		}
		#endregion
	}
}
