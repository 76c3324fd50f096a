/*
 * Defines the exception that viewers throw on failure, carrying a ViewerErrorCode that defaults to
 * Unknown, plus extension methods that sort codes by numeric range.
 */
namespace Zenvoro.Content
{
	using System;
	using System.Runtime.Serialization;
	
	public static class ViewerErrorCodeExtensions
	{
		/// <summary>
		/// Codes 100 to 199 count as init errors and 200 to 299 as load errors; e.g. 250 is a load
		/// error, and 300 is neither.
		/// </summary>
		public static bool IsInitError(this ViewerErrorCode code)
		{
			int codeVal = (int)code;
			
			return (codeVal >= 100) && (codeVal < 200);
		}
		
		public static bool IsLoadError(this ViewerErrorCode code)
		{
			int codeVal = (int)code;
			
			return (codeVal >= 200) && (codeVal < 300);
		}
	}
	
	[System.Serializable]
	public class ViewerException : Exception
	{
		public ViewerException()
		{
			this.ErrorCode = ViewerErrorCode.Unknown;
		}
		
		public ViewerException(string message)  : this(message, ViewerErrorCode.Unknown)
		{
		}

		public ViewerException(string message, Exception inner) : this(message, ViewerErrorCode.Unknown, inner)
		{
		}
		
		public ViewerException(string message, ViewerErrorCode errorCode) : base (message)
		{
			this.ErrorCode = errorCode;
		}
		
		public ViewerException(string message, ViewerErrorCode errorCode, Exception inner) : base(message, inner)
		{
			this.ErrorCode = errorCode;
		}
		
		protected ViewerException( SerializationInfo info, StreamingContext context) : base(info, context) {}
		
		public ViewerErrorCode ErrorCode {get; private set;}
	}
}
