using System;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Tracks IDs in a dictionary. Any object can have their ID added to the dictionary, simply by calling the StartTracking(...) method.
    /// </summary>
    public class IDTracker
    {
        // A dictionary that uses a string as an ID and returns a datetime, so can be used to tell how long ago the item was added.
        private Dictionary<string, DateTime> trackingIDs = new Dictionary<string, DateTime>();

        /// <summary>
        /// Create a new instance of an IDTracker
        /// </summary>
        public IDTracker()
        {

        }

        /// <summary>
        /// Returns whether a specified ID exists in the dictionary
        /// </summary>
        public bool IsTracking(string id)
        {
            return this.trackingIDs.ContainsKey(id);
        }

        /// <summary>
        /// Add the specified ID to the dictionary.
        /// </summary>
        public void StartTracking(string id)
        {
            // Re-tracking an existing ID overwrites its time and restarts its timer rather than
            // throwing. A null id throws, as it does in every Dictionary lookup here.
            this.trackingIDs[id] = DateTime.Now;
        }

        /// <summary>
        /// Get the time span between the time the specified ID was recorded and now.
        /// </summary>
        public TimeSpan GetTimeSpan(string forId)
        {
            if (this.trackingIDs.ContainsKey(forId))
            {
                return DateTime.Now - this.trackingIDs[forId];
            }

            // An untracked ID gives zero, which looks the same as an ID added this instant.
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Returns the time the specified ID was recorded
        /// </summary>
        public DateTime GetTrackingTime(string forId)
        {
            if (this.trackingIDs.ContainsKey(forId))
            {
                return this.trackingIDs[forId];
            }

            // An untracked ID gives DateTime.MinValue.
            return default(DateTime);
        }

        /// <summary>
        /// Remove the specified ID from the dictionary.
        /// </summary>
        /// <returns>Returns whether the id was found, and is removed.</returns>
        public bool StopTracking(string id)
        {
            return this.trackingIDs.Remove(id);
        }

        /// <summary>
        /// Remove the specified ID from the dictionary.
        /// </summary>
        /// <returns>Returns whether the id was found, and is removed.</returns>
        public bool StopTracking(string id, out TimeSpan? totalTrackTime)
        {
            if(!this.trackingIDs.ContainsKey(id))
            {
                totalTrackTime = null;
                return false;
            }

            // The span is read before removal, because GetTimeSpan returns zero once the ID is
            // gone.
            totalTrackTime = this.GetTimeSpan(id);
            return this.trackingIDs.Remove(id);
        }

        /// <summary>
        /// Stop tracking all IDs
        /// </summary>
        public void StopTrackingAll()
        {
            this.trackingIDs.Clear();
        }
    }


}
