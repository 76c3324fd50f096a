/*
 * Declares a compass split into a read-only status and a controller. The controller toggles the
 * compass and adjusts the magnetic and true heading offsets, either by an increment or by setting
 * the heading to a value.
 */
using Zenvoro.Motion;
using UnityEngine;

namespace Zenvoro.Motion {
	public interface ICompassInfo {
		float MagneticHeading { get; }
		/// <summary>
		/// True heading can be unavailable, and TrueHeadingAvailable reports whether it is present.
		/// </summary>
		float TrueHeading { get; }
		bool TrueHeadingAvailable { get; }
		double Timestamp { get; }
		Vector3 RawVector { get; }
	}

	public interface ICompassStatus {
		bool Enabled { get; }
		ICompassInfo LastKnownData { get; }
	}

	public interface ICompass : ICompassStatus {
		new bool Enabled { get; set; }
		float MagneticOffset { get; set; }
		float TrueOffset { get; set; }

		void IncrementMagneticHeadingOffset(float byDegrees);
		void SetMagneticHeadingToValue(float toDegrees);

		void IncrementTrueHeadingOffset(float byDegrees);
		void SetTrueHeadingToValue(float toDegrees);
	}
}
