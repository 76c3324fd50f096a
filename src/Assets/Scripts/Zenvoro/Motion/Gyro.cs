using UnityEngine;
using Zenvoro.Motion;

namespace Zenvoro.Motion {
	/* 
         * Gyro status wrapper
         */
	public interface IGyroStatus {
		bool Enabled { get; }
		bool Running { get; }
		bool Supported { get; }
		Quaternion Attitude { get; }
		Vector3 Gravity { get; }
		Quaternion Rotation { get; }
	}

	/*
         * Gyro interface for enabling and disabling it.
         */
	public interface IGyro : IGyroStatus {

		/// <summary>
		/// new adds a setter. Through IGyroStatus, Enabled stays read-only.
		/// </summary>
		new bool Enabled { get; set; }
		Quaternion RotationOffset { get; set; }

	}

}
