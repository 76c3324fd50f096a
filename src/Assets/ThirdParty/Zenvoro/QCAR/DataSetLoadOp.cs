/*
 * Exposes a read-only LoadedDataSet of the Vuforia DataSet type.
 */
using UnityEngine;


namespace Zenvoro.AR.QCAR
{
	public interface IQCARDataSelLoadOp
	{
		Vuforia.DataSet LoadedDataSet { get; }
	}
}
