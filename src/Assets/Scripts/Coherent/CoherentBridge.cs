/*
 * Wraps one CoherentUIView so game code can load pages, run scripts, trigger JavaScript events and
 * bind C# delegates without following the view's lifecycle itself. The constructor hooks the
 * view's creation, load, URL request and binding events, and the private handlers turn them into
 * this class's public events. Delegates registered before the page is ready for bindings are
 * queued in the pre-registered lists. OnReadyForBindings binds them and moves them to the
 * registered lists, and OnBindingsReleased moves them back so the next ready signal binds them
 * again. Position and size changes go through SetViewRect, which also moves an attached camera.
 */
using UnityEngine;
using System.Collections.Generic;
using Coherent.UI.Mobile;

namespace Zenvoro.Coherent
{	
	public class CoherentBridge : ICoherentBridge
	{
		// An object which will receive the call. If null, the calls are global.
		private object ProxyObject;
		
		// A list containing information for all registered event delegates
		private List<DelegateInfo> registeredEvents;

		// A list containing information about event delegates that can be registered, but have not yet been registered
		private List<DelegateInfo> preRegisteredEvents;

		// A list containing information for all registered call delegates
		private List<DelegateInfo> registeredMethods;

		// A list containing information about call delegates that can be registered, but have not yet been registered
		private List<DelegateInfo> preRegisteredMethods;
		
		// The view this bridge is linked to
		private CoherentUIView cachedView;
		
		/// <summary>
		/// A null view leaves the bridge with no subscriptions, and every query on it then returns
		/// its empty default (false, zero, null or an empty string).
		/// </summary>
		public CoherentBridge(CoherentUIView forView)
		{
			registeredEvents = new List<DelegateInfo>();
			preRegisteredEvents = new List<DelegateInfo>();
			registeredMethods = new List<DelegateInfo>();
			preRegisteredMethods = new List<DelegateInfo>();
			
			cachedView = forView;
			if(cachedView != null)
			{
				// If the native view does not exist yet, the bridge waits for the creation event.
				// Otherwise it runs the creation handler at once, so URL interception is still
				// turned on and CoherentInitialisedEvent still fires.
				if(!IsInitialised)
				{
					cachedView.OnViewCreated += OnViewCreated;
				}
				else
				{
					OnViewCreated(cachedView.View);
				}
				
				if(cachedView.IsReadyForBindings)
				{
					RegisterAllCachedDelegates();
				}
								
				cachedView.Listener.FinishLoad += OnLoadFinished;
				cachedView.Listener.FailLoad += OnLoadFailed;
				cachedView.Listener.URLRequest += OnURLRequest;
				
				// The ready and release handlers keep the registered and pre-registered lists in
				// step with the page's binding state.
				cachedView.OnReadyForBindings += OnReadyForBindings;
				cachedView.Listener.BindingsReleased += OnBindingsReleased;
			}
		}
		public event CoherentInitialised CoherentInitialisedEvent;
		public event CoherentReadyForBindings ReadyForBindingsEvent;
		public event CoherentReleasedBindings BindingsReleasedEvent;
		
		public event CoherentNavigatedTo NavigatedToPathEvent;
		
		public event CoherentLoadFinished PathLoadFinishedEvent;
		public event CoherentLoadFinishedDetail PathLoadFinishedDetailEvent;
		public event CoherentLoadFailed PathLoadFailedEvent;
		public event CoherentLoadFailedDetail PathLoadFailedDetailEvent;
		
		public event CoherentURLRequest PathRequestProcessingEventHandler;
		public event CoherentURLProcessed PathRequestProcessedEvent;

		public CoherentUIView View 
		{
			get
			{
				return cachedView;
			}	
		}
		
