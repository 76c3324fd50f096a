/*
 * Builds a readable multi-line report of platform, hardware, graphics and screen values, read from
 * Application, SystemInfo and Screen each time it is called.
 */
using System;
using UnityEngine;

namespace Zenvoro
{
public class DeviceAndSystemInfo : MonoBehaviour {
    public static string GetInfo ()
    {
        // Never filled in, so the report always shows this label with no value.
        string deviceGeneration = "";

        // Entries are separated by "\n\r" (newline, then carriage return), and the report ends
        // with " | " followed by one more separator.
        string devData = "Device Platform: " + Application.platform.ToString()
        + "\n\r" + "Device Model: " + SystemInfo.deviceModel
        + "\n\r" + "Device Generation: " + deviceGeneration
        + "\n\r" + "System Shader Model: " + SystemInfo.graphicsShaderLevel
        + "\n\r" + "System Pixel Fillrate: " + SystemInfo.graphicsPixelFillrate
        + "\n\r" + "System Processor Count: " + SystemInfo.processorCount
        + "\n\r" + "Can Support Shadows: " + SystemInfo.supportsShadows
        + "\n\r" + "System Memory Size: " + SystemInfo.systemMemorySize
        + "\n\r" + "System Graphics Memory Size: " + SystemInfo.graphicsMemorySize
        + "\n\r" + "System Operating System: " + SystemInfo.operatingSystem
        + "\n\r" + "System Graphics Name: " + SystemInfo.graphicsDeviceName
        + "\n\r" + "System Graphics Vendor: " + SystemInfo.graphicsDeviceVendor
        + "\n\r" + "System Screen Width Height: " + Screen.width + "/" + Screen.height
        + "\n\r" + "System Processor Type: " + SystemInfo.processorType
        + " | " + "\n\r";

        return devData;
    }
}
}
