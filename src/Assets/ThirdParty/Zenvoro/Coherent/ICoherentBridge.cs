using System;

using UnityEngine;

using Coherent.UI.Mobile;

namespace Zenvoro.Coherent
{
	#region === Delegates ===

	/// <summary>
	/// Passes the bridge, so one handler can serve several bridges.
	/// </summary>
	public delegate void CoherentBridgeDelegate(ICoherentBridge bridge);
	/// <summary>
	/// These three take no arguments, so a subscriber must already hold the bridge it wants to act
	/// on.
	/// </summary>
	public delegate void CoherentInitialised();
	public delegate void CoherentReadyForBindings();
	public delegate void CoherentReleasedBindings();

	/// <summary>
	/// Gets the frame ID, the path and whether this is the main frame, so a handler can decide per
	/// frame. The bool result is its answer.
	/// </summary>
	public delegate bool CoherentReadyForBindingsHandler(int frameId, string path, bool isMainFrame);
	/// <summary>
	/// Same parameters as the ready handler, so one method can be assigned to both.
	/// </summary>
	public delegate bool CoherentLostBindingsHandler(int frameId, string path, bool isMainFrame);

	public delegate void CoherentLoadFinished(string validatedPath, int statusCode);
	/// <summary>
	/// The detail form adds response headers, the frame ID and the main-frame flag to the path and
	/// status code.
	/// </summary>
	public delegate void CoherentLoadFinishedDetail(string validatedPath, int statusCode, HTTPHeader[] headers, int frameid, bool isMainFrame);
	
	public delegate void CoherentLoadFailed(string validatedPath, string error);
	/// <summary>
	/// The detail form adds the frame ID and the main-frame flag to the path and error.
	/// </summary>
	public delegate void CoherentLoadFailedDetail(string validatedPath, string error, int frameid, bool isMainFrame);
	
	/// <summary>
	/// An event whose delegate returns bool gives the raiser only the last subscriber's result when
	/// several are attached.
	/// </summary>
	public delegate bool CoherentURLRequest(string url);
	public delegate void CoherentURLProcessed(string url, bool requestAllowed);
	
	/// <summary>
	/// parsedUrl is an out parameter, so the handler must assign it on every path, even when it
	/// returns false.
	/// </summary>
	public delegate bool CoherentParseURLHandler(string url, out string parsedUrl);
	
	public delegate void CoherentNavigatedTo(string path);

	#endregion

	public interface ICoherentBridge
	{
		#region === Events ===

		/// <summary>
		/// Occurs when coherent initialised event.
		/// </summary>
		event CoherentInitialised CoherentInitialisedEvent;

		/// <summary>
		/// Occurs when ready for bindings event.
		/// Coherent requests global and object bindings between this UI context and what Coherent recognizes as an object in the loaded UI path.
		/// </summary>
		event CoherentReadyForBindings ReadyForBindingsEvent;

		/// <summary>
		/// Occurs when bindings release event.
		/// Coherent informs that it will no longer use the calls and binding between this UI context and what Coherent recognised as an object in the
		/// loaded UI path.
		/// Coherent might request the same bind again calls after that.
		/// </summary>
		event CoherentReleasedBindings BindingsReleasedEvent;

		/// <summary>
		/// Occurs when path load finished event, giving path and status code.
		/// </summary>
		event CoherentLoadFinished PathLoadFinishedEvent;
		/// <summary>
		/// Detail form of PathLoadFinishedEvent, for handlers that need headers or frame data.
		/// </summary>
		event CoherentLoadFinishedDetail PathLoadFinishedDetailEvent;

		/// <summary>
		/// Occurs when path load failed event, given path and error message.
		/// </summary>
		event CoherentLoadFailed PathLoadFailedEvent;
		/// <summary>
		/// Detail form of PathLoadFailedEvent, for handlers that need frame data.
		/// </summary>
		event CoherentLoadFailedDetail PathLoadFailedDetailEvent;

		/// <summary>
		/// Occurs when path request processing event handler.
		/// Called when Coherent requests processing of an URL. Must return true if the URL can be processed.
		/// </summary>
		event CoherentURLRequest PathRequestProcessingEventHandler;