		/// <summary>
		/// Runs at finalization and detaches the handlers the constructor attached to the view and
		/// its listener.
		/// </summary>
		~CoherentBridge()
		{
			if(cachedView != null)
			{
				cachedView.OnViewCreated -= OnViewCreated;
				cachedView.OnReadyForBindings -= OnReadyForBindings;
				cachedView.Listener.BindingsReleased -= OnBindingsReleased;

				if(cachedView.Listener != null)
				{
					cachedView.Listener.FinishLoad -= OnLoadFinished;
					cachedView.Listener.FailLoad -= OnLoadFailed;
					cachedView.Listener.URLRequest -= OnURLRequest;
				}
			}
		}
		
		/// <summary>
		/// True only once the native View object exists, which is after the view's creation event.
		/// Load, ExecuteScript and GetCurrentPath do nothing until then.
		/// </summary>
		public bool IsInitialised 
		{
			get
			{
				if(View == null)
				{
					return false;
				}
				if(View.View == null)
				{
					return false;
				}
				return true;
			}
		}
		
		// Is the CoherentUIView visible
		public bool IsVisible 
		{
			get
			{
				if(View == null)
				{
					return false;
				}
				if(!View.enabled)
				{
					return false;
				}
				return true;
			}
			// Writes enabled only when the value actually changes.
			set 
			{
				if(View == null)
				{
					return;
				}
				if(View.enabled == value)
				{
					return;
				}
				View.enabled = value;
			}
		}
		
		public bool IsReadyForBindings 
		{
			get
			{	
				if(View == null)
				{
					return false;
				}
				return View.IsReadyForBindings;
			}
		}
		
		// Is the bridge linked to a surface view or to a view rendered on an object without a camera
		public bool IsSurfaceView 
		{
			get
			{
				// A view counts as a surface view if it reports itself as one, or if it has a
				// Renderer and no Camera, meaning it draws onto an object's material. For example,
				// a quad with a Renderer and no Camera gives true, while a view on a camera gives
				// false.
				if(!IsInitialised)
				{
					return false;
				}
				if(!View.IsSurfaceView)
				{
					if(View.GetComponent<Camera>() != null)
					{
						return false;
					}
					if(View.GetComponent<Renderer>() == null)
					{
						return false;
					}
				}
				return true;
			}	
		}
		
		public Texture Tex
		{
			get
			{
				if(!IsSurfaceView)
				{
					return null;
				}

				Renderer toRenderer = View.GetComponent<Renderer>();
				if(toRenderer == null)
				{
					return null;
				}

				if(toRenderer.material == null)
				{
					return null;
				}
				
				// A MobileSurfaceView is refreshed before its texture is returned, so the texture
				// reflects the current page content.
				if(View is MobileSurfaceView)
				{
					((MobileSurfaceView)View).UpdateView();
				}
					
				return toRenderer.material.mainTexture;
			}
		}

		// The X coordinate of the screen space rect the texture ocupies
		public int ViewX 
		{
			get
			{
				if(View == null)
				{
					return 0;
				}
				return View.XPos;
			}
			set
			{
				// Each of these setters rebuilds the full current rect, changes one field and
				// passes the whole rect on. Move and Resize therefore both run, with the other
				// three values unchanged.
				if(ViewX != value)
				{
					Rect newRect = GetViewRect();
					newRect.x = value;
					SetViewRect(newRect);
				}
			}
		}
		// The Y coordinate of the screen space rect the texture ocupies
		public int ViewY 
		{
			get
			{
				if(View == null)
				{
					return 0;
				}
				return View.YPos;
			}
			set
			{
				if(ViewY != value)
				{
					Rect newRect = GetViewRect();
					newRect.y = value;
					SetViewRect(newRect);
				}
			}
		}

