/*
 * Webcam component settings; each flag is nullable, so it can be left unset.
 */
namespace Zenvoro.Content
{
	public interface IWebCamConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		bool? AutoEnable
		{
			get;
		}

		bool? FlipX
		{
			get;
		}

		bool? FlipY
		{
			get;
		}
		#endregion
	}
}
