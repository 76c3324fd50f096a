/*
 * Abstract base that drives a transform from a gyroscope supplied by a subclass through the gyro
 * property. Each frame, in Update or in LateUpdate depending on ApplyInLateUpdate, RotationOffset
 * is multiplied with the gyro rotation. The result can be reduced to yaw only and rate-limited
 * toward the transform's current rotation, then written to its local or world rotation. Rotation
 * is applied only while the gyro runs or in the editor.
 */
namespace Zenvoro.Motion
{
	using UnityEngine;

	public abstract class GyroBehaviour : MonoBehaviour
	{
		public Transform TransformToAffect;
		
		public bool ApplyToWorldRotation;
		public bool ApplyInLateUpdate;

		public float Rate;
		public bool RateIsDegrees;
		public bool HorizontalOnly;

		public bool CalculateOffsetAtStart;

		public Quaternion RotationOffset = Quaternion.identity;

		protected abstract IGyroStatus gyro { get; }

		public virtual Quaternion RawRotation
		{
			get
			{
				// Falls back to identity when the subclass provides no gyro.
				return this.gyro == null ? Quaternion.identity : this.gyro.Rotation;
			}
		}

		public virtual Vector3 Gravity 
		{
			get
			{
				return this.gyro == null ? Vector3.down : this.gyro.Gravity;
			}
		}

		protected virtual void Awake()
		{
			if(this.TransformToAffect == null)
				this.TransformToAffect = this.transform;
		}

		protected virtual void Start()
		{
			// Calculate an offset to nullify current rotation
			if(this.CalculateOffsetAtStart && this.TransformToAffect != null && this.gyro != null)
			{
				// Sets the offset from the transform's current facing at Start.
				this.RotationOffset = Quaternion.LookRotation(this.TransformToAffect.forward, this.TransformToAffect.up);
			}
		}

		protected virtual void Update()
		{
			// Exactly one of Update and LateUpdate applies the rotation, depending on
			// ApplyInLateUpdate.
			if (! this.ApplyInLateUpdate)
				this.ApplyGyroRotation();
		}

		protected virtual void LateUpdate()
		{
			if(this.ApplyInLateUpdate)
				this.ApplyGyroRotation();
		}

		protected virtual void ApplyGyroRotation()
		{
			if (this.gyro == null)
				return;

			// Only apply gyro offset if we're actually receiving gyroscopic input
			if (this.gyro.Running || Application.isEditor)
			{
				// Retrieve and/or modify rotation vector appropriately
				Quaternion rotation = this.RotationOffset * this.gyro.Rotation;

				// If only affecting horizontal (yaw), zero out x and z
				if (this.HorizontalOnly)
				{
					// Keeping only the Euler y angle removes pitch and roll from the combined
					// rotation.
					Vector3 euler = rotation.eulerAngles;
					rotation = Quaternion.Euler(new Vector3(0f, euler.y, 0f));
				}

				Quaternion relativeTo;
				float maxDegChg;

				// Use rate if declared
				if (this.Rate > 0f)
				{
					// Rate limiting starts from the rotation in the same space that will be
					// written below.
					relativeTo = ! this.ApplyToWorldRotation ? this.TransformToAffect.localRotation : this.TransformToAffect
					.rotation;
					// With RateIsDegrees, Rate is degrees per second; otherwise it is a Slerp
					// fraction per second. For example, Rate 2 at 0.016 s moves 3.2% of the way
					// each frame.
					maxDegChg = this.Rate * Time.deltaTime;
					if (this.RateIsDegrees)
					{
						rotation = Quaternion.RotateTowards(relativeTo, rotation, maxDegChg);
					}
					else
					{
						rotation = Quaternion.Slerp(relativeTo, rotation, maxDegChg);
					}
				}

				// Apply to rotation
				if (this.ApplyToWorldRotation)
				{
					this.TransformToAffect.rotation = rotation;
				}
				else
				{
					this.TransformToAffect.localRotation = rotation;
				}
			}
		}
	}
}
