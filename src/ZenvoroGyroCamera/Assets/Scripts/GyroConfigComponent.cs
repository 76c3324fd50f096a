/*
 * Component holding rotation rate and mode settings as public fields, with no behaviour of its
 * own.
 */
using UnityEngine;

namespace Zenvoro
{
	public class GyroConfigComponent : MonoBehaviour
	{
		public bool WorldRotation;
		public bool BearingOnly;
		public float Rate;
		public bool RateIsDegrees;
		public bool RespectInitialRotation;
		
		public GyroConfigComponent()
		{
		}
	}
}
