/*
 * Wraps a synchronous data set load from an absolute path in an operation. The iterator set up in
 * the constructor does the whole load on its first step. It throws with the helper's error
 * message, or when no set comes back; otherwise it stores the set for LoadedDataSet before ending.
 */
using UnityEngine;
using System.Collections;
using System;
using Vuforia;
using eldalio.Operations;

namespace Zenvoro.AR.QCAR {
	public class QCARDataSetLoadOp : SimpleOperation<IQCARDataSelLoadOp>, IQCARDataSelLoadOp {
		DataSet dataSet = null;
		public DataSet LoadedDataSet { get { return dataSet; } }

		public QCARDataSetLoadOp(string xmlFilePath) {
			this.curOp = this.LoadOperation(xmlFilePath);
		}
		
		IEnumerator LoadOperation(string xmlFilePath) {
			string loadError;
			DataSet loadedDataSet = DataSetHelper.SharedInstance.LoadDataSetAtPath(xmlFilePath, out loadError, Vuforia.QCARUnity.StorageType.STORAGE_ABSOLUTE);
			
			if (!string.IsNullOrEmpty(loadError))
				throw new Exception("Could not load data set at: "+xmlFilePath+": "+loadError);
			
			if (loadedDataSet == null)
				throw new Exception("Data set was not loaded successfully at: "+xmlFilePath);
			
			dataSet = loadedDataSet;
			
			yield break;
		}
	}
}
