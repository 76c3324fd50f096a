/*
 * A named list of IMaterialProperty entries, with Apply taking the Unity Material to change.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Material config.
	/// </summary>
	public interface IMaterialConfig : IComponentConfig
	{
		#region === Get/Set Fields ===

		string Name
		{
			get;
		}

		IMaterialProperty[] Properties
		{
			get;
		}
		#endregion

		#region === Methods ===

		void Apply(Material toMat);

		#endregion
	}
}
