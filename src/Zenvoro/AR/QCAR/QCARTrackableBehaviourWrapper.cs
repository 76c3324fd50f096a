using UnityEngine;
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	/// <summary>
	/// A wrapper class for IARTrackable based on a QCAR TrackableBehaviour.
	/// This should be nicer to use for ARModules.
	/// </summary>
	public class QCARTrackableBehaviourWrapper : IARTrackable
	{
		/// <summary>
		/// Instantiates a new QCARTrackableBehaviourWrapper wrapping a TrackableBehaviour.
		/// </summary>
		/// <param name="trackableBehaviour">
		/// A <see cref="TrackableBehaviour"/>
		/// the TrackableBehaviour to wrap.
		/// </param>
		public QCARTrackableBehaviourWrapper(TrackableBehaviour trackableBehaviour)
		{
			// There is no Equals override, so ARModuleManager identifies a wrapper by reference.
			// Create only one per TrackableBehaviour.
			SetTrackable(trackableBehaviour);
		}
		
		/// <summary>
		/// Changes the wrapped trackable object.
		/// </summary>
		/// <param name="trackableBehaviour">
		/// A <see cref="TrackableBehaviour"/>
		/// the new TrackableBehaviour to wrap.
		/// </param>
		public void SetTrackable(TrackableBehaviour trackableBehaviour)
		{
			// Changes what GameObject, Name and ID report without changing the wrapper's identity
			// in the manager's lists.
			this.trackableBehaviour = trackableBehaviour;
		}
		
		#region IARTrackable interface implementation
		
		/// <summary>
		/// Gets the game object represented by this trackable.
		/// </summary>
		/// <value>
		/// A <see cref="GameObject"/>
		/// </value>
		public GameObject GameObject  {   get{ return (trackableBehaviour!=null ? trackableBehaviour.gameObject : null); }   }
		
		/// <summary>
		/// Gets the name of this trackable.
		/// Uses the Name of the Trackable as the unique name for this trackable.
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/>
		/// </value>
		public string Name  {   get{ return (trackableBehaviour!=null && trackableBehaviour.Trackable!=null ? trackableBehaviour.Trackable.Name : null); }   }
		
		/// <summary>
		/// Gets the id of this trackable.
		/// Uses the ID of Trackable to identify trackables.
		/// </summary>
		/// <value>
		/// A <see cref="System.String"/>
		/// </value>
		public string ID  {   get{ return (trackableBehaviour!=null && trackableBehaviour.Trackable!=null ? trackableBehaviour.Trackable.ID.ToString() : null); }   }
		
		#endregion
		
		
		#region member attributes
		
		/// <summary>
		/// Compared with Unity's overloaded null check, so a destroyed behaviour makes GameObject,
		/// Name and ID return null.
		/// </summary>
		private TrackableBehaviour trackableBehaviour;
		
		#endregion
	}
}
