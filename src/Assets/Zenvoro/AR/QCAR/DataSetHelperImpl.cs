/*
 * Wraps the Vuforia object tracker to load, activate, deactivate and destroy data sets, raising
 * the matching event after each successful change. The tracker is fetched or initialised on first
 * use and cached for later calls. Loading runs an iterator to completion within one call and turns
 * any exception it throws into an error message. Trackable behaviours are matched to a data set by
 * comparing trackable IDs with those the state manager reports. That lookup feeds both trackable
 * destruction and bulk event-handler attachment.
 */
using Vuforia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using eldalio.Events;

namespace Zenvoro.AR.QCAR {
	public class DataSetHelperImpl : IDataSetHelper {
		/// <summary>
		/// Filled by the imageTracker property on the first successful lookup. It stays null while
		/// both getting and initialising the tracker fail, so each access retries.
		/// </summary>
		ObjectTracker cachedImageTracker = null;
		
		/// <summary>
		/// Performs a synchronous QCAR DataSet load and raises DataSetLoadedEvent only once the load is complete.
		/// </summary>
		public DataSet LoadDataSetAtPath(string xmlFilePath, out string errorMsg, Vuforia.QCARUnity.StorageType pathType) {
			errorMsg = null;
			DataSet ret = null;
			// The callback runs only at the end of LoadDataSetOperation, after a successful Load,
			// so ret stays null when any earlier check throws.
			var load = new StandardDataSetDelegate((DataSet loadedDataSet)=>{
				ret = loadedDataSet;
			});
			
			var loadOp = this.LoadDataSetOperation(xmlFilePath, pathType, load);
			// Drives the iterator synchronously: its first step only yields, and the second runs
			// all checks and the load. A thrown exception ends the loop, and its message becomes
			// errorMsg.
			while (loadOp != null) {
				try {
					if (loadOp.MoveNext() == false) loadOp = null;
				} catch (Exception x) {
					errorMsg = x.Message;
					loadOp = null;
				}
			}
			
			// The loaded event fires only after the loop has ended, so handlers see a fully loaded
			// set; a failed load raises nothing.
			if (ret != null) RaiseDataSetLoadedEvent(ret);
			return ret;
		}
		
		public event StandardDataSetDelegate DataSetLoadedEvent;
		public event StandardDataSetDelegate DataSetActivatedEvent;
		public event StandardDataSetDelegate DataSetDeactivatedEvent;
		public event StandardDataSetDelegate DataSetDestroyedEvent;
		
		/// <summary>
		/// Looks up an existing ObjectTracker first and initialises one only when none exists. A
		/// null result is not cached, so the next access tries again.
		/// </summary>
		ObjectTracker imageTracker {
			get {
				if (this.cachedImageTracker == null) {
					this.cachedImageTracker = TrackerManager.Instance.GetTracker<Vuforia.ObjectTracker>();
					if (this.cachedImageTracker == null) {
						this.cachedImageTracker = TrackerManager.Instance.InitTracker<Vuforia.ObjectTracker>(); }
				}
				return this.cachedImageTracker;
			}
		}
		
		/// <summary>
		/// Returns false without touching the tracker for a null set or a missing tracker.
		/// Otherwise it deactivates and destroys the set, raises the destroyed event and returns
		/// true whatever the tracker's own calls report.
		/// </summary>
		public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables) {
			if (dataSet == null) return false;
			if (imageTracker == null) return false;
			
			if (destroyTrackables) {
				// Behaviours are gathered before DestroyDataSet runs, because the lookup reads the
				// set's trackables.
				imageTracker.DeactivateDataSet(dataSet);
				
				var trackablesToDestroy = GetTrackableBehavioursInDataSet(dataSet);
				if (trackablesToDestroy.Length > 0) {
					var stateManager = TrackerManager.Instance.GetStateManager();
					for (int i = 0; i < trackablesToDestroy.Length; i++) {
						// Each matched behaviour's trackable is destroyed through the state
						// manager before the data set itself is destroyed.
						stateManager.DestroyTrackableBehavioursForTrackable(trackablesToDestroy[i].Trackable, true);
					}
				}
				
				imageTracker.DestroyDataSet(dataSet, false);
			}
			else {
				// just remove it from the image
				imageTracker.DeactivateDataSet(dataSet);
				imageTracker.DestroyDataSet(dataSet, false);
			}
			
			RaiseDataSetDestroyedEvent(dataSet);
			return true;
		}
		
		/// <summary>
		/// Snapshots the inactive sets first and then destroys each one. A single failure sets the
		/// result to false but does not stop the rest; with no inactive sets the method returns
		/// true.
		/// </summary>
		public bool DestroyAllInactiveDataSets(bool destroyTrackables) {
			var inactiveDataSets = GetInactiveDataSets();
			
			bool allOk = true;
			foreach (var dataSet in inactiveDataSets) {
				if (DestroyDataSet(dataSet, destroyTrackables) == false) allOk = false;
			}
			
			return allOk;
		}
		
