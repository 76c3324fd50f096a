/*
 * An identified, named group of ITarget entries with a display name.
 */
namespace Zenvoro.Content
{
	public interface ITargetCollection
	{
		#region === Get/Set Fields ===

		string ID
		{
			get;
		}

		string Name
		{
			get;
		}

		string DisplayName
		{
			get;
		}
		ITarget[] Targets
		{
			get;
		}
		#endregion
	}
}
