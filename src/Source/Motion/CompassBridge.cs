/*
 * Adapts Unity's Input.compass to ICompassStatus and ICompass. It adds user-set magnetic and true
 * offsets to every reading, and the offsets and adjusted headings are kept within 0 to 360
 * degrees. Enabled passes straight through to the Unity compass.
 */
namespace Zenvoro.Motion
{
	using UnityEngine;

	public class CompassBridge : ICompassStatus, ICompass
	{
		private float cachedMagneticHeadingOffset, cachedTrueHeadingOffset;

		public CompassBridge ()
		{
		}

		/*****************************************************
		 * 	ICompassStatus implementation
		 ****************************************************/
		public ICompassInfo LastKnownData
		{
			// Each read builds a new snapshot from the live compass, so consecutive reads can
			// differ.
			get { return this.processedInfo; }
		}

		public bool Enabled
		{
			get
			{
				return Input.compass.enabled;
			}
			set
			{
                Input.compass.enabled = value;
			}
		}
		
		/*****************************************************
		 * 	ICompass implementation
		 ****************************************************/
		public float MagneticOffset
		{
			get
			{
				return this.cachedMagneticHeadingOffset;
			}
			set
			{
				// The offset is stored already normalized; for example, -30 becomes 330.
				this.cachedMagneticHeadingOffset = ConvertToBearing(value);
			}
		}

		public float TrueOffset
		{
			get
			{
				return this.cachedTrueHeadingOffset;
			}
			set
			{
				this.cachedTrueHeadingOffset = ConvertToBearing(value);
			}
		}

		public void SetMagneticHeadingToValue(float toDegrees)
		{
			float mag = Input.compass.magneticHeading;
			// Chooses the offset that makes the current reading equal toDegrees; for example, a
			// reading of 30 and a target of 90 give an offset of 60.
			float offset = toDegrees - mag;

			this.MagneticOffset = offset;
		}

		public void SetTrueHeadingToValue(float toDegrees)
        {
            float tru = Input.compass.trueHeading;
            float offset = toDegrees - tru;

			this.TrueOffset = offset;
        }

		public void IncrementMagneticHeadingOffset(float byDegrees)
		{
			this.MagneticOffset = this.MagneticOffset + byDegrees;
		}

        public void IncrementTrueHeadingOffset(float byDegrees)
        {
			this.TrueOffset = this.TrueOffset + byDegrees;
        }

		/***********************************************************
		 * 	Private Implementation
		 ***********************************************************/
		private CompassInfo processedInfo
		{
			get
			{
				CompassInfo info = this.GenerateInfoForCurrentCompassState();
				info.MagneticHeading = ConvertToBearing(info.MagneticHeading + this.cachedMagneticHeadingOffset);
				info.TrueHeading = ConvertToBearing(info.TrueHeading + this.cachedTrueHeadingOffset);
				return info;
			}
		}

		/// <summary>
		/// Wraps by whole turns into [0, 360]: -30 becomes 330, 720 becomes 360, and 360 stays 360.
		/// </summary>
		private static float ConvertToBearing(float val)
		{
			while (val > 360f)
			{
				val -= 360f;
			}

			while (val < 0f)
			{
				val += 360f;
			}

			return val;
		}

		private CompassInfo GenerateInfoForCurrentCompassState()
		{
            var info = new CompassInfo(Input.compass);
            return info;
		}
	}
}
