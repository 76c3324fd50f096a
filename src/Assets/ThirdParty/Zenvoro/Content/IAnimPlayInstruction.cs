/*
 * A read-only request to play an animation by name, with a Unity wrap mode, a speed and a
 * normalized time.
 */
namespace Zenvoro.Content
{
	/// <summary>
	/// Anim play instruction.
	/// </summary>
	public interface IAnimPlayInstruction
	{
		#region === Get/Set Fields ===
		string Name
		{
			get;
		}

		UnityEngine.WrapMode Wrapping
		{
			get;
		}

		float Speed
		{
			get;
		}

		float NormalizedTime
		{
			get;
		}
		#endregion
	}
}
