using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using UnityEngine;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// This class provides a simple way to utilize Mixpanel analytics against their HTTP API. In particular this class makes it much easier to generate URL strings to submit logs and instructions to Mixpanel.
	/// </summary>
	public class MixpanelAnalytics
	{
		#region -- Public Properties & Member Variables --
		/// <summary>
		/// Your project API Key for Mixpanel (You get this from the project's settings page). This is required for processing historical logs ('import') and updating user profile instructions. Set this with Init.
		/// </summary>
		public string APIKey { get; private set; }

		/// <summary>
		/// Your project Token for Mixpanel (You get this from the project's settings page). This is required for all log processings and calls. Set this with Init.
		/// </summary>
		public string MixpanelToken { get; private set; }

		/// <summary>
		/// The distinct_id assigned to this analytics class to help differentiate users.
		/// NOTE: This should not be set to your 'client id', as this will be misinterpreted, and will result in multiple individual user's logs happening on one user profile. '%41' characters will show up as 'A' characters in Mixpanel, and this value most likely won't be what you want.
		/// Typically -- if you want it to 'hook' into automatically assigned names and/or user profile variables -- this value would be your username, your user profile's ID on Mixpanel, or a 'machine guid'.
		/// </summary>
		public string DistinctID { get; private set; }

		/// <summary>
		/// These are 'super properties', which are properites that are added as logging parameters on EVERY event.
		/// 
		/// For example, you may wish to track the 'level' the player is currently playing and logging that level as an extra parameter on every single event. You could assign a 'super property' with the key 'level' and update it when the player hits a new level, or on each level.
		/// 
		/// NOTE: For backwards compatibility changing this dictionary does NOT alter the super properties. Instead, use the 'Get/SetSuperProperty' methods instead.
		/// </summary>
		public Dictionary<string, object> SuperProperties
		{
			// Callers get a copy, so changing the returned dictionary has no effect on the events.
			get
			{
				// Create a dictionary with copied super properties
				return new Dictionary<string, object>(superProperties);
			}
			set
			{
				// A non-null value replaces the stored properties with a copy, and null empties
				// them. The field is therefore never null.
				if (value != null)
				{
					// Copy the values into the class' dictionary
					superProperties = new Dictionary<string, object>(value);
				}
				else
				{
					// Default to an Empty dictionary to avoid the need for null-checks elsewhere in the class.
					superProperties.Clear();
				}
			}
		}

		private Dictionary<string, object> superProperties = new Dictionary<string, object>();

		#endregion

		// Constructor
		public MixpanelAnalytics()
		{
		}

		/// <summary>
		/// Call this before Init to keep your own ID. Init fills DistinctID only when it is empty.
		/// </summary>
		public void SetDistinctID(string toID)
		{
			DistinctID = toID;
		} // End of SetDistinctID

		/// <summary>
		/// Initializes the Mixpanel Analytics generator with the correct required information. This should be called as soon as you have your Mixpanel API key, and your Mixpanel project token, so that the generation code knows what to work with.
		/// </summary>
		/// <param name="apiKey">Your project's API key.</param>
		/// <param name="token">Your project's Token.</param>
		public void Init(string apiKey, string token)
		{
			InitMixpanelAnalytics(apiKey, token);
		} // End of Init

		/// <summary>
		/// Builds a URL string that can be used to send a basic log to Mixpanel over HTTP. You can send the resulting wrapped string back using WWW requests or some other method.
		/// </summary>
		/// <param name="eventName">The event/log name on Mixpanel that will be used to identify the custom event in their service.</param>
		/// <returns></returns>
		public string GenAnalyticURL(string eventName)
		{
			return GenAnalyticURL(eventName, null);
		} // End of GenAnalyticURL

		/// <summary>
		/// Builds a URL string that can be used to send a basic log to Mixpanel over HTTP. You can send the resulting wrapped string back using WWW requests or some other method. This method supports passing extra parameters in a simple literal dictionary form.
		/// </summary>
		/// <param name="eventName">The event/log name on Mixpanel that will be used to identify the custom event in their service.</param>
		/// <param name="parameters">Optional parameter to send along all parameters as a basic literal dictionary containing key-value pairs. This is a simpler, but less powerful alternative to passing a custom ILog instance to specify all extra possible parameters.</param>
		/// <returns></returns>
		public string GenAnalyticURL(string eventName, Dictionary<string, string> parameters)
		{
			ILog log = new Log()
			{
				EventName = eventName,
				Params = parameters
			};
			return GenAnalyticURL(log);
		} // End of GenAnalyticURL

		/// <summary>
		/// Builds a URL string that can be used to send a basic log to Mixpanel over HTTP. You can send the resulting wrapped string back using WWW requests or some other method. This method expects an concrete ILog instance that encapsulates all of the information to send to MixPanel.
		/// </summary>
		/// <param name="forLog">The Log to use to generate an analytic URL.</param>
		/// <returns></returns>
		public string GenAnalyticURL(ILog forLog)
		{
			return GenerateAnalyticURL(forLog);
		} // End of GenAnalyticURL

		/// <summary>
		/// Generates the 'raw' JSON output of an analytics data object (without wrapping in data params or URL info). This is useful for debugging, for example, to see what JSON is being generated from a log.
		/// </summary>
		/// <param name="forLog"></param>
		/// <returns></returns>
		public string GenAnalyticDataJSON(ILog forLog)
		{
			return BuildAnalyticsDataJSON(forLog);
		} // End of GenAnalyticDataJSON

		/// <summary>
		/// Builds a URL string that can be used to send a profile update (such as changing properties of a user profile) to Mixpanel over HTTP. You can send the resulting wrapped stringback using WWW requests or some other method. Expects an instance of IMixpanelUpdateInstructions to regulate the instruction generation.
		/// </summary>
		/// <param name="instructions"></param>
		/// <returns></returns>
		public string GenUpdateURL(IMixpanelUpdateInstructions instructions)
		{
			return GenerateUpdateURL(instructions);
		} // End of GenUpdateURL

		/// <summary>
		/// Generates the 'raw' JSON output of profile update instructions (without wrapping in data params or URL info). This is useful for debugging, for example, to see what JSON is being generated from an update instruction set.
		/// </summary>
		/// <param name="forInstructions"></param>
		/// <returns></returns>
		public string GenUpdateDataJSON(IMixpanelUpdateInstructions forInstructions)
		{
			return BuildUpdateDataJSON(forInstructions);
		}

        /// <summary>
		/// Converts a C# object to a JSON-valid representation of that object.
		/// </summary>
		/// <param name="obj">Any C# object.</param>
		/// <returns></returns>
		public string ConvertObjectToJSONVal(object obj)
        {
			return CreateJSONValue(obj);
		} // End of ConvertObjectToJSONVal

		/// <summary>
		/// Determines whether a super property is currently defined for the given key.
		/// </summary>
		/// <param name="key">The key to check if a property exists for.</param>
		/// <returns></returns>
		public bool HasSuperProperty(string key)
		{
			// Null and empty keys are never stored, because SetSuperProperty ignores them.
			return !string.IsNullOrEmpty(key) && superProperties.ContainsKey(key);
		} // End of HasSuperProperty

		/// <summary>
		/// Gets the value of a super property for a given key, or null if no super property was defined for that key.
		/// </summary>
		/// <param name="key">The key to get the super property value for.</param>
		/// <returns></returns>
		public object GetSuperProperty(string key)
		{
			return !this.HasSuperProperty(key) ? null : this.superProperties[key];
		} // End of GetSuperProperty

		/// <summary>
		/// Assigns a super property for the given key. If an existing property exists, the value is overridden with this value.
		/// </summary>
		/// <param name="key">The key to assign.</param>
		/// <param name="val">The value of the property to assign.</param>
		public void SetSuperProperty(string key, object val)
		{
			if (!string.IsNullOrEmpty(key))
			{
				// A null value is stored, but BuildAnalyticsDataJSON skips it when writing events.
				this.superProperties[key] = val;
			}
		} // End of SetSuperProperty

		/// <summary>
		/// Removes a super property. Does nothing if no super property is defined for the given key.
		/// </summary>
		/// <param name="key">The key to clear a super property for.</param>
		/// <returns>True if the key was found and removed, false if the key was not found.</returns>
		public bool RemoveSuperProperty(string key)
		{
			return !string.IsNullOrEmpty(key) && this.superProperties.Remove(key);
		} // End of RemoveSuperProperty

		/// <summary>
		/// Clears all super properties.
		/// </summary>
		public void ClearSuperProperties()
		{
			this.superProperties.Clear();
		} // End of ClearSuperProperties

		#region -- Private Properties (Analytics) --
		private string GenerateAnalyticURL(ILog forLog)
		{
			// Check the object for null.
			if (forLog == null)
			{
				return string.Empty;
			}

			// Logs whose timestamp is more than 5 whole days old go to the import endpoint, which
			// also needs an api_key. All other logs go to track.
			bool isOldLog = this.IsOldLog(forLog);

			string baseAbsoluteURL;
			if (isOldLog)
			{
				baseAbsoluteURL = "https://api.mixpanel.com/import/?";
			}
			else
			{
				baseAbsoluteURL = "http://api.mixpanel.com/track/?";
			}

			string jsonObjData = BuildAnalyticsDataJSON(forLog);

			// Ticks and a random 0–99 value are concatenated, not added. For example, ticks
			// 637000000000000000 and 42 give "cb=63700000000000000042", so URLs built in the same
			// tick usually differ.
			string cb = string.Format("cb={0}{1}", DateTime.Now.Ticks, UnityEngine.Random.Range(0, 100));

			string urlExtension;

			if (isOldLog)
			{
				// A "!ma_apikey" parameter on the log overrides the class APIKey for this one
				// request.
				urlExtension = BuildAnalyticsURLExtension(
					jsonObjData,
					"api_key=" + (forLog.HasParam("!ma_apikey") ? forLog["!ma_apikey"] : this.APIKey),
					cb
					);
			}
			else
			{
				urlExtension = BuildAnalyticsURLExtension(
					jsonObjData,
					cb
					);

			}

			string finalURL = baseAbsoluteURL + urlExtension;

			return finalURL;
		} // End of GenerateAnalyticURL


		private string GenerateUpdateURL(IMixpanelUpdateInstructions forInstructions)
		{
			if (forInstructions == null)
			{
				return string.Empty;
			}

			string baseAbsoluteURL = "http://api.mixpanel.com/engage/?";

			string jsonObjData = this.BuildUpdateDataJSON(forInstructions);

			// An empty JSON result, for example from an Unknown operation, gives an empty URL
			// instead of one with no data.
			if (string.IsNullOrEmpty(jsonObjData))
			{
				return string.Empty;
			}

			string cb = string.Format("cb={0}{1}", DateTime.Now.Ticks, UnityEngine.Random.Range(0, 100));

			string urlExtension = BuildAnalyticsURLExtension(
				jsonObjData,
				cb
				);

			string finalURL = baseAbsoluteURL + urlExtension;

			return finalURL;
		} // End of GenerateUpdateURL


		private string BuildAnalyticsDataJSON(ILog forLog)
		{
			if (forLog == null)
			{
				return string.Empty;
			}

			// Doubled braces are literal braces for string.Format. {3} receives the extra pairs,
			// each one starting with a comma, so with no extras the result is
			// {"event":"E","properties":{"distinct_id": "D","token": "T"}}.
			string baseTemplateStrNoTime = "{{\"event\":\"{0}\",\"properties\":{{\"distinct_id\": \"{1}\",\"token\": \"{2}\"{3}}}}}";
			string jsonObjTemplateSecondPart = ",\"{0}\":{1}";
			string jsonStrTemplateSecondPart = ",\"{0}\":\"{1}\"";

			string jsonSecondSectionStr = string.Empty;

			if (forLog.TimeStamp != null)
			{
				// The time is written as a quoted string of whole epoch seconds. Update JSON
				// writes $time as a bare number instead.
				jsonSecondSectionStr += string.Format(jsonStrTemplateSecondPart, "time", SecondsSinceEpochTime(forLog.TimeStamp.Value));
			}

			if (!string.IsNullOrEmpty(forLog.Message))
			{
				jsonSecondSectionStr += string.Format(jsonStrTemplateSecondPart, "message", GetEscapedJSONLiteral(forLog.Message));
			}

			if (forLog.Value != null)
			{
				// The invariant culture keeps a '.' decimal separator, so locales that use ','
				// cannot break the JSON.
				jsonSecondSectionStr += string.Format(CultureInfo.InvariantCulture, jsonObjTemplateSecondPart, "value", forLog.Value.Value);
			}

			if (forLog.Duration != null)
			{
				// The duration is sent as fractional seconds, so 1500 ms becomes 1.5.
				jsonSecondSectionStr += string.Format(CultureInfo.InvariantCulture, jsonObjTemplateSecondPart, "$duration", forLog.Duration.Value.TotalSeconds);
			}

			// Walk through to see if there are extra parameters
			foreach (KeyValuePair<string, string> kvPair in forLog.Params)
			{
				// Keys starting with '!' are control keys and are never sent under their own name.
				if (kvPair.Key.StartsWith("!"))
				{
					// Admin command to import an unescaped string that is presumed to represent valid JSON
					if (kvPair.Key.StartsWith("!raw:") && kvPair.Key.Length > 5)
					{
						// The value is inserted unescaped as raw JSON, so "!raw:score" with "12"
						// adds ,"score":12. A bare "!raw:" key is ignored.
						jsonSecondSectionStr += string.Format(jsonObjTemplateSecondPart, kvPair.Key.Substring(5), kvPair.Value);
					}

					// Other params don't result in directly generated JSON (e.g. !ma_ params). So we don't need to handle it here.
					continue;
				}

				// No value means don't add the value/key pair to the output JSON.
				if (string.IsNullOrEmpty(kvPair.Value))
				{
					// Null or empty values are dropped entirely rather than sent as "".
					continue;
				}

				// Non-admin params map directly to JSON string literals.
				jsonSecondSectionStr += string.Format(jsonStrTemplateSecondPart, kvPair.Key, GetEscapedJSONLiteral(kvPair.Value));
			}

			// Handle super properties, if any are defined AND if 'skip super properties' is NOT set to true (unset by default).
			if (superProperties.Count > 0 && !forLog.HasParam("!ma_skipsuperproperties"))
			{
				foreach (KeyValuePair<string, object> kvPair in this.superProperties)
				{
					// Keys that start with '!' are admin instructions, which we don't currently support on super properties (though the library is capable of this support). This means we just skip any key that starts with '!'
					if (kvPair.Key.StartsWith("!"))
					{
						continue;
					}

					// Super properties cannot override the session's event log parameters, so check to make sure there are no overlapping parameters in the event log.
					if (kvPair.Value == null || forLog.HasParam(kvPair.Key) || forLog.HasParam("!raw:" + kvPair.Key))
					{
						// Event parameters win over a super property with the same key, including
						// the "!raw:" form of that key.
						continue;
					}

					// Super properties can have any JSON value, so use that instead of assuming a string value.
					jsonSecondSectionStr += string.Format(jsonObjTemplateSecondPart, kvPair.Key, CreateJSONValue(kvPair.Value));
				}
			}

			// A "!ma_distinctid" parameter overrides DistinctID for this log only.
			string jsonObj = string.Format(baseTemplateStrNoTime,
				GetEscapedJSONLiteral(forLog.EventName),
				GetEscapedJSONLiteral(!forLog.HasParam("!ma_distinctid") ? DistinctID : forLog["!ma_distinctid"]),
				GetEscapedJSONLiteral(MixpanelToken),
				jsonSecondSectionStr
			);

			return jsonObj;
		} // End of BuildAnalyticsDataJSON
		#endregion

		#region -- Private Methods (JSON -- Analytics) --

		/// <summary>
		/// Gets a properly-escaped version of a string suitable for usage with JSON.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		private static string GetEscapedJSONLiteral(string str)
		{
			// A null input stays null, and string.Format then writes it as an empty string.
			EscapeJSONLiteral(ref str);

			return str;
		} // End of GetEscapedJSONLiteral

		/// <summary>
		/// Properly escapes a passed in string for JSON usage, replacing special characters with escape-sequences.
		/// </summary>
		/// <param name="str"></param>
		private static void EscapeJSONLiteral(ref string str)
		{
			// Skip empty strings
			if (!string.IsNullOrEmpty(str))
			{
				// The builder is created only at the first character that needs escaping, with the
				// untouched prefix copied in. Strings with nothing to escape are returned
				// unchanged.
				StringBuilder sb = null;

				// Walk through strings / possibly unsafe characters and replace them with a mapped literal string instead.
				for (int i = 0; i < str.Length; i++)
				{
					string newLiteral = null;
					char chr = str[i];

					// Process escaping extra characters
					switch (chr)
					{
						case '"': newLiteral = "\\\""; break;
						case '\\': newLiteral = "\\\\"; break;
						case '\b': newLiteral = "\\b"; break;
						case '\f': newLiteral = "\\f"; break;
						case '\n': newLiteral = "\\n"; break;
						case '\r': newLiteral = "\\r"; break;
						case '\t': newLiteral = "\\t"; break;

						// JSON allows "\/" as an escape for '/', so it is always escaped here.
						case '/':
							// Solidus -- assume this is always escaped since this is a JSON specification requirement (http://dev.mixpanel.com/track-engage)
							newLiteral = "\\/";
							break;
						default:
							// Encode any other control characters as UTF-16 escape sequences.
							if (char.GetUnicodeCategory(chr) == System.Globalization.UnicodeCategory.Control)
							{
								newLiteral = "\\u" + ((ushort)chr).ToString("x4");
							}
							break;
					} // End of switch ('chr')

					// If the literal is an escape-character (and thus needs to be replaced) ...
					if (newLiteral != null)
					{
						// Create a new strbuilder to compose our escape-character(s)-modified string
						if (sb == null)
						{
							sb = new StringBuilder(str.Substring(0, i));
						}

						// Append the literal as-is.
						sb.Append(newLiteral);
					}
					else if (sb != null)
					{
						// Persist the rest of the string transferral/generation, since we know we just need to keep the contents as-is.
						sb.Append(chr);
					}
				} // End of walking through the string for replaceable characters

				if (sb != null)
				{
					// If we split off to create a new string, update the string we're working with to point to the new variant.
					str = sb.ToString();
				}
			} // End of non-empty strings
		} // End of EscapeJSONLiteral
		#endregion

		#region -- Private Properties (Updates) --
		private string BuildUpdateDataJSON(IMixpanelUpdateInstructions forInstructions)
		{
			if (forInstructions == null)
			{
				return string.Empty;
			}

			string jsonOperation;
			// Unknown, or any value outside the enum, leaves jsonOperation null, and the update is
			// abandoned with an empty string.
			switch (forInstructions.Operation)
			{
				case MixpanelUpdateOperation.Set:
					jsonOperation = "$set";
					break;
				case MixpanelUpdateOperation.SetOnce:
					jsonOperation = "$set_once";
					break;
				case MixpanelUpdateOperation.Add:
					jsonOperation = "$add";
					break;
				case MixpanelUpdateOperation.Append:
					jsonOperation = "$append";
					break;
				case MixpanelUpdateOperation.Union:
					jsonOperation = "$union";
					break;
				case MixpanelUpdateOperation.Unset:
					jsonOperation = "$unset";
					break;
				case MixpanelUpdateOperation.Delete:
					jsonOperation = "$delete";
					break;

				default:
					jsonOperation = null;
					break;
			}

			if (string.IsNullOrEmpty(jsonOperation))
			{
				return string.Empty;
			}

			StringBuilder jsonBuilder = new StringBuilder();
			string declStringTemplateVal = "\"{0}\": {1}";
			string declStringTemplateStr = "\"{0}\": \"{1}\"";

			// Every field before the operation ends with a comma. This stays valid only because
			// the operation pair is always appended last.
			jsonBuilder.Append("{");
			jsonBuilder.Append(string.Format(declStringTemplateStr, "$token", GetEscapedJSONLiteral(this.MixpanelToken)));
			jsonBuilder.Append(",");
			jsonBuilder.Append(string.Format(declStringTemplateStr, "$distinct_id", GetEscapedJSONLiteral(this.DistinctID)));
			jsonBuilder.Append(",");

			if (!string.IsNullOrEmpty(forInstructions.IP))
			{
				jsonBuilder.Append(string.Format(declStringTemplateStr, "$ip", GetEscapedJSONLiteral(forInstructions.IP)));
				jsonBuilder.Append(",");
			}

			// IgnoreTime takes precedence, so Time is not sent at all when IgnoreTime is true.
			if (forInstructions.IgnoreTime)
			{
				jsonBuilder.Append(string.Format(declStringTemplateVal, "$ignore_time", "true"));
				jsonBuilder.Append(",");
			}
			else if (forInstructions.Time != null)
			{
				jsonBuilder.Append(string.Format(declStringTemplateVal, "$time", SecondsSinceEpochTime(forInstructions.Time.Value)));
				jsonBuilder.Append(",");
			}

			string jsonOperationObj;
			switch (forInstructions.Operation)
			{
				case MixpanelUpdateOperation.Set:
					jsonOperationObj = this.CreateJSONObject(forInstructions.Vals);
					break;
				case MixpanelUpdateOperation.SetOnce:
					jsonOperationObj = this.CreateJSONObject(forInstructions.Vals);
					break;
				case MixpanelUpdateOperation.Add:
					jsonOperationObj = this.CreateJSONObject(forInstructions.Vals);
					break;
				case MixpanelUpdateOperation.Append:
					jsonOperationObj = this.CreateJSONObject(forInstructions.Vals);
					break;
				case MixpanelUpdateOperation.Union:
					jsonOperationObj = this.CreateJSONObject(forInstructions.Vals, true);
					break;
				case MixpanelUpdateOperation.Unset:

					// Only the keys are sent, so {"a":1,"b":2} becomes ["a","b"].
					string listObj = string.Empty;
					var vals1 = forInstructions.Vals;
					if (vals1 != null)
					{
						foreach (KeyValuePair<string, object> kvPair in vals1)
						{
							listObj += string.Format(
								"{0}\"{1}\"",
								!string.IsNullOrEmpty(listObj) ? "," : string.Empty,
								GetEscapedJSONLiteral(kvPair.Key)
								);
						}
					}

					jsonOperationObj = string.Format("[{0}]", listObj);
					break;

				default:
				// Delete and any unmatched operation send an empty string as the value.
				case MixpanelUpdateOperation.Delete:
					jsonOperationObj = "\"\"";
					break;
			}

			jsonBuilder.Append(string.Format(declStringTemplateVal, jsonOperation, jsonOperationObj));

			jsonBuilder.Append("}");

			return jsonBuilder.ToString();
		} // End of BuildUpdateDataJSON
		#endregion

		#region -- Private Methods (JSON -- Updates) --
		/// <summary>
		/// Null or empty keys and keys starting with '!' are skipped. A null value is written as
		/// "".
		/// </summary>
		private string CreateJSONObject(Dictionary<string, object> withDic, bool forceValsAsList = false)
		{
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("{");

			if (withDic != null)
			{
				string templateString = "\"{0}\": {1}";

				int numEntries = 0;
				foreach (KeyValuePair<string, object> kvPair in withDic)
				{
					string key = kvPair.Key;

					if (string.IsNullOrEmpty(key))
					{
						continue;
					}

					if (key.StartsWith("!"))
					{
						continue;
					}

					object value = kvPair.Value;
					if (value == null)
					{
						value = string.Empty;
					}

					// The comma is counted only for entries actually written, so skipped keys
					// never leave a stray comma.
					if (numEntries++ > 0)
					{
						strBuilder.Append(",");
					}

					strBuilder.Append(string.Format(templateString, key, this.CreateJSONValue(value, forceValsAsList)));
				}
			}

			strBuilder.Append("}");

			return strBuilder.ToString();
		} // End of CreateJSONObject

		/// <summary>
		/// Only int and float are written unquoted. Every other non-array value, including long,
		/// double and bool, becomes a quoted ToString result, so true becomes "True".
		/// </summary>
		private string CreateJSONValue(object obj, bool forceValsAsList = false)
		{
			object safeObj = obj;
			if (safeObj == null)
			{
				safeObj = string.Empty;
			}

			string valStr;
			if (safeObj is int)
			{
				valStr = safeObj.ToString();
			}
			else if (safeObj is float)
			{
				valStr = ((float)safeObj).ToString(CultureInfo.InvariantCulture);
			}
			else if (safeObj is string)
			{
				valStr = string.Format("\"{0}\"", GetEscapedJSONLiteral((string)safeObj));
			}
			else
			{
				Type objType = safeObj.GetType();

				// Only real arrays become JSON arrays. A List<T> falls through to its quoted
				// ToString.
				IEnumerable arrayObj = objType.IsArray ? safeObj as IEnumerable : null;
				if (arrayObj != null)
				{
					StringBuilder objAppender = new StringBuilder();
					objAppender.Append("[");

					int itemNum = 0;
					foreach (var item in arrayObj)
					{
						if (itemNum++ > 0)
						{
							objAppender.Append(",");
						}

						// Items are converted without forceValsAsList, so nested values are never
						// wrapped again.
						objAppender.Append(CreateJSONValue(item));
					}

					// End the array
					objAppender.Append("]");
					valStr = objAppender.ToString();
				}
				else
				{
					valStr = string.Format("\"{0}\"", GetEscapedJSONLiteral(safeObj.ToString()));
				}


			}

			// Not-0 length AND it does not start and end with '[' & ']' ?
			if (forceValsAsList)
			{
				// The value is wrapped unless it already looks like a list: "x" becomes ["x"] and
				// 5 becomes [5], while [1,2] is left as is.
				if (valStr.Length == 0 ||
					!(valStr[0] == '[' && valStr[valStr.Length - 1] == ']'))
				{
					valStr = string.Format("[{0}]", valStr);
				}
			}

			return valStr;
		}
		#endregion

		#region -- Private Methods (URL Handling) --
		private string BuildAnalyticsURLExtension(string json, params string[] extraParams)
		{
			if (string.IsNullOrEmpty(json))
			{
				return string.Empty;
			}

			// The JSON is sent as Base64 of its UTF-8 bytes in the data parameter.
			string paramStr = "data=" + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(json));

			if (extraParams != null)
			{
				for (int i = 0; i < extraParams.Length; i++)
				{
					// Null or empty extra parameters are skipped, so no "&&" appears in the URL.
					if (string.IsNullOrEmpty(extraParams[i]))
					{
						continue;
					}

					paramStr += string.Format("&{0}", extraParams[i]);
				}
			}

			return paramStr;
		}
		#endregion

		#region -- Utility Methods & Properties --
		private void InitMixpanelAnalytics(string apiKey, string token)
		{
			this.APIKey = apiKey;
			this.MixpanelToken = token;

			// An ID set earlier through SetDistinctID survives Init. Only an empty ID falls back
			// to the install GUID.
			if (string.IsNullOrEmpty(this.DistinctID))
			{
				// Default to a GUID generated once per install
				this.DistinctID = this.CachedMixpanelAnalyticsGUID;
			}
		}

		// The Unix Epoch time is midnight on Jan-1st, 1970.
		private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private string CachedMixpanelAnalyticsGUID
        {
            get
            {
				// The GUID persists in PlayerPrefs under this key. Changing the key would give
				// every install a new distinct_id.
				var keyStr = "A_MPAI.InstallGUID";

                if (!PlayerPrefs.HasKey(keyStr))
                {
					string guidStr = System.Guid.NewGuid().ToString();

					PlayerPrefs.SetString(keyStr, guidStr);
					PlayerPrefs.Save();
                }

                return PlayerPrefs.GetString(keyStr);
            }
        }

		/// <summary>
		/// Converts a UTC time to the number of seconds that have elapsed since midnight on Jan-1st, 1970, which is the Unix Epoch time format.
		/// </summary>
		/// <param name="origTime">The original time to convert.</param>
		/// <returns>The converted time.</returns>
		public static long SecondsSinceEpochTime(DateTime origTime)
		{
			// Subtract the FROM time (UTC time) from the TO time (Unix Epoch time), to get the difference, and then
			// return the result in seconds.
			if (origTime.Kind != DateTimeKind.Utc)
			{
				// Treat local times as UTC times for conversion purposes.
				origTime = origTime.ToUniversalTime();
			}

			// The fractional part is truncated, so 1970-01-02 00:00:00.9 UTC gives 86400.
			// ToUniversalTime treats an Unspecified kind as local time.
			return (long) origTime.Subtract(UnixEpoch).TotalSeconds;
		} // End of SecondsSinceEpochTime

		/// <summary>
		/// Converts an epoch time (the default used by Mixpanel) back to a UTC DateTime instance.
		/// </summary>
		/// <param name="seconds">The number of seconds for the epoch time calculation.</param>
		/// <returns></returns>
		public static DateTime DateTimeFromEpochTime(long seconds)
		{
			// The result has Kind Utc because UnixEpoch is UTC.
			DateTime convTime = UnixEpoch.AddSeconds(seconds);

			return convTime;
		} // End of DateTimeFromEpochTime

		/// <summary>
		/// Converts a DateTime to a formatted string suitable for inclusion in the JSON output stream.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public static string DateTimeToString(DateTime time)
		{
			// Treat local times as UTC times for comparison purposes.
			if (time.Kind != DateTimeKind.Utc)
			{
				time = time.ToUniversalTime();
			}

			// The format carries no zone or fractional seconds. DateTimeFromString reads the text
			// back as UTC, with sub-second detail lost.
			return time.ToString(MixpanelAnalytics.TimeFormatStr);
		} // End of DateTimeToString

		/// <summary>
		/// Converts a properly-formatted date/time string into a UTC-based DateTime instance. If the string cannot be converted, it returns null.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static DateTime? DateTimeFromString(string str)
		{
			DateTime time = default(DateTime);
			var result = !string.IsNullOrEmpty(str) && DateTime.TryParseExact(str, TimeFormatStr, null,
			                                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);

			// Null, empty or mismatched strings return null instead of throwing.
			return result ? new DateTime?(time) : null;
		} // End of DateTimeFromString
		#endregion

		#region -- Utility Properties --
		private static readonly string TimeFormatStr = "yyyy-MM-ddTHH:mm:ss";
		#endregion

		#region -- Private Methods (Other)--
		private bool IsOldLog(ILog log)
		{
			// If no time defined, it's a completely new log.
			if (log.TimeStamp != null)
			{
				// If the log is for the last 5 days, don't consider it as being an old log
				DateTime time = log.TimeStamp.Value;
				if (time.Kind != DateTimeKind.Utc)
				{
					time = time.ToUniversalTime();
				}

				TimeSpan timeSpan = DateTime.UtcNow.Subtract(time);

				// Days counts whole days only, so an age of 5 days 23 hours is still recent.
				// Future timestamps give a negative span and are never old.
				return timeSpan.Days > 5;
			} // End of having a timestamp

			return false;
		} // End of IsOldLog
		#endregion
	} // End of MixpanelAnalytics
} // End of Zenvoro.Analytics
