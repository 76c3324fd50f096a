using UnityEngine;

using eldalio.Operations;
using eldalio.Web;

namespace Zenvoro.Content
{
	/// <summary>
	/// ISimpleOp is closed over this interface type, keeping T in view wherever the op is passed.
	/// </summary>
	public interface IContentDownloadOp<T> : ISimpleOp<IContentDownloadOp<T>>
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the downloaded object.
		/// </summary>
		/// <value>The downloaded object.</value>
		T DownloadedObject
		{
			get;
		}

		string Url
		{
			get;
		}
		#endregion
	}
}
