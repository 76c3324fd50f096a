/*
 * Whether a standard-camera viewer generates its camera, and the component configs it gets.
 */
namespace Zenvoro.Content
{
	public interface IViewConfig_StandardCamera : IViewConfig
	{
		#region === Get/Set Fields ===

		bool ShouldGenerateCamera
		{
			get;
		}

		IComponentConfig[] ComponentConfigs
		{
			get;
		}
		#endregion
	}
}
