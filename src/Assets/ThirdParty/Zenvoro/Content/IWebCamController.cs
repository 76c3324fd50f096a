/*
 * A camera controller whose webcam can be switched on and off.
 */
namespace Zenvoro.Content
{
	public interface IWebCamController : ICameraController
	{
		#region === Get/Set Fields ===

		bool Enabled
		{
			get;
			set;
		}
		#endregion
	}
}
