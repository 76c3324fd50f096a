/*
 * Stores a snapshot of a Unity Compass reading as plain fields and exposes them through
 * ICompassInfo. Whether the true heading is usable is taken from the location service status, not
 * from the compass.
 */
using UnityEngine;

namespace Zenvoro.Motion
{
    public struct CompassInfo : ICompassInfo
    {
        public float MagneticHeading;
        public float TrueHeading;

        public bool TrueHeadingAvailable;
        public double Timestamp;

        public Vector3 RawVector;

		/// <summary>
		/// Each value is copied once at construction, so later changes to the compass do not affect
		/// this struct.
		/// </summary>
		public CompassInfo(Compass fromCompass)
		{
			MagneticHeading = fromCompass.magneticHeading;
			TrueHeading = fromCompass.trueHeading;
			TrueHeadingAvailable = Input.location.status == LocationServiceStatus.Running; // Location.status is Running when compass information is valid. See Location.lastData for further information about Compass.trueHeading accuracy
			Timestamp = fromCompass.timestamp;
			RawVector = fromCompass.rawVector;
		}

		#region ICompassInfo Implementation
        /// <summary>
        /// These explicit interface members return the public fields, so code using the interface
        /// reads the same values, including any headings adjusted after construction.
        /// </summary>
        float ICompassInfo.MagneticHeading { get { return this.MagneticHeading; } }
        float ICompassInfo.TrueHeading { get { return this.TrueHeading; } }
        bool ICompassInfo.TrueHeadingAvailable { get { return this.TrueHeadingAvailable; } }
        double ICompassInfo.Timestamp { get { return this.Timestamp; } }
        Vector3 ICompassInfo.RawVector { get { return this.RawVector; } }
		#endregion
    }
}
