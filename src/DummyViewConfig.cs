using UnityEngine;

namespace Zenvoro.Content
{
	public class DummyViewConfig : IViewConfig
	{
		#region Constructors

		/// <summary>
		/// The defaults give an empty name and ViewType.Unknown. Unlike the concrete view configs,
		/// Type is settable here.
		/// </summary>
		public DummyViewConfig(string name = "", ViewType type = ViewType.Unknown)
		{
			Name = name;
			Type = type;
		} // End of DummyViewConfig.DummyViewConfig

		#endregion

		#region IViewConfig

		#region Accessors

		public string Name { get; set; }

		public ViewType Type { get; set; }

		#endregion

		#endregion
	} // End of DummyViewConfig
} // End of namespace Zenvoro.Content
