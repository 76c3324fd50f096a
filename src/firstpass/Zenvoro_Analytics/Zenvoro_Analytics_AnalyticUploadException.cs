using System;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Class to encapsulate different types of analytic exceptions, currently all it can default to unknown or invalid data
	/// </summary>
	[Serializable]
	public class AnalyticUploadException : Exception {
		/// <summary>
		/// Update reads this value. InvalidData makes the failed log get discarded, while Unknown
		/// keeps it for a retry.
		/// </summary>
		public enum ErrType {
			Unknown,
			InvalidData
		}
		public ErrType ErrCode {
			get;
			private set;
		}

		public AnalyticUploadException() {
			this.ErrCode = ErrType.Unknown;
		}
		/// <summary>
		/// Constructors that take no ErrType default to Unknown, so those failures are retried.
		/// </summary>
		public AnalyticUploadException(string message) : this(message, ErrType.Unknown) {

		}
		public AnalyticUploadException(string message, ErrType errCode) : base(message) {
			this.ErrCode = errCode;
		}

		public AnalyticUploadException(string message, Exception inner) : this(message, ErrType.Unknown, inner) {

		}
		public AnalyticUploadException(string message, ErrType errCode, Exception inner) : base(message, inner) {
			this.ErrCode = errCode;
		}

		protected AnalyticUploadException(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context) {

		}
	}
}