		// The width of the screen space rect the texture ocupies
		public int ViewWidth 
		{
			get
			{
				if(View == null)
				{
					return 0;
				}
				return View.Width;
			}
			set
			{
				if(ViewWidth != value)
				{
					Rect newRect = GetViewRect();
					newRect.width = value;
					SetViewRect (newRect);
				}
			}
		}
		// The height of the screen space rect the texture ocupies
		public int ViewHeight 
		{
			get
			{
				if(View == null)
				{
					return 0;
				}
				return View.Height;
			}
			set
			{
				if(ViewHeight != value)
				{
					Rect newRect = GetViewRect();
					newRect.height = value;
					SetViewRect (newRect);
				}
			}
		}
		// The screen space rect the texture ocupies
		public Rect ViewRect
		{
			get
			{
				return GetViewRect();
			}
			set
			{
				// Compares against the new rect truncated to ints, because the view stores integer
				// positions. For example, x = 10.7 matches a current ViewX of 10, and that field
				// alone causes no update.
				bool changed = ViewX != (int)value.x || ViewY != (int)value.y
					        || ViewWidth != (int)value.width || ViewHeight != (int)value.height;
				if(changed)
				{
					SetViewRect(value);
				}
			}
		}
		
		// Get the proxy object for the given view
		public object GetProxyObject()
		{
			return ProxyObject;
		}
		
		// For calling methods on another proxy object other than the default global one
		public void SetProxyObject(object toObj)
		{
			ProxyObject = toObj;
		}
		
		// UI Control calls & properties
		
		public string GetCurrentPath()
		{
			if(View == null || View.View == null)
			{
				// Returns an empty string rather than null while the native view does not exist.
				return string.Empty;
			}
			return View.View.GetCurentViewPath();
		}
		
		// Loads a path in the UI Control
		public void Load(string url)
		{
			if(View == null || View.View == null)
			{
				return;
			}
			View.View.Load(url);
		}
		
		// Executes JavaScript code in the UI Control view's page context
		public void ExecuteScript(string script)
		{
			if(View == null || View.View == null)
			{
				return;
			}
			View.View.ExecuteScript(script);
		}
		
		// Javascript calls
		
		// To JS events
		public void TriggerEvent(string eventName)
		{
			// A null literal passed as the params argument arrives as a null array, which the
			// overload below treats as zero arguments.
			TriggerEvent(eventName, null);
		}
		
		public void TriggerEvent(string eventName, params object[] vals)
		{	
			// An empty name, or a page that is not yet ready for bindings, makes the call do
			// nothing; the event is not queued for later.
			if(string.IsNullOrEmpty(eventName))
			{
				return;
			}
			if(!IsReadyForBindings)
			{
				return;
			}

			if(View != null)
			{
				// Arguments go to the generic overload that matches their count, each typed as
				// object. From zero to eight are supported, and nine or more throw. For example,
				// TriggerEvent("score", 5, "x") uses the two-argument form.
				if(vals == null || vals.Length == 0)
				{
					View.View.TriggerEvent(eventName);
				}else if(vals.Length == 1)
				{
					View.View.TriggerEvent<object>(eventName, vals[0]);
				}else if(vals.Length == 2)
				{
					View.View.TriggerEvent<object, object>(eventName, vals[0], vals[1]);
				}else if(vals.Length == 3)
				{
					View.View.TriggerEvent<object, object, object>(eventName, vals[0], vals[1], vals[2]);
				}else if(vals.Length == 4)
				{
					View.View.TriggerEvent<object, object, object, object>(eventName, vals[0], vals[1], vals[2], vals[3]);
				}else if(vals.Length == 5)
				{
					View.View.TriggerEvent<object, object, object, object, object>(eventName, vals[0], vals[1], vals[2], vals[3], vals[4]);
				}else if(vals.Length == 6)
				{
					View.View.TriggerEvent<object, object, object, object, object, object>(eventName, vals[0], vals[1], vals[2], vals[3], vals[4], vals[5]);
				}else if(vals.Length == 7)
				{
					View.View.TriggerEvent<object, object, object, object, object, object, object>(eventName, vals[0], vals[1], vals[2], vals[3], vals[4], vals[5], vals[6]);
				}else if(vals.Length == 8)
				{
					View.View.TriggerEvent<object, object, object, object, object, object, object, object>(eventName, vals[0], vals[1], vals[2], vals[3], vals[4], vals[5], vals[6], vals[7]);
				}else
				{
					throw new System.NotImplementedException("TriggerEvent cannot currently handle more than 8 parameters.");
				}
			}
		}
		// ICoherentBridge interface implementation
		// From JS events
		public void RegisterEvent(System.Delegate handler)
		{	
			RegisterEvent(string.Empty, handler);
		}
		
