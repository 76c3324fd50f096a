using eldalio.Operations;
using Zenvoro.Content.Cache;
using UnityEngine;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Class to encapsulate the upload logic of an analytic upload to the live server.
	/// </summary>
	public abstract class AnalyticUploadOp : SimpleOperation<IAnalyticUploadOp>, IAnalyticUploadOp {
		protected string id;
		public abstract ILog Log { get; }

		protected AnalyticUploadOp() {
			
		}

		public bool Uploading {
			get {
				return !IsDone;
			}
		}

		/// <summary>
		/// This is empty when Log is null. Duplicate upload checks compare this value with the
		/// log's ID.
		/// </summary>
		public virtual string ID {
			get {
				return this.Log == null ? string.Empty : this.Log.ID;
			}
		}
	}
}
