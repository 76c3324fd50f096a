/*
 * Reads the process-wide shared gyroscope and registers itself as a listener while enabled, so the
 * shared gyroscope stays on until the last listener is removed.
 */
using UnityEngine;

namespace Zenvoro.Motion
{
    public class SharedGyroBehaviour : GyroBehaviour
    {
        public SharedGyroBehaviour()
        {
        }

        protected override IGyroStatus gyro
        {
            get
            {
                return SharedGyroBridge.SharedStatus;
            }
        }

        private void OnDisable()
        {
            SharedGyroBridge.RemoveListener(this);
        }

        private void OnEnable()
        {
            SharedGyroBridge.AddListener(this);
        }
    }
}
