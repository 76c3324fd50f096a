using UnityEngine;
using Vuforia;
using Zenvoro.AR;

namespace Zenvoro.AR.QCAR {
	/// <summary>
	/// A tracking event handler for QCAR.
	/// This event handler is intended to work with the ARModuleManager for QCAR.
	/// </summary>
	public class ARModuleTrackableEventHandler : MonoBehaviour, ITrackableEventHandler
	{
		//********** TrackingEvent events **********//
		
		/// <summary>
		/// Delegate speficying TrackableFound and TrackableLost events caused by this event handler.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="TrackableBehaviour"/>
		/// The found or lost trackable.
		/// </param>
		public delegate void TrackingEvent(TrackableBehaviour trackable);

		/// <summary>
		/// The event invoked once a trackable is found
		/// </summary>
		public static event TrackingEvent Trackable_Found;

		/// <summary>
		/// The event invoked once a trackable is lost
		/// </summary>
		public static event TrackingEvent Trackable_Lost;
		
		
		
		
		
		/// <summary>
		/// registers with the TrackableBehavior to receive tracking events
		/// </summary>
		void Start()
		{
			// Without a TrackableBehaviour on the same game object, nothing is registered and this
			// handler never raises events. Unity's bool check also treats a destroyed component as
			// missing.
			mTrackableBehaviour = GetComponent<TrackableBehaviour>();
			if (mTrackableBehaviour)
			{
				mTrackableBehaviour.RegisterTrackableEventHandler(this);
			}
		}

		
		/// <summary>
		/// Is called each time the TrackableBehavior detected a change in its trackable (found, lost, ...).
		/// fires the required events in the "required" format.
		/// </summary>
		///
		/// <param name="previousStatus">
		/// A <see cref="TrackableBehaviour.Status"/>
		/// </param>
		///
		/// <param name="newStatus">
		/// A <see cref="TrackableBehaviour.Status"/>
		/// </param>
		public void OnTrackableStateChanged(
								TrackableBehaviour.Status previousStatus,
								TrackableBehaviour.Status newStatus
								)
		{
			// Only DETECTED and TRACKED count as found; every other status is reported as lost.
			// Listeners can therefore receive repeated found or lost reports for one trackable.
			if (newStatus == TrackableBehaviour.Status.DETECTED ||  
			    newStatus == TrackableBehaviour.Status.TRACKED)  // found trackable
			{
				if (Trackable_Found!=null)
				{
					// The events are static, so one subscriber hears from every handler instance
					// in the scene.
					Trackable_Found(mTrackableBehaviour);
				}
			}
			else                                                 // lost trackable
			{
				if (Trackable_Lost!=null)
				{
					Trackable_Lost(mTrackableBehaviour);
				}
			}
		}
		
		
		
		
		/// <summary>
		/// the QCAR trackable behavior this event handler is attached to
		/// </summary>
		private TrackableBehaviour mTrackableBehaviour;
	}
}
