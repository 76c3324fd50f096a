/*
 * Decides whether an identifier may be tracked: the CanTrackAll flag overrides the list, and
 * otherwise an exact, case-sensitive match is required.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP {
	public class AnalyticsTrackChecklist : IAnalyticsTrackChecklist {
		private List<string> trackableIDs = new List<string>();
	
		public AnalyticsTrackChecklist() {
	
		}
	
		public bool CanTrackAll {
			set; get;
		}
	
		public string[] KnownIncludedIDs {
			get {
				// ToArray returns a copy, so callers cannot change the stored list.
				return trackableIDs.ToArray();
			}
		}
	
		public bool CanTrack(string identifier) {
			if (CanTrackAll) {
				return true;
			} else if (! string.IsNullOrEmpty(identifier)) {
				return trackableIDs.Contains(identifier);
			}
			return false;
		}
	
		public void SetTrackableIDs(IEnumerable<string> identifiers) {
			// Replaces the list rather than appending to it.
			trackableIDs.Clear();
			if (identifiers != null) {
				trackableIDs.AddRange(identifiers);
			}
		}
	}
}
