using System;
using System.Collections.Generic;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Log.
	/// </summary>
	public interface ILog
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the ID.
		/// </summary>
		/// <value>The ID.</value>
		string ID
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the name of the event.
		/// </summary>
		/// <value>The name of the event.</value>
		string EventName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		string Message
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the value.
		/// </summary>
		/// <value>The value.</value>
		int? Value
		{
			// Value, TimeStamp and Duration are nullable, so an entry without a value can be told
			// apart from one whose value is zero.
			get;
			set;
		}

		/// <summary>
		/// Gets the time stamp.
		/// </summary>
		/// <value>The time stamp.</value>
		DateTime? TimeStamp
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the duration.
		/// </summary>
		/// <value>The duration.</value>
		TimeSpan? Duration
		{
			get;
			set;
		}

		/// <summary>
		/// The whole dictionary can be replaced, not just its entries, so a held reference may go
		/// stale after a set.
		/// </summary>
		Dictionary<string, string> Params
		{
			get;
			set;
		}

		int ParamsCount
		{
			get;
		}
		#endregion

		#region === Methods ===

		bool HasParam(string forKey);
		string GetParam(string forKey);
		void SetParam(string key, string val);
		bool RemoveParam(string key);
		void ClearParams();

		#endregion

		#region === Indexes ===

		string this[string paramKey]
		{
			get;
			set;
		}
		#endregion
	}
}
