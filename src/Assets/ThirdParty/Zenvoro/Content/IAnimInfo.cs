/*
 * Names an animation range by start and end key frame, with a Unity WrapMode.
 */
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Anim info.
	/// </summary>
	public interface IAnimInfo
	{
		#region === Get/Set Fields ===

		string AnimName
		{
			get;
		}

		int StartKeyFrame
		{
			get;
		}

		int EndKeyFrame
		{
			get;
		}

		WrapMode WrapType
		{
			get;
		}
		#endregion
	}
}