		/// <summary>
		/// Occurs when path request processed event.
		/// Called when Coherent completes processing of an URL that was scheduled through PathRequestProcessingEventHandler.
		/// </summary>
		event CoherentURLProcessed PathRequestProcessedEvent;
		#endregion

		#region === Get/Set Fields ===

		/// <summary>
		/// Gets a value indicating whether this instance is initialised.
		/// </summary>
		/// <value><c>true</c> if this instance is initialised; otherwise, <c>false</c>.</value>
		bool IsInitialised
		{
			get;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is visible.
		/// </summary>
		/// <value><c>true</c> if this instance is visible; otherwise, <c>false</c>.</value>
		bool IsVisible
		{
			get;
			set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is ready for bindings.
		/// </summary>
		/// <value><c>true</c> if this instance is ready for bindings; otherwise, <c>false</c>.</value>
		bool IsReadyForBindings
		{
			get;
		}

		/// <summary>
		/// Gets or sets the ready for bindings handler.
		/// </summary>
		/// <value>The ready for bindings handler.</value>
		CoherentReadyForBindingsHandler ReadyForBindingsHandler
		{
			// This is a single delegate, not an event, so assigning it replaces any earlier
			// handler.
			get; set;
		}

		/// <summary>
		/// Gets or sets the lost bindings handler.
		/// </summary>
		/// <value>The lost bindings handler.</value>
		CoherentLostBindingsHandler BindingsLostHandler
		{
			// A single delegate, so assigning it replaces the previous one.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the parse URL handler.
		/// </summary>
		/// <value>The parse URL handler.</value>
		CoherentParseURLHandler ParseURLHandler
		{
			// A single delegate. The handler must set the out parameter before it returns.
			get; set;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is surface view.
		/// </summary>
		/// <value><c>true</c> if this instance is surface view; otherwise, <c>false</c>.</value>
		bool IsSurfaceView
		{
			get;
		}

		/// <summary>
		/// Gets the tex.
		/// </summary>
		/// <value>The tex.</value>
		Texture Tex
		{
			get;
		}

		/// <summary>
		/// Gets or sets the desired coherent view X position.
		/// </summary>
		/// <value>The desired coherent view X position.</value>
		int ViewX
		{
			// ViewX, ViewY, ViewWidth and ViewHeight cover the same area as ViewRect. This
			// interface does not say which wins when both are set.
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the desired coherent view Y position.
		/// </summary>
		/// <value>The desired coherent view Y position.</value>
		int ViewY
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the desired coherent view width.
		/// </summary>
		/// <value>The desired coherent view width.</value>
		int ViewWidth
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the desired coherent view height.
		/// </summary>
		/// <value>The desired coherent view height.</value>
		int ViewHeight
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the view rect.
		/// </summary>
		/// <value>The view rect.</value>
		Rect ViewRect
		{
			// Rect holds floats while the separate fields are ints, so values may lose their
			// fractional part when moving between them.
			get;
			set;
		}

		#endregion

		#region === Methods ===

		/// <summary>
		/// Sets the proxy object.
		/// </summary>
		/// <param name="toObj">To object.</param>
		void SetProxyObject(object toObj);

		/// <summary>
		/// Gets the proxy object.
		/// </summary>
		/// <returns>The proxy object.</returns>
		object GetProxyObject();

		string GetCurrentPath();

		/// <summary>
		/// Load the specified URL.
		/// </summary>
		/// <param name="url">URL.</param>
		void Load(string url);

		/// <summary>
		/// Execute the given JavaScript code.
		/// </summary>
		/// <param name="script">Script.</param>
		void ExecuteScript(string script);

		void TriggerEvent(string eventName);
		/// <summary>
		/// When no values are passed, overload resolution picks the single-argument TriggerEvent
		/// over this params form.
		/// </summary>
		void TriggerEvent(string eventName, params object[] vals);

		/// <summary>
		/// The handler is an untyped Delegate, so a signature mismatch is not caught at compile
		/// time.
		/// </summary>
		void RegisterEvent(Delegate handler);
		void RegisterEvent(string eventName, Delegate handler);

		/// <summary>
		/// The handler is an untyped Delegate, so a signature mismatch is not caught at compile
		/// time.
		/// </summary>
		void RegisterCall(Delegate handler);
		void RegisterCall(string methodName, Delegate handler);

		#endregion
	}
}
