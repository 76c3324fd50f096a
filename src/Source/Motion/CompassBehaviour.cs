/*
 * Turns compass readings into a smoothed bearing around RotationAxis. Each Update, when the status
 * is enabled and UpdateStep allows, a heading is picked (true if allowed and available, otherwise
 * magnetic), optionally corrected by GravityVector, and stored as the destination. The destination
 * is then moved to within 180 degrees of the current bearing. The current bearing moves toward it
 * at RotationRate, or snaps to it when JumpThreshold is reached. When AffectTransform is set, the
 * result is applied to the local rotation.
 */
namespace Zenvoro.Motion
{
	using System;
	using UnityEngine;

	public class CompassBehaviour : MonoBehaviour
	{
		public float UpdateStep;
		public float RotationRate;
	    public float JumpThreshold;
	    
	    private ICompassStatus compass;
	    
		public bool AffectTransform = true;
		public Vector3 RotationOffset = new Vector3(0f, 0f, 0f);
		public Vector3 RotationAxis = new Vector3(0f, 1f, 0f);

		public Vector3 GravityVector = new Vector3(0f, -1f, 0f);

		public bool UseTrueIfAvailable = true;
		public bool UseMagnetic = true;
		public bool UseGravityVector = true;

        private float destDegrees, curDegrees;
		
		/// <summary>
		/// -1 marks "never read", and LastUpdatedTime reports it as 0.
		/// </summary>
		private float lastUpdatedTime = -1f;

		public float LastUpdatedTime
		{
			get
			{
				return !(this.lastUpdatedTime > 0f) ? 0f : this.lastUpdatedTime;
			}
		}

		public float CurrentBearing
		{
			get
			{
				return this.curDegrees;
			}
		}

		public float DestinationBearing
		{
			get
			{
				return this.destDegrees;
			}
		}

		public void SetStatus(ICompassStatus status)
		{
			if (this.compass != status)
			{
				this.compass = status;
			}
		}

		private void Start()
		{
			// A status given through SetStatus before Start is kept; only when none is set is an
			// enabled CompassBridge created.
			if (this.compass == null)
			{
				var bridge = new CompassBridge();
				bridge.Enabled = true;
				SetStatus(bridge);
			}
		}
		
		private void Update()
		{
			if (this.compass == null)
				return;

            bool shouldCheck = this.ShouldCheckCompassStatus();
			if (shouldCheck)
			{
                // The time is recorded on every allowed check, even if neither heading flag yields
                // a value and the destination stays unchanged.
                lastUpdatedTime = UnityEngine.Time.realtimeSinceStartup;

				var ci = this.compass.LastKnownData;
                Nullable<float> degs = null;

				// When neither flag applies, degs stays null and the previous destination is kept.
				if (this.UseTrueIfAvailable && ci.TrueHeadingAvailable)
				{
					degs = ci.TrueHeading;
				}
				else if (this.UseMagnetic)
				{
					degs = ci.MagneticHeading;
				}
				
				if (degs.HasValue)
				{
					// The heading is corrected by subtracting the gravity-based offset when
					// UseGravityVector is set.
					this.destDegrees = ! this.UseGravityVector ? degs.Value : (degs.Value - this.GetGravityBearingOffset());
                    
                    // rotate via degrees provided
                    // within 180 degrees either side of current
                    while (this.destDegrees > this.curDegrees && this.destDegrees - 180f > this.curDegrees)
                    {
                        // For example, with current 10 and destination 350: 350 - 180 > 10, so the
                        // destination becomes -10 and the turn is 20 degrees instead of 340.
                        this.destDegrees -= 360f;
                    }
                    while (this.destDegrees < this.curDegrees && this.destDegrees + 180f < this.curDegrees)
                    {
                        this.destDegrees += 360f;
                    }

                    // A zero or negative JumpThreshold turns snapping off, so the bearing always
                    // eases toward the destination.
                    if (this.JumpThreshold > 0f && Mathf.Abs(this.destDegrees - this.curDegrees) >= this.JumpThreshold)
                    {
                        // snap degrees
                        this.curDegrees = this.destDegrees;
                    }
				}
			}

            // Rotate towards target degrees if set
            curDegrees = (RotationRate <= 0f ? destDegrees : Mathf.MoveTowards(curDegrees, destDegrees, RotationRate * Time.deltaTime));

            // Perform Transform Affecting
			if (this.AffectTransform)
			{
                // Apply to transform
				this.transform.localRotation = Quaternion.Euler(RotationOffset) * Quaternion.AngleAxis(curDegrees, this.RotationAxis);
			}
		}

		/// <summary>
		/// A disabled status is never read, and a positive UpdateStep limits reads to one per
		/// UpdateStep seconds of real time.
		/// </summary>
		private bool ShouldCheckCompassStatus()
		{
			bool should = this.compass.Enabled;
			
            if (should && this.UpdateStep > 0f && UnityEngine.Time.realtimeSinceStartup - lastUpdatedTime < this.UpdateStep)
            {
                should = false;
            }

			return should;
		}

		/// <summary>
		/// Derives a bearing offset from GravityVector: x is the negated arcsine of gravity.x in
		/// degrees, plus 180 when the device faces down, and the result is returned negated. For
		/// example, gravity (0.5, -0.866, 0) gives x = -30 and returns 30; gravity (0, -1, 0)
		/// returns 0.
		/// </summary>
		private float GetGravityBearingOffset()
		{
			// Calculate initial rotation alignment with gravity
			// Determine bearing difference based on gravity
			float x = Mathf.Rad2Deg * -Mathf.Asin(this.GravityVector.x);
			// Face down means the arcsine of -gravity.z is below -45 degrees, which is when
			// gravity.z is above about 0.707.
			bool isFaceDown = Mathf.Rad2Deg * Mathf.Asin(-this.GravityVector.z) < -45f;
			float gravityCorrectionAngle = ! isFaceDown ? x : x + 180f;

			// Apply rotation based on difference
			float applyHeading = -gravityCorrectionAngle;

			return applyHeading;
		}
	}
}
