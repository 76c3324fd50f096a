using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Stores parameters for processing an instruction in Mixpanel for one or more profile updates on one profile/user.
	/// </summary>
	public interface IMixpanelUpdateInstructions : IMixpanelUpdateInstructions_SpecialProperties
	{
		/// <summary>
		/// The operation that will be performed to a user profile.
		/// </summary>
		MixpanelUpdateOperation Operation { get; set; }

		/// <summary>
		/// The value(s) to be associated or changed with the user profile, on a per-key basis.
		/// </summary>
		Dictionary<string, object> Vals { get; set; }

		/// <summary>
		/// The IP address recorded along with the tracking call. Defaults to the address of the requester or proxy; can be overrided. This is used by Mixpanel to find country, region, and city information for the requester.
		/// </summary>
		string IP { get; set; }

		/// <summary>
		/// Whether or not the tracking call should ignore the IP address of the requester. If true, sets 'IP' to '0'.
		/// </summary>
		bool IgnoreIP { get; set; }

		/// <summary>
		/// When $ignoreTime is true, Mixpanel will ignore the time portion of the $time property you send with your operation. If $ignoreTime is false (or not included), Mixpanel will use your provided $time as the exact time that the profile updates should occur. If no time is provided Mixpanel will use the current time.
		/// </summary>
		DateTime? Time { get; set; }

		/// <summary>
		/// Default value is false. If true, '$ignore_time' is sent with the update instead of '$time'.
		/// </summary>
		bool IgnoreTime { get; set; }
	}

	/// <summary>
	/// An interface that defines a special property class for Mixpanel updates that don't have proper mappings via raw 'Vals' assignments. Use this to get access to special properties.
	/// </summary>
	public interface IMixpanelUpdateInstructions_SpecialProperties
	{
		/// <summary>
		/// Typically used to save the first name of a user.
		/// </summary>
		string FirstName { get; set; }

		/// <summary>
		/// Typically used to save the last name of a user.
		/// </summary>
		string LastName { get; set; }

		/// <summary>
		/// Typically used to save the username of user, if it's different than the 'distinct_id' shown in Mixpanel.
		/// </summary>
		string UserName { get; set; }

		/// <summary>
		/// Always sets the two-part username (first name + last name). (Use FirstName or LastName to set the values individually.)
		/// </summary>
		String Name { get; set; }

		/// <summary>
		/// Sets the creation time of the user's profile (used to support ordering users by their 'creation' time).
		/// </summary>
		DateTime? Created { get; set; }

		/// <summary>
		/// Sets the email address of the user being updated.
		/// </summary>
		string Email { get; set; }

		/// <summary>
		/// Sets the phone number of the user being updated. Supports cell phones by detecting their support for SMS and MMS messaging logs.
		/// </summary>
		string Phone { get; set; }
	}

	/// <summary>
	/// The profile update operation to perform.
	/// </summary>
	public enum MixpanelUpdateOperation
	{
		/// <summary>
		/// This is the default for new instructions. BuildUpdateDataJSON returns an empty string
		/// for it, so no update URL is produced until a real operation is chosen.
		/// </summary>
		Unknown = 0,
		Set, // Sets the properties and 'overwrites' any existing property values to set.
		SetOnce, // Works just like the 'set' operation, however it only sets properties if they are not set already.
		/// <summary>
		/// Each value in Vals is written through CreateJSONValue as it is, so a number to add
		/// should be an int or float to stay unquoted.
		/// </summary>
		Add, // Adds to a property as a value, or a numerical increment. If the property doesn't exist, it's created using the added value.
		Append, // Adds to a property with a value as a list appended to the end of the list.
		/// <summary>
		/// Union is the only operation that wraps every value in a JSON list, for example "x"
		/// becomes ["x"]. Values that are already arrays are kept as they are.
		/// </summary>
		Union, // Works in the same manner as 'append', however it adds to a list if it's unique. If the property doesn't exist and the added value does not exist in the list, it's created as a new list.
		/// <summary>
		/// Only the keys of Vals are sent, as a JSON string array. Their values are ignored.
		/// </summary>
		Unset, // Deletes a property with the given properties, if they exist.
		/// <summary>
		/// Vals is ignored for this operation, and an empty string "" is sent as the operation
		/// value.
		/// </summary>
		Delete // Deletes the entire profile for the user.
	}

}// End of namespace
