/*
 * Component holding a target transform name, a rate and options, with no behaviour.
 */
using UnityEngine;

namespace Zenvoro
{
	public class LookAtConfigComponent : MonoBehaviour
	{
		public string DestTransformName;
		public bool IgnoreY;
		public float Rate;
		public bool RateIsDegrees;
		public LookAtConfigComponent()
		{
		}
	}
}
