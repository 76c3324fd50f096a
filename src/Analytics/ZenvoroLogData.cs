/*
 * Defines Log, a mutable struct that holds one analytics record and converts it to and from a flat
 * cache string. A record has an id, an event name, a message, an optional value, timestamp and
 * duration, and string key/value params. ToCacheString writes each set field as a letter-tagged
 * token ended by "%a". CreateFromCacheString splits on that separator and acts on each token's
 * first letter, so both methods must agree on tags and formats. The Params getter creates the
 * params dictionary lazily, and because Log is a struct, copies share whatever dictionary
 * reference exists when the copy is made.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
    public struct Log : ILog
    {
        /// <summary>
        /// Backing store for Params, where null means no params; ParamsCount reads it directly, so
        /// it reports 0 without allocating.
        /// </summary>
        private Dictionary<string, string> cachedParams;

        /// <summary>
        /// Chaining to this() zero-initialises every field first, which a struct constructor needs
        /// before it can assign auto-properties.
        /// </summary>
        public Log(string id) : this()
        {
            this.ID = id;
        }

        public Log(string id, string eventName) : this()
        {
            this.ID = id;
            this.EventName = eventName; 
        }

        public Log(string id, string eventName, string message) : this()
        {
            this.ID = id;
            this.EventName = eventName;
            this.Message = message;
        }

        public Log(ILog other) : this(other, false)
        {
        }

        /// <summary>
        /// With copyParamsAsReference true, the new log shares the other log's dictionary, so later
        /// SetParam calls on either log are seen by both; false makes an independent copy.
        /// </summary>
        public Log(ILog other, bool copyParamsAsReference) : this()
        {
            Set(other, copyParamsAsReference);
        }

		/// <summary>
		/// Marks the end of each token in the cache string, while the secondary separator splits a
		/// param token into key and value. Escaped content turns a literal '%' into "%25", so text
		/// can never pair a raw '%' with 'a' or 'b' to fake a separator.
		/// </summary>
		private static readonly string separatorString = "%a";
		private static readonly string secondarySeparatorString = "%b";
		private static readonly string[] separatorSplitArray = new string[] { separatorString };

        public static Log Create(string ID = null, string EventName = null, string Message = null, int? Value = null, DateTime? TimeStamp = null, TimeSpan? Duration = null, Dictionary<string, string> Params = null)
        {
            return new Log(){ 
				ID = ID, 
				EventName = EventName, 
				Message = Message,
				Value = Value,
				TimeStamp = TimeStamp,
				Duration = Duration,
				Params = Params
			};
        }

        public string ID { get; set; }
        public string EventName { get; set; }
        public string Message { get; set; }
        public int? Value { get; set; }
        public DateTime? TimeStamp { get; set; }
        public TimeSpan? Duration { get; set; }

		/// <summary>
		/// The getter never returns null: it allocates an empty dictionary on first read and keeps
		/// it in this struct instance.
		/// </summary>
		public Dictionary<string, string> Params
		{
			get
			{
				if (cachedParams == null)
				{
					cachedParams = new Dictionary<string, string>();
				}
				return cachedParams;
			}
			set
			{
				cachedParams = value;
			}
		}

		public int ParamsCount
		{
			get
			{
				return cachedParams != null ? cachedParams.Count : 0;
			}
		}

		public void Set(ILog other, bool copyParamsAsReference)
		{
			ID = other.ID;
			EventName = other.EventName;
			Message = other.Message;
			Value = other.Value;
			TimeStamp = other.TimeStamp;
			Duration = other.Duration;
			if (copyParamsAsReference)
			{
				SetParams(other.Params);
			}
			else
			{
				CopyParams(other.Params);
			}
		}

		/// <summary>
		/// Null or empty keys are ignored silently. A null value is stored, and reading it returns
		/// null just as a missing key does.
		/// </summary>
		public void SetParam(string key, string val)
		{
			if (string.IsNullOrEmpty(key)) return;

			if (Params == null)
			{
				Params = new Dictionary<string, string>();
			}

			Params[key] = val;
		}

		public void SetParams(Dictionary<string, string> toParams)
		{
			Params = toParams;
		}

		public void CopyParams(Dictionary<string, string> fromParams)
		{
			Params = (fromParams == null) ? null : new Dictionary<string, string>(fromParams);
		}

		/// <summary>
		/// When the last entry is removed, the dictionary reference is dropped and the log returns
		/// to its no-params state.
		/// </summary>
		public bool RemoveParam(string key)
		{
			if (Params == null) return false;
			if (!Params.Remove(key)) return false;
			if (Params.Count == 0) Params = null;
			return true;
		}

		public bool HasParam(string forKey)
		{
			if (string.IsNullOrEmpty(forKey)) return false;
			if (Params == null) return false;
			return Params.ContainsKey(forKey);
		}

		public string GetParam(string forKey)
		{
			if (!HasParam(forKey)) return null;
			return Params[forKey];
		}

		/// <summary>
		/// Clear empties the dictionary object itself, so any other log that shares it by reference
		/// also loses its entries before this log drops the reference.
		/// </summary>
		public void ClearParams()
		{
			if (Params != null)
			{
				Params.Clear();
				Params = null;
			}
		}

		public string this[string paramKey]
		{
			get { return GetParam(paramKey); }
			set { SetParam(paramKey, value); }
		}

		public string ToCacheString()
		{
			return ToCacheString(this);
		}

		private static string EscapeString(string str)
		{
			return (str != null) ? Uri.EscapeDataString(str) : string.Empty;
		}

		private static string UnescapeString(string str)
		{
			return (str != null) ? Uri.UnescapeDataString(str) : string.Empty;
		}

		/// <summary>
		/// Example: ID "a b", EventName null, Value 5 and a UTC timestamp of 100 ticks give
		/// "i.a%20b%ae.%am.%av.5%at.100-u%a". A null ID, EventName or Message is written as empty,
		/// so it comes back as an empty string rather than null. A null Value, TimeStamp or
		/// Duration is left out.
		/// </summary>
		public static string ToCacheString(ILog log)
		{
			if (log != null)
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();

				sb.Append(string.Format("i.{0}{1}", EscapeString(log.ID), separatorString));
				sb.Append(string.Format("e.{0}{1}", EscapeString(log.EventName), separatorString));
				sb.Append(string.Format("m.{0}{1}", EscapeString(log.Message), separatorString));
				if (log.Value != null)
				{
					sb.Append(string.Format("v.{0}{1}", log.Value, separatorString));
				}
				if (log.TimeStamp != null)
				{
					DateTime timestamp = log.TimeStamp.Value;

					string timestampKind;
					switch (timestamp.Kind)
					{
						case DateTimeKind.Utc: timestampKind = "-u"; break;
						case DateTimeKind.Local: timestampKind = "-l"; break;
						default: timestampKind = string.Empty; break;
					}

					sb.Append(string.Format("t.{0}{1}{2}", timestamp.Ticks, timestampKind, separatorString));
				}
				if (log.Duration != null)
				{
					sb.Append(string.Format("d.{0}{1}", log.Duration.Value.Ticks, separatorString));
				}

				var parameters = log.Params;
				if (parameters != null && parameters.Count > 0)
				{
					foreach (var kp in parameters)
					{
						// Each param becomes "p.<key>%b<value>%a" with both parts escaped, and the
						// dictionary's enumeration order sets the token order.
						sb.Append(string.Format("p.{0}{1}{2}{3}",
							EscapeString(kp.Key),
							secondarySeparatorString,
							EscapeString(kp.Value),
							separatorString));
					}
				}

				return sb.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// Tokens are read in order, and a later token with the same tag overwrites an earlier one.
		/// Tokens shorter than two characters and unknown tags are skipped, and the second
		/// character is dropped without being checked. Null or empty input yields a default Log
		/// with every field null.
		/// </summary>
		public static Log CreateFromCacheString(string str)
		{
			Log log;
			log = new Log();
			if (!string.IsNullOrEmpty(str))
			{
				string[] components = str.Split(separatorSplitArray, StringSplitOptions.RemoveEmptyEntries);
				if (components.Length > 0)
				{
					for (int i = 0; i < components.Length; i++)
					{
						string component = components[i];
						if (component.Length < 2)
						{
							continue;
						}

						string content = component.Substring(2);
						switch (component[0])
						{
							case 'i':
							{
								log.ID = UnescapeString(content);
								break;
							}
							case 'e':
							{
								log.EventName = UnescapeString(content);
								break;
							}
							case 'm':
							{
								log.Message = UnescapeString(content);
								break;
							}
							case 'v':
							{
								int value;
								if (int.TryParse(content, out value))
								{
									log.Value = value;
								}
								break;
							}
							case 't':
							{
								// DateTime ticks are never negative, so a '-' can only start the
								// kind suffix; for example "100-u" gives kind Utc and content
								// "100".
								int separatorIndex = content.IndexOf('-');
								DateTimeKind kind;
								if (separatorIndex != -1)
								{
									switch (content[separatorIndex + 1])
									{
										case 'l': kind = DateTimeKind.Local; break;
										case 'u': kind = DateTimeKind.Utc; break;
										default: kind = DateTimeKind.Unspecified; break;
									}
									content = content.Substring(0, separatorIndex);
								}
								else
								{
									kind = DateTimeKind.Unspecified;
								}

								long timestamp;
								if (long.TryParse(content, out timestamp))
								{
									log.TimeStamp = new DateTime(timestamp, kind);
								}
								break;
							}
							case 'd':
							{
								long duration;
								// Duration ticks may be negative, which long.TryParse accepts; a
								// value that fails to parse leaves Duration null.
								if (long.TryParse(content, out duration))
								{
									log.Duration = new TimeSpan(duration);
								}
								break;
							}
							case 'p':
							{
								if (log.Params == null)
								{
									log.Params = new Dictionary<string, string>();
								}
								// A separator at index 0 (an empty key) or no separator at all
								// (-1) drops the param; otherwise a repeated key keeps its last
								// value.
								int separatorIndex = content.IndexOf(secondarySeparatorString);
								if (separatorIndex > 0 && separatorIndex != 0)
								{
									log.Params[UnescapeString(content.Substring(0, separatorIndex))] = UnescapeString(content.Substring(separatorIndex + secondarySeparatorString.Length));
								}
								break;
							}
						}
					}
				}
			}
			return log;
		}
    }
}
