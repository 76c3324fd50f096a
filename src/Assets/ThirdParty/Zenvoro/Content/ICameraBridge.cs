/*
 * Wraps Unity cameras through Cam and through GetCamera by index, with CamCount giving the number.
 * It also has a settable anchor Transform, Destroy, and a lookup of ICameraController by class
 * type.
 */
using UnityEngine;


namespace Zenvoro.Content
{
	/// <summary>
	/// Camera bridge.
	/// </summary>
	public interface ICameraBridge
	{
		#region === Get/Set Fields ===

		Camera Cam
		{
			get;
		}

		int CamCount
		{
			get;
		}

		Transform Anchor
		{
			get; set;
		}
		#endregion

		#region === Methods ===
		Camera GetCamera(int atIndex);

		void Destroy();

		TController GetController<TController>() where TController : class, ICameraController;
		#endregion
	}
}
