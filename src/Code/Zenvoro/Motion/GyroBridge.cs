/*
 * Wraps Unity's device gyroscope and turns its attitude into a rotation in Unity space. The
 * Rotation property builds its result in layers. The attitude is first multiplied on the right by
 * the calibration quaternion, then on the left by the fixed unitySpaceOffset. Next comes a heading
 * offset captured on the first running read, and finally the caller's RotationOffset. The
 * Gyroscope and the support flag are fetched lazily and cached. Without gyroscope support the
 * readers return identity, zero or false, and the Enabled setter does nothing.
 */
using UnityEngine;

namespace Zenvoro.Motion
{
    public class GyroBridge : IGyroStatus, IGyro
    {
        /// <summary>
        /// Stays null while Supported is false, so every member that reads gyro handles null.
        /// </summary>
        private Gyroscope cachedGyro;

        private bool? cachedSupportedVal;

        /// <summary>
        /// Yaw correction captured once while running; it is null until then and again after each
        /// change of Enabled.
        /// </summary>
        private Quaternion? brngOffset;

        private Quaternion quatRotOffset = Quaternion.identity;

        private bool applyCalibration = true;

        /// <summary>
        /// Fixed rotation built from Euler(90, 90, 0), applied on the left of the calibrated
        /// attitude to move it into Unity's axes.
        /// </summary>
        private Quaternion unitySpaceOffset = Quaternion.Euler(90f, 90f, 0f);

        public GyroBridge()
        {
        }

        private Gyroscope gyro
        {
            get
            {
                if (this.cachedGyro == null && this.Supported)
                {
                    this.cachedGyro = Input.gyro;
                }
                return this.cachedGyro;
            }
        }

        public bool Supported
        {
            get
            {
                if (!this.cachedSupportedVal.HasValue)
                {
                    // Read from SystemInfo on first use only; later calls reuse the cached answer.
                    this.cachedSupportedVal = new bool?(SystemInfo.supportsGyroscope);
                }
                return this.cachedSupportedVal.Value;
            }
        }

        public Quaternion Attitude
        {
            get
            {
                if (this.gyro == null)
                {
                    // Identity without a gyroscope, so Rotation still yields a usable quaternion.
                    return Quaternion.identity;
                }
                return this.gyro.attitude;
            }
        }

        public bool Enabled
        {
            get
            {
                if (this.gyro == null)
                {
                    return false;
                }
                return this.gyro.enabled;
            }
            set
            {
                if (this.gyro == null)
                {
                    return;
                }
                if (this.gyro.enabled == value)
                {
                    return;
                }
                this.gyro.enabled = value;
                // Makes Rotation zero the heading again on its next read once the gyroscope
                // reports data.
                this.brngOffset = null;
            }
        }

        public bool Running
        {
            get
            {
                if (!this.Enabled)
                {
                    return false;
                }
                Quaternion attitude = this.Attitude;
                // An all-zero quaternion is not a valid rotation, so it is taken as the gyroscope
                // not having delivered a reading yet.
                if (attitude.x == 0f && attitude.y == 0f && attitude.z == 0f && attitude.w == 0f)
                {
                    return false;
                }
                return true;
            }
        }

        public Vector3 Gravity
        {
            get
            {
                if (this.gyro == null)
                {
                    return Vector3.zero;
                }
                return this.gyro.gravity;
            }
        }

        public Quaternion Rotation
        {
            get
            {
                Quaternion rotation = this.CalculateUnityRotation();
                if (this.Running && !this.brngOffset.HasValue)
                {
                    // Negating the current yaw makes the present heading read as zero; for
                    // example, a first running yaw of 30 degrees gives Euler(0, -30, 0), and later
                    // readings are measured from that direction. Only yaw is captured; pitch and
                    // roll pass through.
                    this.brngOffset = new Quaternion?(Quaternion.Euler(0f, -rotation.eulerAngles.y, 0f));
                }
                if (this.brngOffset.HasValue)
                {
                    rotation = this.brngOffset.Value * rotation;
                }
                // Applied last and on the left, so the caller's offset turns the whole
                // heading-corrected result in world terms.
                rotation = this.quatRotOffset * rotation;
                return rotation;
            }
        }

        public Quaternion RotationOffset
        {
            get
            {
                return this.quatRotOffset;
            }
            set
            {
                this.quatRotOffset = value;
            }
        }

        private Quaternion CalculateUnityRotation()
        {
            Quaternion attitude;
            if (!this.applyCalibration)
            {
                attitude = this.Attitude;
            }
            else
            {
                // The calibration multiplies on the right, acting in the device's own frame before
                // unitySpaceOffset converts the result.
                attitude = this.Attitude * this.GetCalibration();
            }
            attitude = this.unitySpaceOffset * attitude;
            return attitude;
        }

        /// <summary>
        /// Every branch, including the final fallback for unmatched orientations and the non-mobile
        /// branch, returns the same quaternion, so the result does not vary with platform or screen
        /// orientation.
        /// </summary>
        private Quaternion GetCalibration()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.Portrait)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
            }
            else if (Application.platform == RuntimePlatform.Android)
            {
                if (Screen.orientation == ScreenOrientation.LandscapeLeft)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.Portrait)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
                if (Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    return new Quaternion(0f, 0f, 1f, 0f);
                }
            }
            else
            {
                return new Quaternion(0f, 0f, 1f, 0f);
            }
            return new Quaternion(0f, 0f, 1f, 0f);
        }
    }
}
