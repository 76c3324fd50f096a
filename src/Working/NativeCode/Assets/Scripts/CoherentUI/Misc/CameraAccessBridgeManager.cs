/*
 * Gives out one lazily created ICameraAccessBridge, always a CameraAccessBridgeAndroid.
 * DestroySharedInstance disposes it and clears it, so the next read of SharedInstance builds a
 * fresh one.
 */
#region usings
using Brilarex;
#endregion

namespace Brilarex.Utils 
{
	public class CameraAccessBridgeManager
	{
		#region vars
		private static ICameraAccessBridge cachedInstance = null;
		#endregion
		
		#region properties
		public static ICameraAccessBridge SharedInstance 
		{
			get {
				if (CameraAccessBridgeManager.cachedInstance == null) {
					CameraAccessBridgeManager.cachedInstance = 
						CameraAccessBridgeManager.GenerateBridgeForCurrentDevice();
				}		
				
				return CameraAccessBridgeManager.cachedInstance;
			}
		}
		#endregion
		
		#region cleanup
		public static void DestroySharedInstance()
		{
			if (CameraAccessBridgeManager.cachedInstance != null) {
				// Dispose runs before the reference is dropped, so the old bridge releases its
				// resources.
				CameraAccessBridgeManager.cachedInstance.Dispose();
				// dispose of the current instance.
				CameraAccessBridgeManager.cachedInstance = null;
			}
		}
		#endregion
		
		#region platform
		private static ICameraAccessBridge GenerateBridgeForCurrentDevice()
		{
			return new CameraAccessBridgeAndroid();
		}
		#endregion
	}
}
