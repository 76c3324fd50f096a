/*
 * Holds a target's identifiers and two tracking rule sets. CurrentRules can be replaced by another
 * set and reset back to DefaultRules.
 */
namespace Zenvoro.Content
{
	public class Target : ITarget
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public string RelevantContentName { get; set; }
		public ITrackingRules DefaultRules { get; set; }
		public ITrackingRules CurrentRules { get; set; }

		public void ResetCurrentRules()
		{
			this.CurrentRules = this.DefaultRules;
		}

		public void SetCurrentRules(ITrackingRules toRules)
		{
			this.CurrentRules = toRules;
		}
	}
}
