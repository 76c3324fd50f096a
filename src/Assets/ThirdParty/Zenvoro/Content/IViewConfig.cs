/*
 * View settings: a name and the kind of view, with Unknown as the default zero value.
 */
namespace Zenvoro.Content
{
	public enum ViewType
	{
		Unknown = 0,
		Empty,
		StandardCamera,
		Vuforia
	}

	public interface IViewConfig
	{
		#region === Get/Set Fields ===

		ViewType Type
		{
			get;
		}

		string Name
		{
			get;
		}
		#endregion
	}
}
