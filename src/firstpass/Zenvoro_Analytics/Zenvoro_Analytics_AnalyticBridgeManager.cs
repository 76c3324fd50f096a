using Zenvoro.Content.Cache;
using Zenvoro.Logging;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Class that implements the IAnalyticBridgeManager interface that is generally only used by analytic bridges.
	/// </summary>
	public class AnalyticBridgeManager : IAnalyticBridgeManager {
		/// <summary>
		/// Returns the static instance of our cached analytic bridge manager (generally used over having direct references to bridges)
		/// </summary>
		/// <value>A IAnalyticBridgeManager instance</value>
		public static IAnalyticBridgeManager SharedInstance {
			get {
				// The manager is created on first access, and every later call returns that same
				// instance.
				if(cachedInstance == null) {
					cachedInstance = new AnalyticBridgeManager();
				}
				return cachedInstance;
			}
		}
		private static IAnalyticBridgeManager cachedInstance;

		/// <summary>
		/// A constructor that creates an empty bridge list
		/// </summary>
		public AnalyticBridgeManager() {
			bridges = new List<AnalyticUploadBehaviour>();
		}

		/// <summary>
		/// A list of all the native analytic bridges, includes cleanup on every look at them (See FindBridge() to see why for more).
		/// </summary>
		private List<AnalyticUploadBehaviour> bridges;

		/// <summary>
		/// Attempts to find an analytic bridge matching the given identifier. Prefers analytic bridges that are in memory but also searches the scene.
		/// </summary>
		/// <param name="identifier">Used to identify the attempted to find analytic bridge's name</param>
		/// <returns></returns>
		public IAnalyticBridge FindBridge(string identifier) {
			//extra cleanup
			bridges.RemoveAll(b => b == null);

			// The RemoveAll above uses Unity's overloaded null check, so destroyed bridges are
			// dropped before Identifier is read on them.
			AnalyticUploadBehaviour bridge = bridges.Find(b => b.Identifier == identifier);

			// The scene is searched only on a miss, because FindObjectsOfType scans every object
			// in the scene.
			if(bridge == null) {
				//maybe scene spawned one for us?
				AddBridgesFromScene();
				bridge = bridges.Find(b => b.Identifier == identifier);
			}

			// This is null when neither the list nor the scene holds a bridge with that
			// identifier.
			return bridge;
		}

		public IAnalyticBridge GetOrNewBridge(string identifier) {
			IAnalyticBridge bridge = FindBridge(identifier);

			if(bridge == null) {
				// The new GameObject is named after the identifier, and Identifier reads that name
				// back, so later FindBridge calls match it.
				AnalyticUploadBehaviour newAnalyticBridge = CreateNewBridge(identifier);
				bridges.Add(newAnalyticBridge);
				bridge = newAnalyticBridge;
			}

			return bridge;
		}

		/// <summary>
		/// Create's a new analytic bridge and gives it the given identifier (among other things...)
		/// </summary>
		/// <param name="identifier">The string identifier for the analytic bridge.</param>
		/// <returns>An AnalyticUploadBehaviour object</returns>
		private AnalyticUploadBehaviour CreateNewBridge(string identifier) {
			var newObj = new GameObject(identifier);
			var newAnalyticBridge = newObj.AddComponent<AnalyticUploadBehaviour>();
			return newAnalyticBridge;
		}

		/// <summary>
		/// Attempts to fine any analytic bridges not present within our list. This seems to be the general implementation all unity scene caches and misc uses.
		/// </summary>
		private void AddBridgesFromScene() {
			var bridgesFound = GameObject.FindObjectsOfType<AnalyticUploadBehaviour>();
			for(int i = 0; i < bridgesFound.Length; i++) {
				// Bridges already tracked are skipped, so the list never holds duplicates.
				if(!bridges.Contains(bridgesFound[i])) {
					bridges.Add(bridgesFound[i]);
				}
			}
		}
	}
}
