/*
 * Gives out one lazily created IDeviceInfo through a static property. The first read of
 * SharedInstance builds an AndroidDeviceInfo, and DestroySharedInstance clears it so the next read
 * builds a new one. MockDeviceInfo reports whatever resolution it is given instead of asking the
 * screen.
 */
#region usings
using UnityEngine;
using Brilarex.Utils;
#endregion

namespace Brilarex.Utils 
{
	#region DeviceInfoBridgeManager
	public class DeviceInfoBridgeManager
	{
		#region ctors
		public DeviceInfoBridgeManager()
		{}
		#endregion
		
		#region fields
		private static IDeviceInfo cachedInstance = null;
		#endregion
		
		#region properties
		public static IDeviceInfo SharedInstance 
		{
			get {
				// Creation happens on first access, not when the type loads.
				if (DeviceInfoBridgeManager.cachedInstance == null) {
					DeviceInfoBridgeManager.cachedInstance = 
						new AndroidDeviceInfo();
				}	
				
				return DeviceInfoBridgeManager.cachedInstance;
			}
		}
		#endregion

		#region cleanup
		public static void DestroySharedInstance()
		{
			if (DeviceInfoBridgeManager.cachedInstance != null) {
				// release the current instance.
				DeviceInfoBridgeManager.cachedInstance = null;
			}
		}
		#endregion

		#region types
		private class AndroidDeviceInfo : IDeviceInfo
		{
			public AndroidDeviceInfo()
			{}

			public Resolution GetScreenResolution()
			{
				// Reports Unity's Screen.currentResolution, read on every call.
				return Screen.currentResolution;
			}
		}

		private class MockDeviceInfo : IDeviceInfo
		{
			private Resolution resolution;

			/// <summary>
			/// Starts from Screen.width and Screen.height, the player window size, which can differ
			/// from Screen.currentResolution.
			/// </summary>
			public MockDeviceInfo() 
				: this(Screen.width, 
				       Screen.height)
			{}

			public MockDeviceInfo(Resolution resolution)
			{
				this.SetResolution(resolution);
			}

			public MockDeviceInfo(int width, int height)
			{
				this.SetResolution(width, height);
			}

			public Resolution GetScreenResolution()
			{
				return this.resolution;
			}

			public void SetResolution(int width, int height)
			{
				// Only width and height are set; the other Resolution fields keep their default
				// values.
				Resolution resolution = new Resolution();
				resolution.width = width;
				resolution.height = height;

				this.SetResolution(resolution);
			}

			public void SetResolution(Resolution resolution)
			{
				this.resolution = resolution;
			}
		}
		#endregion
	}
	#endregion
}
