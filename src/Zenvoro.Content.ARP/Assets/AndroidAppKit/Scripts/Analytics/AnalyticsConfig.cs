/*
 * Converts analytics settings between a JSONObject and an AnalyticsConfig, in both directions.
 * FromJson reads each known key, accepting a number in place of a string or bool for some of them,
 * and sets a property only when a usable value was found. ToJSON writes back every property that
 * is not null. A checklist of exactly one "All" item and the CanTrackAll flag stand for each
 * other, so a config written by ToJSON reads back with the same tracking scope.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP {
	public class AnalyticsConfig : IAnalyticsConfig {
	
		public AnalyticsConfig() {
	
		}
	
		public string Provider {
			set; get;
		}
	
		public string Name {
			set; get;
		}
	
		public string APIKey {
			set; get;
		}
	
		public string ServerURL {
			set; get;
		}
	
		public string Token {
			set; get;
		}
	
		public bool? CanUseUserID {
			set; get;
		}
	
		public IAnalyticsTrackChecklist Checklist {
			set; get;
		}
	
		/// <summary>
		/// Returns null only when the input is null or a JSON null; otherwise it returns a config
		/// whose properties stay null for keys that are absent, of the wrong type, or empty.
		/// </summary>
		public static AnalyticsConfig FromJson(JSONObject jsonObj) {
			AnalyticsConfig aObj = null;
			if (jsonObj != null && jsonObj.type != JSONObject.Type.NULL) {
				JSONObject json = jsonObj;
				JSONObject jVal;
				string provider = null;
				string name = null;
				string apiKey = null;
				string serverURL = null;
				string token = null;
				bool? canUseUserID = null;
				List<string> checklist = null;
				if (json != null) {
	
					aObj = new AnalyticsConfig();
	
					jVal = json.GetField("API_Key");
					if (jVal != null) {
						if (jVal.IsString) {
							apiKey = jVal.str;
						} else if (jVal.IsNumber) {
							// A numeric key is stored as the text form of its parsed number.
							apiKey = jVal.n.ToString();
						}
					}
	
					jVal = json.GetField("Server_Url");
					if (jVal != null && jVal.IsString) {
						serverURL = jVal.str;
					}
	
					jVal = json.GetField("Provider");
					if (jVal != null && jVal.IsString) {
						provider = jVal.str;
					}
	
					jVal = json.GetField("Token");
					if (jVal != null) {
						if (jVal.IsString) {
							token = jVal.str;
						} else if (jVal.IsNumber) {
							token = jVal.n.ToString();
						}
					}
	
					jVal = json.GetField("Name");
					if (jVal != null && jVal.IsString) {
						name = jVal.str;
					}
	
					jVal = json.GetField("Use_User_ID");
					if (jVal != null) {
						if (jVal.IsBool) {
							canUseUserID = jVal.b;
						} else if (jVal.IsNumber) {
							// Any nonzero number counts as true: 1 gives true and 0 gives false.
							canUseUserID = jVal.n != 0f ? true: false;
						}
					}
	
					jVal = json.GetField("Checklist");
					if (jVal != null) {
						if (jVal.IsString) {
							checklist = new List<string>();
							checklist.Add(jVal.str);
						} else if (jVal.IsArray && jVal.Count > 0) {
							checklist = new List<string>();
							for (int i = 0; i < jVal.Count; i ++) {
								string id = jVal[i].str;
								if (! string.IsNullOrEmpty(id)) {
									checklist.Add(id);
								}
							}
						}
					}
	
					if (! string.IsNullOrEmpty(name)) {
						aObj.Name = name;
					}
	
					if (! string.IsNullOrEmpty(provider)) {
						aObj.Provider = provider;
					}
	
					if (! string.IsNullOrEmpty(apiKey)) {
						aObj.APIKey = apiKey;
					}
	
					if (! string.IsNullOrEmpty(serverURL)) {
						aObj.ServerURL = serverURL;
					}
	
					if (! string.IsNullOrEmpty(token)) {
						aObj.Token = token;
					}
	
					if (canUseUserID.HasValue) {
						aObj.CanUseUserID = canUseUserID;
					}
	
					if (checklist != null) {
						AnalyticsTrackChecklist chk = null;
						// "All" means track everything only when it is the sole item; "All" next
						// to other IDs is kept as an ordinary ID.
						if (checklist.Count == 1 && checklist[0] == "All") {
							chk = new AnalyticsTrackChecklist();
							chk.CanTrackAll = true;
						} else {
							chk = new AnalyticsTrackChecklist();
							chk.SetTrackableIDs(checklist);
						}
						aObj.Checklist = chk;
					}
	
				}
	
			}
			return aObj;
		}
	
		/// <summary>
		/// Empty strings are written here even though FromJson skips them on reading.
		/// </summary>
		public static JSONObject ToJSON(IAnalyticsConfig cfg) {
			if (cfg == null) {
				return null;
			}
	
			JSONObject jsonObj = new JSONObject();
	
			if (cfg.Provider != null) {
				jsonObj.AddField("Provider", cfg.Provider);
			}
	
			if (cfg.Name != null) {
				jsonObj.AddField("Name", cfg.Name);
			}
	
			if (cfg.APIKey != null) {
				jsonObj.AddField("API_Key", cfg.APIKey);
			}
	
			if (cfg.ServerURL != null) {
				jsonObj.AddField("Server_Url", cfg.ServerURL);
			}
	
			if (cfg.Token != null) {
				jsonObj.AddField("Token", cfg.Token);
			}
	
			if (cfg.CanUseUserID.HasValue) {
				jsonObj.AddField("Use_User_ID", cfg.CanUseUserID.Value);
			}
	
			IAnalyticsTrackChecklist chk = cfg.Checklist;
			if (chk != null) {
				JSONObject chkObj = new JSONObject(JSONObject.Type.ARRAY);
				// When the flag is set, only "All" is written and any stored IDs are left out.
				if (chk.CanTrackAll) {
					chkObj.Add("All");
				} else {
					string[] ids = chk.KnownIncludedIDs;
					if (ids != null) {
						for (int i = 0; i < ids.Length; i ++) {
							if (!string.IsNullOrEmpty(ids[i])) {
								chkObj.Add(ids[i]);
							}
						}
					}
				}
	
				jsonObj.AddField("Checklist", chkObj);
			}
	
			return jsonObj;
		}
	
		public JSONObject ToJSON() {
			return ToJSON(this);
		}
	}
}