		public void RegisterEvent(string eventName, System.Delegate handler)
		{
			if(handler == null)
			{
				return;
			}

			// An empty name falls back to the handler's method name, so a handler method named
			// OnScore registers as "OnScore".
			if(string.IsNullOrEmpty(eventName))
			{
				eventName = handler.Method.Name;
			}
			
			DelegateInfo newInfo= new DelegateInfo(eventName, handler);
			if(IsReadyForBindings)
			{
				PerformRegisterEvent(newInfo);
			}else
			{
				// Before readiness, an equal name-and-delegate pair is queued only once; the
				// struct's default equality compares both fields.
				if(!preRegisteredEvents.Contains(newInfo))
				{
					preRegisteredEvents.Add(newInfo);
				}
			}
		}	
		
		// To JS methods
		public void RegisterCall(System.Delegate handler)
		{
			RegisterCall(string.Empty, handler);
		}
		
		public void RegisterCall(string methodName, System.Delegate handler)
		{
			if(handler == null)
			{
				return;
			}
			
			// Follows the same naming and queuing rules as RegisterEvent, but binds through
			// BindCall and is tracked in the method lists.
			if(string.IsNullOrEmpty(methodName))
			{
				methodName = handler.Method.Name;
			}
			
			DelegateInfo newInfo = new DelegateInfo(methodName, handler);
			if(IsReadyForBindings)
			{
				PerformRegisterCall(newInfo);
			}else
			{
				if(!preRegisteredMethods.Contains(newInfo))
				{
					preRegisteredMethods.Add(newInfo);
				}
			}
		}
		
		public void UnregisterEvent(System.Delegate handler) 
		{	
			if(handler != null)
			{
				UnregisterEvent(handler.Method.Name);
			}
		}
		
		public void UnregisterEvent(string methodName) 
		{	
			if(string.IsNullOrEmpty(methodName))
			{
				return;
			}
			throw new System.NotImplementedException("Unregistering is not currently supported. " + methodName);
		}
		
		public void UnregisterCall(System.Delegate handler) 
		{
			if(handler != null)
			{
				UnregisterCall(handler.Method.Name);
			}
		}
		
		public void UnregisterCall(string methodName) 
		{	
			if(string.IsNullOrEmpty(methodName))
			{
				return;
			}
			throw new System.NotImplementedException("Unregistering is not currently supported. " + methodName);
		}
		
		// Processing bridge view events
		// ReadyForBindingsHandler returns true if OK to continue processing bindings
		public CoherentReadyForBindingsHandler ReadyForBindingsHandler { get; set; }
		public CoherentLostBindingsHandler BindingsLostHandler { get; set; }
		/// <summary>
		/// When this handler is set and returns true, its out value replaces the URL and the
		/// request is redirected.
		/// </summary>
		public CoherentParseURLHandler ParseURLHandler { get; set; }
		
		// Handlers for the relevant view listener events
		
		private void OnReadyForBindings(int frameId, string path, bool isMainFrame)
		{
			bool shouldContinue;
			if(ReadyForBindingsHandler != null)
			{
				shouldContinue = ReadyForBindingsHandler(frameId, path, isMainFrame);
			}else
			{
				// Without a custom handler, only main-frame readiness binds delegates. Child
				// frames becoming ready leave the queue untouched.
				shouldContinue = isMainFrame;
			}
			if(!shouldContinue)
			{
				return;
			}
			// Queued delegates are bound before readiness is announced, so ReadyForBindingsEvent
			// subscribers find them already bound.
			RegisterAllCachedDelegates();
			
			FireReadyForBindingsEvent();
		}

