/*
 * Keeps one GyroBridge for the whole process and switches it on and off by tracking listener
 * objects. AddListener creates and enables the bridge for the first key, and RemoveListener
 * disables and drops it once no keys remain. SharedStatus also creates a bridge lazily, so reading
 * it with no listeners yields a bridge that no listener has enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Motion
{
    public class SharedGyroBridge
    {
        private static IGyro sharedGyro;

        /// <summary>
        /// Distinct keys, checked with Contains, so adding the same key twice registers it once;
        /// the list is null whenever it would be empty.
        /// </summary>
        private static List<object> sharedRegistrants;

        public SharedGyroBridge()
        {
        }

        private static IGyro SharedGyro
        {
            get
            {
                if (SharedGyroBridge.sharedGyro == null)
                {
                    SharedGyroBridge.sharedGyro = new GyroBridge();
                }
                return SharedGyroBridge.sharedGyro;
            }
        }

        public static IGyroStatus SharedStatus
        {
            get
            {
                return SharedGyroBridge.SharedGyro;
            }
        }

        public static bool SetGyroState(bool toState)
        {
            // Returns false when the state already matches; otherwise it returns true only if the
            // bridge then reports the new state, which stays false without gyroscope support.
            if (SharedGyroBridge.SharedGyro.Enabled == toState)
            {
                return false;
            }
            SharedGyroBridge.sharedGyro.Enabled = toState;
            return (SharedGyroBridge.SharedGyro.Enabled == toState);
        }

        public static void AddListener(object key)
        {
            if (key == null)
            {
                return;
            }
            if (SharedGyroBridge.sharedRegistrants == null)
            {
                SharedGyroBridge.sharedRegistrants = new List<object>();
            }
            else if (SharedGyroBridge.sharedRegistrants.Contains(key))
            {
                return;
            }
            SharedGyroBridge.sharedRegistrants.Add(key);
            if (SharedGyroBridge.sharedGyro == null)
            {
                SharedGyroBridge.sharedGyro = new GyroBridge();
            }
            if (!SharedGyroBridge.sharedGyro.Enabled)
            {
                SharedGyroBridge.sharedGyro.Enabled = true;
            }
        }

        public static void RemoveListener(object key)
        {
            if (SharedGyroBridge.sharedRegistrants == null)
            {
                return;
            }
            SharedGyroBridge.sharedRegistrants.Remove(key);
            // Steps i back after each removal so that the element shifted into slot i is still
            // checked.
            for (int i = 0; i < SharedGyroBridge.sharedRegistrants.Count; i++)
            {
                if (SharedGyroBridge.sharedRegistrants[i] == null)
                {
                    SharedGyroBridge.sharedRegistrants.RemoveAt(i);
                    i--;
                }
            }
            if (SharedGyroBridge.sharedRegistrants.Count == 0)
            {
                // Dropping both the list and the bridge means the next AddListener starts from a
                // newly created, freshly enabled bridge.
                SharedGyroBridge.sharedRegistrants = null;
                if (SharedGyroBridge.sharedGyro != null)
                {
                    SharedGyroBridge.sharedGyro.Enabled = false;
                    SharedGyroBridge.sharedGyro = null;
                }
            }
        }
    }
}