		/// <summary>
		/// With deactivateOtherDataSets set, every other active set is deactivated first. Sets are
		/// compared by Path, so a set that shares the target's path is left active. The activated
		/// event is raised only if the tracker accepts the activation.
		/// </summary>
		public bool ActivateDataSet(DataSet toActivate, bool deactivateOtherDataSets) {
			if (toActivate == null) return false;
			if (imageTracker == null) return false;
			
			if (deactivateOtherDataSets) {
				var activeDataSets = imageTracker.GetActiveDataSets();
				// Others are collected into a separate list first, so deactivation does not happen
				// while the tracker's active collection is being enumerated.
				List<DataSet> deactivateList = new List<DataSet>();
				
				if (activeDataSets != null) {
					foreach (var active in activeDataSets) {
						if (active != null && active.Path != toActivate.Path) {
							deactivateList.Add(active);
						}
					}
					
					for (int i = 0; i < deactivateList.Count; i++) {
						// Goes through DeactivateDataSet, so each deactivated set also raises the
						// deactivated event.
						DeactivateDataSet(deactivateList[i]);
					}
				}
			}
			
			if (imageTracker.ActivateDataSet(toActivate) == false) return false;
			RaiseDataSetActivatedEvent(toActivate);
			
			return true;
		}
		
		public bool DeactivateDataSet(DataSet dataSet) {
			if (dataSet == null) return false;
			if (imageTracker == null) return false;
			
			// The deactivated event fires only when the tracker reports success; a false result is
			// passed straight back.
			if (imageTracker.DeactivateDataSet(dataSet) == false) return false;
			RaiseDataSetDeactivatedEvent(dataSet);
			
			return true;
		}
		
		/// <summary>
		/// Iterates a copied array from GetActiveDataSets, so deactivation does not alter the
		/// collection being looped over. Returns true when nothing is active or when every
		/// deactivation succeeds.
		/// </summary>
		public bool DeactivateAllActiveDataSets() {
			var activeDataSets = GetActiveDataSets();
			
			bool allOk = true;
			foreach (var dataSet in activeDataSets) {
				if (DeactivateDataSet(dataSet) == false) allOk = false;
			}
			
			return allOk;
		}
		
		/// <summary>
		/// Copies the tracker's active sets into a new array; with no tracker the result is empty
		/// rather than null.
		/// </summary>
		public DataSet[] GetActiveDataSets() {
			List<DataSet> activeSets = new List<DataSet>();
			if (imageTracker != null) {
				activeSets.AddRange(imageTracker.GetActiveDataSets());
			}

			return activeSets.ToArray();
		}
		
		/// <summary>
		/// A set counts as inactive only when no active set has the same Path. Example: sets A and
		/// B both loaded from path p, with only A active, give no inactive sets.
		/// </summary>
		public DataSet[] GetInactiveDataSets() {
			List<DataSet> inactiveSets = new List<DataSet>();
			if (imageTracker != null) {
				var allDataSets = imageTracker.GetDataSets();
				var activeDataSets = imageTracker.GetActiveDataSets();
				
				foreach (var item in allDataSets) {
					var notActive = !activeDataSets.Any(ds=> ds.Path == item.Path);
					if (notActive) inactiveSets.Add(item);
				}
			}
			
			return inactiveSets.ToArray();
		}
		
		/// <summary>
		/// Scans every behaviour the state manager knows and keeps those whose trackable ID equals
		/// the ID of any trackable in the set, so the cost is behaviours times trackables. A null
		/// set, state manager or behaviour list yields an empty array.
		/// </summary>
		public TrackableBehaviour[] GetTrackableBehavioursInDataSet(DataSet fromDataSet) {
			List<TrackableBehaviour> result = new List<TrackableBehaviour>();
			
			if (fromDataSet != null) {
				var trackables = fromDataSet.GetTrackables();
				
				IEnumerable<TrackableBehaviour> activeTrackables = null;
				StateManager state = TrackerManager.Instance.GetStateManager();
				if (state != null) {
					activeTrackables = state.GetTrackableBehaviours();
				}
				
				if (activeTrackables != null) {
					foreach (var active in activeTrackables) {
						if (active != null) {
							foreach (var trackable in trackables) {
								if (trackable != null) {
									// The ID comparison is guarded, so an exception for one pair
									// only logs a warning and the scan continues.
									try {
										if (trackable.ID == active.Trackable.ID) result.Add(active);
									} catch (Exception x) {
										UnityEngine.Debug.LogWarning("Failed to convert "+trackable.Name+" to TrackableBehaviour. "+trackable.GetType()+". "+x.Message);
									}
								}
							}
						}
					}
				}
			}
			
			return result.ToArray();
		}
		
