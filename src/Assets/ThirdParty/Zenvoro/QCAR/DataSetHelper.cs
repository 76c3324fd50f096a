/*
 * Manages Vuforia data sets: loading from an XML path, activating, deactivating and destroying
 * them singly or in bulk, and listing active and inactive sets and their trackables. It also
 * attaches ITrackableEventHandler components to one trackable or to a whole set.
 */
using UnityEngine;

using Vuforia;

namespace Zenvoro.AR.QCAR
{
	public delegate void StandardDataSetDelegate(DataSet dataSet);

	public interface IDataSetHelper
	{
		event StandardDataSetDelegate DataSetLoadedEvent;
		event StandardDataSetDelegate DataSetActivatedEvent;
		event StandardDataSetDelegate DataSetDeactivatedEvent;
		event StandardDataSetDelegate DataSetDestroyedEvent;

		/// <summary>
		/// Returns the DataSet and hands back an error message through the out parameter. pathType
		/// defaults to STORAGE_ABSOLUTE, so any other storage type must be passed explicitly.
		/// </summary>
		DataSet LoadDataSetAtPath(string xmlFilePath, out string errorMsg, QCARUnity.StorageType pathType = QCARUnity.StorageType.STORAGE_ABSOLUTE);

		bool ActivateDataSet(DataSet toActivate, bool deactivateOtherDataSets);
		bool DeactivateDataSet(DataSet dataSet);
		bool DeactivateAllActiveDataSets();
		bool DestroyDataSet(DataSet dataSet, bool destroyTrackables);
		bool DestroyAllInactiveDataSets(bool destroyTrackables);

		DataSet[] GetActiveDataSets();
		DataSet[] GetInactiveDataSets();

		TrackableBehaviour[] GetTrackableBehavioursInDataSet(DataSet fromDataSet);

		T AddEventHandler<T>(TrackableBehaviour toTrackable, bool addIfDifferentHandlerExists) where T : Component, ITrackableEventHandler;
		T[] AddEventHandlers<T>(DataSet toTrackablesInDataSet, bool addIfDifferentHandlerExists) where T : Component, ITrackableEventHandler;
	}
}