		private void OnBindingsReleased(int frameId, string path, bool isMainFrame)
		{
			bool shouldContinue;
			if(BindingsLostHandler != null)
			{
				shouldContinue = BindingsLostHandler(frameId, path, isMainFrame);
			}else
			{
				shouldContinue = isMainFrame;
			}
			if(shouldContinue)
			{
				// Registered entries move back to the pre-registered lists so that the next
				// OnReadyForBindings binds them again on the new page.
				foreach(DelegateInfo info in registeredEvents)
				{				
					preRegisteredEvents.Add(info);
				}
				
				foreach(DelegateInfo info in registeredMethods)
				{				
					preRegisteredMethods.Add(info);
				}
				
				registeredEvents.Clear();
				registeredMethods.Clear();
				
				FireBindingsReleasedEvent();
			}
		}

		private void OnLoadFinished(int frameid, string validatedPath, bool isMainFrame, int statusCode, HTTPHeader[] headers)
		{
			FirePathLoadFinishedEvent(validatedPath, statusCode, headers, frameid, isMainFrame);
		}

		private void OnLoadFailed(int frameId, string validatedPath, bool isMainFrame, string error)
		{
			FirePathLoadFailedEvent(validatedPath, error, frameId, isMainFrame);
		}
		
		private void OnNavigateTo(string path)
		{
			FireNavigatedToPathEvent(path);
		}
		
		private void OnViewCreated(View view)
		{
			// Interception routes each request from this view through OnURLRequest, which must
			// allow, deny or redirect it.
			view.InterceptURLRequests(true);
			FireCoherentInitialisedEvent();
		}

		private void OnURLRequest(string url, URLResponse urlResponse)
		{
			bool urlAllowed = true;
			
			// Do redirects before requests as there may be wrong url translations
			string redirectUrl = "";
			// A redirect answers the request immediately. No request handler runs and
			// PathRequestProcessedEvent does not fire.
			if(ParseURLHandler != null && ParseURLHandler(url, out redirectUrl))
			{
				url = redirectUrl;
				urlResponse.RedirectRequest(url);
				return;
			}

			if (PathRequestProcessingEventHandler != null)
			{
				System.Delegate[] invocationList = PathRequestProcessingEventHandler.GetInvocationList();
				if (invocationList != null)
				{
					// Every subscriber is called, even after one has denied, so each of them sees
					// each URL. A single false denies the request; for example, handlers returning
					// true, false, true deny it.
					for (int i = 0; i < invocationList.Length; ++i)
					{
						var handler = invocationList[i] as CoherentURLRequest;
						if (handler != null && !handler(url))
						{
							// If any handler says to deny a request we should believe them.
							urlAllowed = false;
						}
					}
				}
			}
			if (urlAllowed)
			{
				urlResponse.AllowRequest();
			}
			else
			{
				urlResponse.DenyRequest();
			}
			// Fires with the final decision after the response has been given.
			FirePathRequestProcessedEvent(url, urlAllowed);
		}
		
		// Utility functions
		private void RegisterAllCachedDelegates()
		{
			// Binds each queued delegate and then empties both queues. The Perform methods skip
			// entries that are already bound, so a pair queued again after a release is not bound
			// twice.
			foreach(DelegateInfo info in preRegisteredEvents)
			{				
				PerformRegisterEvent(info);
			}
			
			foreach(DelegateInfo info in preRegisteredMethods)
			{				
				PerformRegisterCall(info);
			}

			preRegisteredEvents.Clear();
			preRegisteredMethods.Clear();
		}
		
		private void PerformRegisterEvent(DelegateInfo toRegister)
		{
			if(View == null)
			{
				return;
			}
			// Skips a missing view, an entry with an empty name or a null handler, and a pair that
			// is already bound, so repeated calls bind only once.
			if(!toRegister.IsValid)
			{
				return;
			}
			if(registeredEvents.Contains(toRegister))
			{
				return;
			}
			
			Debug.Log("CoherentBridge.RegisteringEvent: " + toRegister.EventName);
			View.View.RegisterForEvent(toRegister.EventName, toRegister.Handler);
			registeredEvents.Add(toRegister);
		}
		
