using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Coherent.UI.Mobile;

namespace Zenvoro.Coherent
{
	/// <summary>
	/// Static registry holding at most one bridge per CoherentUIView, created on demand.
	/// </summary>
	public class CoherentBridgeManager {
		
		static List<CoherentBridge> cachedBridges = new List<CoherentBridge>();
		static ICoherentBridge cachedPrimaryInstance;
		public static event CoherentBridgeDelegate BridgeCreatedEvent;
		public static event CoherentBridgeDelegate BridgeRemovedEvent;
		
		// Returns a list of all the bridges associated with views
		private static List<CoherentBridge> Bridges
		{
			get
			{
				// ToList copies the matches before any removal, so the list is not changed during
				// enumeration. Destroyed Unity views compare equal to null, so every read of
				// Bridges prunes their bridges and raises BridgeRemovedEvent.
				IEnumerable<CoherentBridge> obsoletetBridges = cachedBridges.Where(b => b.View == null).ToList();
				foreach(CoherentBridge toRemove in obsoletetBridges)
				{
					cachedBridges.Remove(toRemove);
					FireBridgeRemovedEvent(toRemove);
				}
				return cachedBridges;
			}
		}
		
		// Generic interface to use for a singular view
		public static ICoherentBridge PrimaryInstance 
		{
			get
			{
				// The primary view is searched for again when the cached bridge has been pruned,
				// or was never found. It stays null if the scene has no CoherentUIView.
				if(cachedPrimaryInstance == null || !Bridges.Contains(cachedPrimaryInstance as CoherentBridge))
				{
					CoherentUIView primaryBridgeView = FindPrimaryViewInScene();
					
					// If there is no Primary marked view, then grab the first
					if(primaryBridgeView == null)
					{
						primaryBridgeView = UnityEngine.Object.FindObjectOfType<CoherentUIView>();
					}
					
					// if we have a view, create a bridge so it can be used as a generic interface
					if(primaryBridgeView != null)
					{
						cachedPrimaryInstance = BridgeFor(primaryBridgeView);
					}
				}
				return cachedPrimaryInstance;
			}
		}
		
		// Get a generic interface to a given view instance
		public static ICoherentBridge BridgeFor(string viewName)
		{
			ICoherentBridge bridge = FindCachedBridgeFor(viewName);
			// Not cached, so the scene is searched by object name. A view that is not found gives
			// a null bridge.
			if(bridge == null)
			{
				// Else search the scene for an object with:
				bridge = BridgeFor(FindViewInScene(viewName));
				
			}
			return bridge;
		}
		
		public static ICoherentBridge BridgeFor(CoherentUIView view)
		{
			ICoherentBridge bridge = FindCachedBridgeFor(view);
			if(bridge == null && view != null)
			{
				// If we have to wait for View Creation, wait.
				// Setting the texture up is sufficient however
				CoherentBridge newBridge = new CoherentBridge(view);
				Bridges.Add(newBridge);
				bridge = newBridge;
				FireBridgeCreatedEvent(bridge);
			}
			return bridge;
		}
		
		// Utility to get a cached bridge
		private static ICoherentBridge FindCachedBridgeFor(string viewName)
		{
			// Bridges has just pruned null views, so b.View is not null here.
			return Bridges.FirstOrDefault(b => b.View.name == viewName);
		}
		
		private static ICoherentBridge FindCachedBridgeFor(CoherentUIView view)
		{
			if(view == null)
			{
				return null;
			}
			return Bridges.FirstOrDefault(b => b.View == view);
		}
		
		private static CoherentUIView FindPrimaryViewInScene()
		{
			CoherentUIView[] views = UnityEngine.Object.FindObjectsOfType<CoherentUIView>();
			foreach(CoherentUIView toCheck in views)
			{
				// The primary view is the first one found with this tag.
				if(toCheck.tag == "PrimaryCoherentView")
				{
					return toCheck;
				}
			}
			return null;
		}
		
		// Searches for the first CoherentUIView with the given name.
		private static CoherentUIView FindViewInScene(string viewName)
		{
			CoherentUIView[] views = UnityEngine.Object.FindObjectsOfType<CoherentUIView>();
			foreach(CoherentUIView toCheck in views)
			{
				if(toCheck.name == viewName)
				{
					return toCheck;
				}
			}
			return null;
		}
		
		private static void FireBridgeCreatedEvent(ICoherentBridge bridge)
		{
			if(BridgeCreatedEvent != null)
			{
				BridgeCreatedEvent(bridge);
			}
		}

		private static void FireBridgeRemovedEvent(ICoherentBridge bridge)
		{
			if(BridgeRemovedEvent != null)
			{
				BridgeRemovedEvent(bridge);
			}

		}
	}
}
