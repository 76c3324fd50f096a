/*
 * A tracking target with an ID, names and a related content name. SetCurrentRules replaces
 * CurrentRules and ResetCurrentRules resets them, while DefaultRules stays read-only.
 */
namespace Zenvoro.Content
{
	public interface ITarget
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

		string RelevantContentName
		{
			get;
		}

		ITrackingRules DefaultRules
		{
			get;
		}

		ITrackingRules CurrentRules
		{
			get;
		}
		#endregion

		#region === Methods ===

		void ResetCurrentRules();
		void SetCurrentRules(ITrackingRules toRules);

		#endregion
	}
}
