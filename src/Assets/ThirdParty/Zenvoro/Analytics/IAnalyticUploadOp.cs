using eldalio.Operations;

namespace Zenvoro.Analytics
{
	/// <summary>
	/// Analytic upload op.
	/// </summary>
	public interface IAnalyticUploadOp : ISimpleOp
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the ID.
		/// </summary>
		/// <value>The ID.</value>
		string ID
		{
			// This is a separate property from Log.ID. This interface does not require the two to
			// match.
			get;
		}

		/// <summary>
		/// Gets the log.
		/// </summary>
		/// <value>The log.</value>
		ILog Log
		{
			// The factory gets a single ILog per call, so each op carries exactly one log.
			get;
		}

		#endregion
	}

	/// <summary>
	/// Upload op factory delegate.
	/// </summary>
	public delegate IAnalyticUploadOp UploadOpFactoryDelegate(ILog log);
}
