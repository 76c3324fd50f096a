/*
 * Declares a single method that returns the screen size as a Unity Resolution.
 */
using UnityEngine;

namespace Brilarex.Utils {
	public interface IDeviceInfo {
		Resolution GetScreenResolution();
        
	}
}