		// notes the registration of a call from a view
		private void PerformRegisterCall(DelegateInfo toRegister)
		{
			if(View == null)
			{
				return;
			}
			if(!toRegister.IsValid)
			{
				return;
			}
			if(registeredMethods.Contains(toRegister))
			{
				return;
			}

			
			Debug.Log("CoherentBridge.RegisteringCall: " + toRegister.EventName);
			View.View.BindCall(toRegister.EventName, toRegister.Handler);
			registeredMethods.Add(toRegister);
		}
		
		// Events
		
		private void FireCoherentInitialisedEvent()
		{
			if (CoherentInitialisedEvent != null)
			{
				CoherentInitialisedEvent();
			}
		}
		
		private void FireReadyForBindingsEvent()
		{
			if (ReadyForBindingsEvent != null)
			{
				ReadyForBindingsEvent();
			}
		}
		
		private void FireBindingsReleasedEvent()
		{
			if(BindingsReleasedEvent != null)
			{
				BindingsReleasedEvent();
			}
		}
		
		private void FireNavigatedToPathEvent(string url)
		{
			if (NavigatedToPathEvent != null)
			{
				NavigatedToPathEvent(url);
			}
		}

		private void FirePathRequestProcessedEvent(string url, bool requestAllowed)
		{
			if (PathRequestProcessedEvent != null)
			{
				PathRequestProcessedEvent(url, requestAllowed);
			}
		}
		
		private void FirePathLoadFinishedEvent(string validatedPath, int statusCode, HTTPHeader[] headers, int frameid, bool isMainFrame)
		{
			// Both the short and the detailed forms fire, the short one first.
			if(PathLoadFinishedEvent != null)
			{
				PathLoadFinishedEvent(validatedPath, statusCode);
			}
			if(PathLoadFinishedDetailEvent != null)
			{
				PathLoadFinishedDetailEvent(validatedPath, statusCode, headers, frameid, isMainFrame);
			}
				
		}

		private void FirePathLoadFailedEvent(string validatedPath, string error, int frameid, bool isMainFrame)
		{
			if(PathLoadFailedEvent != null)
			{
				PathLoadFailedEvent(validatedPath, error);
			}
			if(PathLoadFailedDetailEvent != null)
			{
				PathLoadFailedDetailEvent(validatedPath, error, frameid, isMainFrame);
			}
		}
		
		// Attempt to set the view rect
		private void SetViewRect(Rect toRect)
		{
			if(View == null)
			{
				return;
			}
			// When the view takes its size from its camera, the camera's pixel rect is moved too.
			// Its y is flipped to Screen.height minus the rect's bottom edge; for example, with
			// Screen.height 1080, y 100 and height 200 give a camera y of 780.
			if(View.UseCameraDimensions && View.GetComponent<Camera>() != null)
			{
				Rect cameraReadjusted = toRect;
				cameraReadjusted.y = Screen.height - (cameraReadjusted.y + cameraReadjusted.height);
				View.GetComponent<Camera>().pixelRect = cameraReadjusted;
			}

			// Values are truncated to ints, and the view is moved before it is resized.
			View.Move((int)toRect.x, (int)toRect.y);
			View.Resize((int)toRect.width, (int)toRect.height);			
		}
		
		private Rect GetViewRect()
		{
			// Returns an all-zero rect when there is no view.
			Rect result = new Rect();
			if(View != null)
			{
				result.x = View.XPos;
				result.y = View.YPos;
				result.width = View.Width;
				result.height = View.Height;
			}
			return result;
		}
		
		// A structure containing event name and delegate for storing the delegates
		private struct DelegateInfo
		{
			public string EventName;
			public System.Delegate Handler;
			
			public DelegateInfo(string EventName, System.Delegate Handler)
			{
				this.EventName = EventName;
				this.Handler = Handler;
			}
			
			/// <summary>
			/// Entries that fail this check are never bound, but they can still sit in the
			/// pre-registered lists until those are cleared.
			/// </summary>
			public bool IsValid
			{
				get
				{
					if(string.IsNullOrEmpty(EventName))
					{
						return false;
					}
					if(Handler == null)
					{
						return false;
					}
					return true;
				}
			}
		}
	}
}
