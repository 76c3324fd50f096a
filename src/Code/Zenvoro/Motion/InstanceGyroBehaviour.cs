/*
 * Gives each component its own GyroBridge, created in Awake and exposed through gyro; the
 * gyroscope is switched on while the component is enabled and off while it is disabled.
 */
using UnityEngine;

namespace Zenvoro.Motion
{
    public class InstanceGyroBehaviour : GyroBehaviour
    {
        private GyroBridge gyroBridge;

        public InstanceGyroBehaviour()
        {
        }

        protected override IGyroStatus gyro
        {
            get
            {
                return this.gyroBridge;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            this.gyroBridge = new GyroBridge();
        }

        private void OnEnable()
        {
            if (this.gyroBridge != null)
            {
                this.gyroBridge.Enabled = true;
            }
        }

        private void OnDisable()
        {
            // Turning the bridge off also clears its heading offset, so the next enable zeroes the
            // heading again.
            if (this.gyroBridge != null)
            {
                this.gyroBridge.Enabled = false;
            }
        }
    }
}
