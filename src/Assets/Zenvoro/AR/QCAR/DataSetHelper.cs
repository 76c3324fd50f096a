/*
 * Creates one DataSetHelperImpl on the first read of SharedInstance and returns that same instance
 * on every later read.
 */
namespace Zenvoro.AR.QCAR {
	public class DataSetHelper
	{
		static IDataSetHelper cachedInstance = null;
		
		public static IDataSetHelper SharedInstance {
			get {
				if (cachedInstance == null) cachedInstance = new DataSetHelperImpl();
				return cachedInstance;
			}
		}
	}
}