		// Even if you add an id by code you need to add an EventHandler to the image target to have a Vuforia::Trackable
		public T AddEventHandler<T>(TrackableBehaviour toTrackable, bool addIfDifferentHandlerExists)
		where T : UnityEngine.Component, ITrackableEventHandler {
			
			if (toTrackable == null) return null;
			
			var ourGameObject = toTrackable.gameObject;
			
			// An existing T on the object is returned as it is. Without one and with
			// addIfDifferentHandlerExists false, any other ITrackableEventHandler on the object
			// blocks the add, and null is returned. With the flag true, T is added even beside
			// another handler.
			var eventHandler = ourGameObject.GetComponent<T>();
			bool noEventHandler = eventHandler == null;
			if (noEventHandler && addIfDifferentHandlerExists == false) {
				// if no image target handler and we're not supposed to add type we should have found an existing handler
				var otherEventHandler = ourGameObject.GetComponent(typeof(ITrackableEventHandler));
				noEventHandler = otherEventHandler == null;
			}
			
			if (noEventHandler) {
				// Calling DefaultTrackableEventHandler.OnTrackingStatusChanged calls StateManager.EnableTrackableBehaviours then callsStateManager.EnableTrackableBehaviours only if one doesn't exist
				eventHandler = ourGameObject.AddComponent<T>();
			}
			
			return eventHandler;
		}
		
		// Even if you add an id by code you need to add an EventHandler to the image target to have a Vuforia::Trackable
		public T[] AddEventHandlers<T>(DataSet toTrackablesInDataSet, bool addIfDifferentHandlerExists)
		where T : UnityEngine.Component, ITrackableEventHandler {
			// Only handlers found or added are returned. Trackables blocked by another handler
			// type give null and are left out, so the array can be shorter than the trackable
			// list.
			var trackables = GetTrackableBehavioursInDataSet(toTrackablesInDataSet);
			
			List<T> result = new List<T>();
			for (int i = 0; i < trackables.Length; i++) {
				var trackable = trackables[i];
				if (trackable == null) continue;
				
				var eventHandler = AddEventHandler<T>(trackable, addIfDifferentHandlerExists);
				if (eventHandler != null) result.Add(eventHandler);
			}
			
			return result.ToArray();
		}
		
		/// <summary>
		/// The first MoveNext only yields. The second runs the checks in order (callback, manager
		/// present, manager initialised, file exists, tracker) and throws on the first failure;
		/// otherwise it creates and loads a set and passes it to the callback.
		/// </summary>
		IEnumerator LoadDataSetOperation(string filePath, Vuforia.QCARUnity.StorageType pathType, StandardDataSetDelegate loadCompleteCB) {
			
			// used to fire off load ops on a new frame, no more waiting
			yield return false;
			
			if (loadCompleteCB == null) throw new Exception(string.Format("Failed to provide a callback for {0}.", filePath));
			
			if (QCARManager.Instance == null) throw new Exception(string.Format("QCARManager doesn't appear to exist.", filePath));
			if (QCARManager.Instance.Initialized == false) throw new Exception(string.Format("QCARManager doesn't appear to be initialised.", filePath));
			
			if (DataSet.Exists(filePath, pathType) == false) throw new Exception(string.Format("Data set at {0} does not exist.", filePath));
			
			if (imageTracker == null) throw new Exception(string.Format("Failed to get an ImageTracker {0}.", filePath));
			
			// open the datafile
			DataSet dataSet = imageTracker.CreateDataSet();
			// On success the callback receives the set before the iterator ends, which is what
			// makes the caller's result non-null.
			if (dataSet.Load(filePath, pathType) == false) throw new Exception(string.Format("Failed to load DataSet at {0}.", filePath));
			
			// span a call to the supplied callback after loading successfully
			loadCompleteCB(dataSet);
		}
		
		/// <summary>
		/// Each raiser copies the event delegate to a local before the null check, so a handler
		/// removed in between cannot cause a null invocation.
		/// </summary>
		void RaiseDataSetLoadedEvent(DataSet dataSet) { var eventRef = this.DataSetLoadedEvent; if (eventRef != null) eventRef(dataSet); }
		void RaiseDataSetActivatedEvent(DataSet dataSet) { var eventRef = this.DataSetActivatedEvent; if (eventRef != null) eventRef(dataSet); }
		void RaiseDataSetDeactivatedEvent(DataSet dataSet) { var eventRef = this.DataSetDeactivatedEvent; if (eventRef != null) eventRef(dataSet); }
		void RaiseDataSetDestroyedEvent(DataSet dataSet) { var eventRef = this.DataSetDestroyedEvent; if (eventRef != null) eventRef(dataSet); }
	}
}
