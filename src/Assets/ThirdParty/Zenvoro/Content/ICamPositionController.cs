/*
 * A camera controller that exposes a readable and writable Vector3 Position.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	public interface ICamPositionController : ICameraController
	{
		#region === Get/Set Fields ===

		Vector3 Position
		{
			get;
			set;
		}
		#endregion
	}
}
