/*
 * Each frame turns this object's transform toward a target, optionally re-choosing that target
 * through a callback, flattening the direction and limiting the turn speed.
 */
using UnityEngine;

namespace belmevel.Internal
{
	public delegate Transform UpdateLookAtTransformLogic(Transform lookObj);

	public class LookAtTransformBehaviour : MonoBehaviour
	{
		public Transform LookAtObject;
		public bool IgnoreY;
		public float Rate;
		public bool RateIsDegrees;
		private Transform transformToAffect;

		private UpdateLookAtTransformLogic transformSearchCB;

		public void SetSearchCallback(UpdateLookAtTransformLogic toSearchCB)
		{
			transformSearchCB = toSearchCB;
		}

		void Start()
		{
			transformToAffect = transform;
		}

		void Update()
		{
			if (transformSearchCB != null)
			{
				// The callback receives the current target and its return value replaces it, so
				// returning null stops turning until a later frame supplies a target.
				LookAtObject = transformSearchCB(LookAtObject);
			}
			if (LookAtObject == null)
			{
				return;
			}
			var direc = LookAtObject.position - transformToAffect.position;
			if (IgnoreY)
			{
				direc.y = 0f;
			}
			var newRot = Quaternion.LookRotation(direc);
			// A Rate of 0 or below snaps at once. With RateIsDegrees, Rate is degrees per second;
			// otherwise it is a Slerp fraction, so Rate 5 at 0.02 s per frame moves 10% of the
			// remaining angle each frame.
			if (Rate > 0)
			{
				var speed = Rate * Time.deltaTime;
				if (RateIsDegrees)
				{
					newRot = Quaternion.RotateTowards(transformToAffect.rotation, newRot, speed);
				}
				else
				{
					newRot = Quaternion.Slerp(transformToAffect.rotation, newRot, speed);
				}
			}
			transformToAffect.rotation = newRot;
		}
	}
}
