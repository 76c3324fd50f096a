/*
 * Describes a read-only profile update: a MixpanelUpdateOperation applied to a key-to-object map,
 * with an IP, a nullable time and an ignore-time flag. A separate interface holds fixed profile
 * fields such as names, email, phone and a nullable creation time.
 */
using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	public enum MixpanelUpdateOperation
	{
		/// <summary>
		/// Zero makes Unknown the value of any operation left unassigned or defaulted.
		/// </summary>
		Unknown			= 0,
		Set				= 1,
		SetOnce			= 2,
		Add				= 3,
		Append			= 4,
		Union			= 5,
		Unset			= 6,
		Delete			= 7
	}

	public interface IMixpanelUpdateInstructions
	{
		#region === Get/Set Fields ===

		MixpanelUpdateOperation Operation
		{
			get;
		}

		Dictionary<string, object> Vals
		{
			get;
		}

		string IP
		{
			get;
		}

		DateTime? Time
		{
			get;
		}

		bool IgnoreTime
		{
			get;
		}
		#endregion
	}

	public interface IMixpanelUpdateInstructions_SpecialProperties
	{
		#region === Get/Set Fields ===

		string FirstName
		{
			get;
		}

		string LastName
		{
			get;
		}

		string Name
		{
			get;
		}

		string UserName
		{
			get;
		}

		DateTime? Created
		{
			get;
		}

		string Email
		{
			get;
		}

		string Phone
		{
			get;
		}
		#endregion
	}
}
