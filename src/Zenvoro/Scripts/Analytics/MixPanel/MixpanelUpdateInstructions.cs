using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Stores parameters for processing an instruction in Mixpanel for one or more profile updates on one profile/user.
	/// </summary>
	public class MixpanelUpdateInstructions : IMixpanelUpdateInstructions
	{
		/// <summary>
		/// Every special property is stored here under a "$" key. Those keys are therefore sent
		/// through Vals with whatever Operation is set.
		/// </summary>
		private Dictionary<string, object> vals;

		#region -- Public Properties (CommonProfileValues) --
		/// <summary>
		/// Typically used to save the first name of a user.
		/// </summary>
		public string FirstName
		{
			get
			{
				return this.GetValStr("$first_name");
			}
			set
			{
				this.SetVal("$first_name", value);
			}
		}

		/// <summary>
		/// Typically used to save the last name of a user.
		/// </summary>
		public string LastName
		{
			get
			{
				return this.GetValStr("$last_name");
			}
			set
			{
				this.SetVal("$last_name", value);
			}
		}

		/// <summary>
		/// Typically used to save the username of user, if it's different than the 'distinct_id' shown in Mixpanel.
		/// </summary>
		public string UserName
		{
			get
			{
				return GetValStr("$username");
			}
			set
			{
				SetVal("$username", value);
			}
		}

		/// <summary>
		/// Always sets the two-part username (first name + last name). (Use FirstName or LastName to set the values individually.)
		/// </summary>
		public string Name
		{
			get
			{
				// The result is null only when both parts are missing. For example, "Ada" with no
				// last name gives "Ada", and "Ada" with "Lovelace" gives "Ada Lovelace".
				string firstName = this.FirstName;
				string lastName = this.LastName;

				if(firstName == null)
				{
					if (lastName == null)
					{
						return null;
					}

					firstName = string.Empty;
				}
				else
				{
					if (lastName == null)
						lastName = string.Empty;
				}

				string fullName = string.Format(
					"{0}{1}{2}",
					firstName,
					!string.IsNullOrEmpty(firstName) &&
					!string.IsNullOrEmpty(lastName) ? " " : string.Empty,
					lastName
					);

				return fullName;
			}
			set
			{
				string firstName, lastName;

				if (!string.IsNullOrEmpty(value))
				{
					// The split is at the last space, so "Mary Ann Smith" gives first "Mary Ann"
					// and last "Smith". " Smith" gives no first name, and "Ann " gives no last
					// name.
					int lastSpaceIndex = value.LastIndexOf(' ');
					if (lastSpaceIndex == -1)
					{
						// If no space is defined, assume it's all a first name.
						firstName = value;
						lastName = null;
					}
					else
					{
						// Treat the left side as the first name (which may be empty), and the right side as the last name.
						firstName = value.Substring(0, lastSpaceIndex);
						lastName = value.Substring(lastSpaceIndex + 1);

						if (firstName.Length == 0)
							firstName = null;

						if (lastName.Length == 0)
							lastName = null;
					}
				}
				else
				{
					// Getting an empty name, including the empty string, will be treated as just erasing the profile's name properties.
					firstName = null;
					lastName = null;
				}

				// A null part removes its "$" key from vals instead of storing null.
				this.FirstName = firstName;
				this.LastName = lastName;
			}
		}

		/// <summary>
		/// Sets the creation time of the user's profile (used to support ordering users by their 'creation' time).
		/// </summary>
		public DateTime? Created
		{
			get { return this.GetValDateTime("$created"); }
			// The date is stored as a formatted string, so reading Created back parses it as UTC
			// with seconds precision.
			set { this.SetVal("$created", value != null ? MixpanelAnalytics.DateTimeToString(value.Value) : null); }
		}

		/// <summary>
		/// Sets the email address of the user being updated.
		/// </summary>
		public string Email
		{
			get 
			{
				return this.GetValStr("$email"); 
			}
			set 
			{ 
				this.SetVal("$email", value); 
			}
		}

		/// <summary>
		/// Sets the phone number of the user being updated. Supports cell phones by detecting their support for SMS and MMS messaging logs.
		/// </summary>
		public string Phone
		{
			get
			{
				return this.GetValStr("$phone");
			}
			set
			{
				this.SetVal("$phone", value);
			}
		}
		#endregion

		#region -- Public Properties (Parameters) --
		/// <summary>
		/// The operation that will be performed to a user profile.
		/// </summary>
		public MixpanelUpdateOperation Operation { get; set; }

		/// <summary>
		/// The value(s) to be associated or changed with the user profile, on a per-key basis.
		/// </summary>
		public Dictionary<string, object> Vals
		{
			get
			{
				return vals;
			}
			set
			{
				// Null empties the current dictionary and never stores null. A non-null dictionary
				// is kept by reference, so later changes by the caller show up here.
				if (value == null)
				{
					vals.Clear();
				}
				else
					vals = value;
			}
		}


		/// <summary>
		/// The IP address recorded along with the tracking call. Defaults to the address of the requester or proxy; can be overrided. This is used by Mixpanel to find country, region, and city information for the requester.
		/// </summary>
		public string IP { get; set; }

		/// <summary>
		/// Whether or not the tracking call should ignore the IP address of the requester. If true, sets 'IP' to '0'.
		/// </summary>
		public bool IgnoreIP
		{
			get
			{
				// IgnoreIP is derived from IP and has no storage of its own.
				return this.IP == "0";
			}
			set
			{
				if (value)
				{
					this.IP = "0";
				}
				else if (this.IgnoreIP)
				{
					// Setting false clears IP only when it is "0", so a custom IP is kept.
					this.IP = null;
				}
			}
		}

		/// <summary>
		/// When $ignoreTime is true, Mixpanel will ignore the time portion of the $time property you send with your operation. If $ignoreTime is false (or not included), Mixpanel will use your provided $time as the exact time that the profile updates should occur. If no time is provided Mixpanel will use the current time.
		/// </summary>
		public DateTime? Time { get; set; }

		/// <summary>
		/// Default value is false. If true, '$ignore_time' is sent with the update instead of '$time'.
		/// </summary>
		public bool IgnoreTime { get; set; }
		#endregion

		#region -- Constructors --
		public MixpanelUpdateInstructions()
		{
			// Until Operation is changed from Unknown, BuildUpdateDataJSON produces no JSON.
			this.Operation = MixpanelUpdateOperation.Unknown;
			this.vals = new Dictionary<string, object>();
		}
		#endregion

		#region -- Other Properties --
		public object this[string paramKey]
		{
			get
			{
				return this.GetVal(paramKey);
			}
			set
			{
				this.SetVal(paramKey, value);
			}
		}

		public object GetVal(string forKey)
		{
			return this.PerformGetVal(forKey);
		}

		public void SetVal(string forKey, object val)
		{
			this.PerformSetVal(forKey, val);
		}
		#endregion

		#region -- Internal Properties --
		private object PerformGetVal(string forKey)
		{
			if (forKey == null)
			{
				return null;
			}

			if (this.vals == null)
			{
				return null;
			}

			if (!vals.ContainsKey(forKey))
			{
				return null;
			}

			return this.vals[forKey];
		} // End of PerformGetVal

		private bool? GetValBool(string forKey)
		{
			object inValue = this.GetVal(forKey);
			// Any value that is not a boxed bool gives null. For example, an int 1 gives null.
			return inValue as bool?;
		} // End of GetValBool

		private long? GetValLong(string forKey)
		{
			object inValue = this.GetVal(forKey);
			// A boxed int is not a long?, so values stored as int read back as null.
			return inValue as long?;
		} // End of GetValLong

		private string GetValStr(string forKey)
		{
			object inValue = this.GetVal(forKey);
			return inValue != null ? inValue.ToString() : null;
		} // End of GetValStr

		private DateTime? GetValDateTime(string forKey)
		{
			object inValue = this.GetVal(forKey);

			// Handle string -> DateTime? conversion if the value is a string
			if (inValue is string)
			{
				// Strings are parsed with the shared time format, and unparsable text gives null.
				return MixpanelAnalytics.DateTimeFromString(inValue.ToString());
			}

			// Otherwise, cast it back into a DateTime and see if it works out. If not, return null.
			return inValue as DateTime?;
		} // End of GetValDateTime

		private void PerformSetVal(string forKey, object val)
		{
			// keepValIfNull is always false on this path, so assigning null through the public
			// setters removes the key.
			this.SetVal(forKey, val, false);
		} // End of PerformSetVal

		private void SetVal(string forKey, object val, bool keepValIfNull)
		{
			if (string.IsNullOrEmpty(forKey))
				return;

			// A null or empty key is ignored, and a null value removes the entry instead of being
			// stored.
			if (val == null && !keepValIfNull)
			{
				// Remove the value from the associative array if the caller passed in null.
				if (this.vals != null)
				{
					this.vals.Remove(forKey);
				}

				return;
			}

			// Initialize the dictionary on access.
			if (this.vals == null)
			{
				this.vals = new Dictionary<string, object>();
			}

			// Assign the value in the dictionary.
			this.vals[forKey] = val;
		} // End of SetVal
		#endregion

	} // End of 'MixpanelUpdateInstructions'
} // End of namespace
