using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Scene content backed by a game object.
	/// </summary>
	public interface ISceneContent_GameObject : ISceneContent
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// The backing GameObject is read-only here.
		/// </summary>
		GameObject GameObject
		{
			get;
		}
		#endregion
	}
}
