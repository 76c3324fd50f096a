using UnityEngine;
using Coherent.UI.Mobile;

namespace Zenvoro.Coherent
{
	public delegate void URLDelegate(string url);
	/// <summary>
	/// data arrives as one string. Any structure inside it is for the handler to parse.
	/// </summary>
	public delegate void EventDelegate(string eventName, string data);

	/// <summary>
	/// Zenvoro coherent app listener interface.
	/// </summary>
	public interface IZenvoroCoherentAppListener
	{
		#region === Events ===

		/// <summary>
		/// Occurs when URL open message received.
		/// </summary>
		event URLDelegate URLOpenMessageReceived;

		event EventDelegate AnalyticsEventReceived;
		#endregion

		#region === Get/Set Fields ===

		/// <summary>
		/// A single callback, unlike URLOpenMessageReceived, so assigning it replaces the previous
		/// one.
		/// </summary>
		URLDelegate HandleOpenURLCB
		{
			get; set;
		}

		#endregion
	}
}
