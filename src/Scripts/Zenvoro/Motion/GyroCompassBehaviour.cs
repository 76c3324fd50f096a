namespace Zenvoro.Motion
{
    using UnityEngine;

    /// <summary>
    /// Aligns the gyro's yaw with the compass bearing by steering the gyro's RotationOffset.
    /// </summary>
    public class GyroCompassBehaviour : MonoBehaviour
    {
        public bool WaitForIdle;
        public float CalculateOffsetDuration;
        public float OffsetRate;
        public float OffsetJumpAngle;
        public float IdleAngleThreshold;

        private Quaternion destGyroOffset = Quaternion.identity;
        
        private CompassBehaviour compass;
        private GyroBehaviour gyro;
        private float updateTimer, idleRecordTime;

        private Quaternion idleRecordRot;

        private void Awake()
        {
            GameObject owner = this.gameObject;

            // Locate or generate gyro
            this.gyro = owner.GetComponent<GyroBehaviour>();
            // Added to this object, so its TransformToAffect defaults to this transform.
            if (this.gyro == null)
                this.gyro = owner.AddComponent<InstanceGyroBehaviour>();
            
      // Locate (first in hierarchy) or generate compass
            this.compass = owner.GetComponentInChildren<CompassBehaviour>();
            // The generated compass only supplies a bearing. AffectTransform is off so it never
            // writes a rotation.
            if (this.compass == null)
            {
                // Generate child compass
                var compassObject = new GameObject("CompassBehaviour");
                this.compass = compassObject.AddComponent<CompassBehaviour>();
                
                // Build transform
                compassObject.transform.parent = owner.transform;
		compassObject.transform.localScale = Vector3.one;
                compassObject.transform.localPosition = Vector3.zero;
                compassObject.transform.localRotation = Quaternion.identity;

        // Set compass to not affect transform
                this.compass.AffectTransform = false;
            }
            else
            {
                // Confirm that compass found doesn't affect transform
                if (this.compass.transform == this.transform)
                    this.compass.AffectTransform = false;
            }
        }

        private void LateUpdate()
        {
            // The compass reads this in its next Update, since LateUpdate runs after it, so
            // gravity lags one frame.
            this.compass.GravityVector = this.gyro.Gravity;
            
            // attempt to calculate gyro offset
            this.AttemptToCalculateOffset();

            // Lerp towards destGyroOffset
            Quaternion newOffset;

            if (this.OffsetRate <= 0f)
            {
                // apply directly
                newOffset = this.destGyroOffset;
            }
            else if (this.OffsetJumpAngle > 0f && Quaternion.Angle(this.gyro.RotationOffset, this.destGyroOffset) > this.OffsetJumpAngle)
            {
                // snap based on angle
                newOffset = this.destGyroOffset;
            }
            else
            {
                // lerp towards
                newOffset = Quaternion.Slerp(this.gyro.RotationOffset, this.destGyroOffset, this.OffsetRate * Time.deltaTime);
            }

            // apply
            this.gyro.RotationOffset = newOffset;
        }

        public bool CalculateGyroOffset()
        {
            if (this.gyro == null)
            {
                return false;
            }

            if (this.compass == null)
            {
                return false;
            }

            // 0 means the compass has never taken a reading.
            if (this.compass.LastUpdatedTime <= 0)
            {
                return false;
            }

            var compassVector = Quaternion.Euler(0f, compass.DestinationBearing, 0f) * Vector3.forward;
            var gyroVector = this.gyro.RawRotation * Vector3.forward;

            // Both directions are projected onto the horizontal XZ plane, so only yaw is
            // corrected. E.g. bearing 90 gives (1, 0); a gyro facing (0, 1) gives an angle of 90.
            var rootVector = new Vector2(compassVector.x, compassVector.z);
            var gyroDirVector = new Vector2(gyroVector.x, gyroVector.z);

            // Rotate the gyro offset by the different in angle between forward vector of the compass and the forward vector of gyro
            float angle = SignedAngle(rootVector, gyroDirVector);
            this.destGyroOffset = Quaternion.Euler(0f, angle, 0f);

            return true;
        }

        private void AttemptToCalculateOffset()
        {
            bool shouldCalcOffset = true;

            if (this.WaitForIdle)
            {
                // Idle mode takes priority and reuses CalculateOffsetDuration as the required idle
                // time.
                shouldCalcOffset = this.CheckForIdle();
            }
            else if (this.CalculateOffsetDuration > 0f)
            {
                // Update based on timer
                this.updateTimer += Time.deltaTime;
                if (this.updateTimer < this.CalculateOffsetDuration)
                {
                    shouldCalcOffset = false;
                }
                else
                {
                    // decrement timer
                    this.updateTimer -= this.CalculateOffsetDuration;
                }
            }
            
            if (shouldCalcOffset)
                this.CalculateGyroOffset();
        }

        private bool CheckForIdle()
        {
            // Delays calculation until angles between transformations to identify
            // device is idle.
            
            // idle time that must elapse before the offset is calculated
            float calcTime = this.CalculateOffsetDuration;
            // idleAngDiff is compared to the angle between gyroLast and gyroCurrent
            float idleAngDiff = this.IdleAngleThreshold;
            
            var gyroRot = this.gyro.RawRotation;
            var recordedRot = this.idleRecordRot;

            bool updateIdleRecord = false;
            
            float angDiff = Quaternion.Angle(gyroRot, recordedRot);
            bool shouldCalc;

            if (Mathf.Abs(angDiff) > idleAngDiff)
            {
                // too much movment to take place calc
                shouldCalc = false;
                // Any movement past the threshold restarts the idle window from the current
                // rotation.
                updateIdleRecord = true;
            }
            else 
            {
                // check timing
                if ((Time.realtimeSinceStartup - this.idleRecordTime) < calcTime)
                {
                    // idle, but wait until calctime has elapsed
                    shouldCalc = false;
                }
                else
                {
                    shouldCalc = true;
                    // After a calculation the window restarts, so the next one needs another full
                    // idle period. Real time keeps this independent of timeScale.
                    updateIdleRecord = true;
                }
            }
            
            
            if (updateIdleRecord)
            {
                this.idleRecordTime = Time.realtimeSinceStartup;
                this.idleRecordRot = gyroRot;
            }
            
            return shouldCalc;
        }

        private static float SignedAngle(Vector2 fromVec, Vector2 toVec)
        {
            // Also returns 0 when both are zero.
            if (fromVec == toVec)
            {
                return 0f;
            }

            float cross = fromVec.x * toVec.y - fromVec.y * toVec.x;
            // The result lies in [-180, 180]. A zero vector on either side gives Atan2(0, 0) = 0.
            return Mathf.Atan2(cross, Vector2.Dot(fromVec, toVec)) * Mathf.Rad2Deg;
        }
    }
}
