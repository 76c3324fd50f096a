/*
 * Fetches the page list JSON from the server and turns it into cache descriptors for a prelanding
 * page and a landing page, plus optional analytics configurations. The constructor only builds the
 * iterator, and the download and parsing run as the operation is stepped. Progress is copied from
 * the inner text request, and any failure surfaces as an exception during stepping. Callers read
 * the results from the public properties once the operation has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zenvoro.Content;
using Zenvoro.Content.ARP;
using Zenvoro.Content.Cache;
using Zenvoro.Logging;
using Zenvoro.Misc;
using eldalio.Operations;
using UnityEngine;

namespace belmevel.Internal
{
	public class LandingPageRefreshOp : SimpleOperation<ILandingPageRefreshOp>, ILandingPageRefreshOp
	{
		private IServerAuth authDetails;

		public LandingPageRefreshOp(IServerAuth authDetails)
		{
			PageJSONRequestSucceeded = false;
			LandingPageCacheInfo = null;
			PrelandingPageCacheInfo = null;
			ShouldClearCustomLandingPage = false;
			ShouldClearCustomPrelandingPage = false;
			DownloadRequired = false;
			this.authDetails = authDetails;
			// Iterator bodies do not run until the first MoveNext, so even the null auth check
			// happens on the first step and not here.
			curOp = RequestPageDataLogic();
			return;
		}

		/// <summary>
		/// Set true as soon as a non-empty response arrives, before parsing, so it stays true even
		/// when parsing later throws.
		/// </summary>
		public bool PageJSONRequestSucceeded { get; private set; }
		/// <summary>
		/// Both analytics arrays stay null when the response holds no usable configuration; success
		/// does not depend on them.
		/// </summary>
		public AnalyticsConfig[] BelmevelAnalyticConfigs { get; private set; }
		public AnalyticsConfig[] ClientAnalyticConfigs { get; private set; }

		public BelmevelPageCacheInfo LandingPageCacheInfo { get; private set; }

		public BelmevelPageCacheInfo PrelandingPageCacheInfo { get; private set; }

		public bool ShouldClearCustomLandingPage { get; private set; }
		public bool ShouldClearCustomPrelandingPage { get; private set; }

		public bool DownloadRequired { get; private set; }

		private IEnumerator RequestPageDataLogic()
		{
			if (authDetails == null)
			{
				throw new Exception("Failed to request page data: no auth config provided.");
			}
			var textOp = ARPDownloadHelper.CreateTextRequestOp(authDetails.PageListRequestURL, true);
			// Each step of the inner request becomes one step of this operation, with its progress
			// mirrored.
			while (textOp.MoveNext())
			{
				curProgress = textOp.Progress;
				yield return false;
			}
			if (!string.IsNullOrEmpty(textOp.Error))
			{
				throw new Exception("Failed to request page data: " + textOp.Error);
			}
			if (string.IsNullOrEmpty(textOp.ResponseText))
			{
				throw new Exception("Failed to request page data: no data appears to have been returned by the server.");
			}
			PageJSONRequestSucceeded = true;
			// attempt to pull out analytic config
			AnalyticsConfig[] belmevelCfgs;
			AnalyticsConfig[] clientCfgs;
			if (ParseOutAnalyticsInfosFromJson(textOp.ResponseText, out belmevelCfgs, out clientCfgs))
			{
				BelmevelAnalyticConfigs = belmevelCfgs;
				ClientAnalyticConfigs = clientCfgs;
			}
			
			// attempt to pull out page info
			BelmevelPageCacheInfo landingInfo = null;
			BelmevelPageCacheInfo prelandingInfo = null;
			var shouldDeleteCachedPrelanding = false;
			var shouldDeleteCachedLanding = false;
			// The response is known to be non-empty here, and the parse below returns true for any
			// JSON that does not parse to null, so the throw after it is reached only in that
			// case.
			if (ParseOutInfosFromPageDataJson(textOp.ResponseText, out prelandingInfo, out landingInfo, out shouldDeleteCachedPrelanding, out shouldDeleteCachedLanding))
			{
				if (prelandingInfo != null)
				{
					prelandingInfo.ID = "prelanding";
					PrelandingPageCacheInfo = prelandingInfo;
				}
				if (landingInfo != null)
				{
					landingInfo.ID = "landing";
					LandingPageCacheInfo = landingInfo;
				}
				ShouldClearCustomPrelandingPage = shouldDeleteCachedPrelanding;
				ShouldClearCustomLandingPage = shouldDeleteCachedLanding;
				yield break;
			}
			throw new Exception("Failed to parse provided data: " + textOp.ResponseText);
		}

		/// <summary>
		/// Reads the two page descriptors from flat "loading_page_*" and "landing_page_*" keys. A
		/// page whose descriptor is missing or has no zip URL is nulled and flagged for clearing.
		/// For example, a response with only "loading_page_version":"3" yields a Version-only info
		/// that is dropped, and deleteCachedPrelanding is set. Because each page ends with either a
		/// zip URL (its result true) or a delete flag, the return is true for any non-null JSON.
		/// </summary>
		private bool ParseOutInfosFromPageDataJson(string jsonStr, out BelmevelPageCacheInfo prelandingInfo, out BelmevelPageCacheInfo landingInfo, out bool deleteCachedPrelanding, out bool deleteCachedLanding)
		{
			prelandingInfo = null;
			landingInfo = null;
			deleteCachedPrelanding = false;
			deleteCachedLanding = false;
			if (string.IsNullOrEmpty(jsonStr))
			{
				return false;
			}
			var dataJson = new JSONObject(jsonStr);
			if (dataJson.type == JSONObject.Type.NULL)
			{
				return false;
			}
			var prelandingResult = ParseCacheInfoFromJson(dataJson, out prelandingInfo, "loading_page_version", "loading_page_zip_url", "loading_page_zip_updated_at", "loading_page_zip_file_size");
			var landingResult = ParseCacheInfoFromJson(dataJson, out landingInfo, "landing_page_version", "landing_page_zip_url", "landing_page_zip_updated_at", "landing_page_zip_file_size");

			if ((prelandingInfo == null) || string.IsNullOrEmpty(prelandingInfo.ZipUrl))
			{
				deleteCachedPrelanding = true;
				prelandingInfo = null;
			}
			if ((landingInfo == null) || string.IsNullOrEmpty(landingInfo.ZipUrl))
			{
				deleteCachedLanding = true;
				landingInfo = null;
			}
			return prelandingResult || landingResult || deleteCachedPrelanding || deleteCachedLanding;
		}

		/// <summary>
		/// The info is created lazily, only when at least one of the four fields yields a value, so
		/// a page with none of its keys gives null and false.
		/// </summary>
		private bool ParseCacheInfoFromJson(JSONObject jsonObj, out BelmevelPageCacheInfo info, string versionFieldName, string zipUrlFieldName, string lastModifiedFieldName, string sizeFieldName)
		{
			info = null;
			if (jsonObj != null)
			{
				string vers = null;
				string url = null;
				DateTime? lastModifiedTime = null;
				int? size = null;
				JSONObject field = null;
				if ((field = jsonObj.GetField(versionFieldName)) != null)
				{
					if (field.IsString)
					{
						vers = field.str;
					}
					else if (field.IsNumber)
					{
						// A numeric version goes through ToString on the double, so 2 becomes "2".
						vers = field.n.ToString();
					}
				}
				if (((field = jsonObj.GetField(zipUrlFieldName)) != null) && field.IsString)
				{
					url = field.str;
				}
				if ((field = jsonObj.GetField(sizeFieldName)) != null)
				{
					if (field.IsString)
					{
						int intVal;
						if (StringConverter.TryImportInt(field.str, out intVal))
						{
							size = intVal;
						}
					}
					else if (field.IsNumber)
					{
						// Numeric sizes are truncated by the cast, so 1024.9 gives 1024; string
						// sizes must convert through StringConverter or are ignored.
						size = (int)field.n;
					}
				}
				DateTime lastMod;
				// The timestamp is taken only from a string that DateTime.TryParse accepts;
				// numeric values are ignored.
				if (((field = jsonObj.GetField(lastModifiedFieldName)) != null) && field.IsString && DateTime.TryParse(field.str, out lastMod))
				{
					lastModifiedTime = lastMod;
				}
				if (vers != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.Version = vers;
				}
				if (url != null)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.ZipUrl = url;
				}
				if (lastModifiedTime.HasValue)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.LastModifiedTime = lastModifiedTime.Value;
				}
				if (size.HasValue)
				{
					if (info == null)
					{
						info = new BelmevelPageCacheInfo();
					}
					info.Size = size.Value;
				}
			}
			return info != null;
		}

		/// <summary>
		/// Looks first under "belmevel_analytics_list" and "client_analytics_list". Only if neither
		/// yields any config does it retry with the shorter keys, and that retry replaces both
		/// outputs.
		/// </summary>
		private bool ParseOutAnalyticsInfosFromJson(string jsonStr, out AnalyticsConfig[] belmevelCfgs, out AnalyticsConfig[] clientCfgs)
		{
			belmevelCfgs = null;
			clientCfgs = null;
			if (string.IsNullOrEmpty(jsonStr))
			{
				return false;
			}
			var dataJson = new JSONObject(jsonStr);
			if (dataJson.type == JSONObject.Type.NULL)
			{
				return false;
			}
			var belmevelResult = ParseAnalyticsInfoArrayFromJson(dataJson, out belmevelCfgs, "belmevel_analytics_list");
			var clientResult = ParseAnalyticsInfoArrayFromJson(dataJson, out clientCfgs, "client_analytics_list");

			// try a simpler form
			if (!belmevelResult && !clientResult)
			{
				belmevelResult = ParseAnalyticsInfoArrayFromJson(dataJson, out belmevelCfgs, "belmevel_analytics");
				clientResult = ParseAnalyticsInfoArrayFromJson(dataJson, out clientCfgs, "client_analytics");
			}
			return belmevelResult || clientResult;
		}

		/// <summary>
		/// Accepts either an array of config objects or a single object under the key. Entries that
		/// fail to parse are skipped, and an empty result leaves infos null and returns false.
		/// </summary>
		private bool ParseAnalyticsInfoArrayFromJson(JSONObject jsonObj, out AnalyticsConfig[] infos, string configFieldName)
		{
			infos = null;
			if (jsonObj != null)
			{
				List<AnalyticsConfig> cfgList = new List<AnalyticsConfig>();
				var cfgJson = jsonObj.GetField(configFieldName);
				if (cfgJson != null)
				{
					if (cfgJson.IsArray)
					{
						for (var i = 0; i < cfgJson.Count; i++)
						{
							AnalyticsConfig cfg;
							if (ParseAnalyticsInfoFromJson(cfgJson[i], out cfg))
							{
								cfgList.Add(cfg);
							}
						}
					}
					else
					{
						AnalyticsConfig cfg;
						if (ParseAnalyticsInfoFromJson(cfgJson, out cfg))
						{
							cfgList.Add(cfg);
						}
					}
				}
				if (cfgList.Count > 0)
				{
					infos = cfgList.ToArray();
				}
			}
			return infos != null;
		}

		private bool ParseAnalyticsInfoFromJson(JSONObject jsonObj, out AnalyticsConfig info, string configFieldName = null)
		{
			if (jsonObj != null)
			{
				info = AnalyticsConfig.FromJson(string.IsNullOrEmpty(configFieldName) ? jsonObj : jsonObj.GetField(configFieldName));
			}
			else
			{
				info = null;
			}
			if (info != null)
			{
				// When the JSON leaves CanUseUserID unset, the provider name decides it
				// case-insensitively: "Google" gives false, "mixpanel" gives true, and any other
				// provider leaves it null.
				if (!info.CanUseUserID.HasValue)
				{
					var prov = info.Provider != null ? info.Provider.ToLower() : string.Empty;
					if (prov == "google")
					{
						info.CanUseUserID = false;
					}
					else if (prov == "mixpanel")
					{
						info.CanUseUserID = true;
					}
				}
				// A config with no API key, no server URL and no token is dropped, so the caller
				// skips it.
				if (string.IsNullOrEmpty(info.APIKey) && string.IsNullOrEmpty(info.ServerURL) && string.IsNullOrEmpty(info.Token))
				{
					info = null;
				}
			}
			return info != null;
		}

		/// <summary>
		/// Accepts a JSON bool, a string that StringConverter converts, or a number truncated to
		/// int first, so 0.5 reads as false and 2 as true. When the field is absent or of another
		/// type, b stays false and the method returns false.
		/// </summary>
		private bool ParseBoolFromJson(JSONObject jsonObj, out bool b, string fieldName)
		{
			b = false;
			JSONObject field;
			bool? boolVal = null;
			bool tBool;
			if ((field = jsonObj.GetField(fieldName)) != null)
			{
				if (field.IsBool)
				{
					boolVal = field.b;
				}
				else if (field.IsString)
				{
					if (StringConverter.TryImportBool(field.str, out tBool))
					{
						boolVal = tBool;
					}
				}
				else if (field.IsNumber)
				{
					boolVal = (int)field.n != 0;
				}
			}
			if (boolVal.HasValue)
			{
				b = boolVal.Value;
				return true;
			}
			return false;
		}

	}
}
