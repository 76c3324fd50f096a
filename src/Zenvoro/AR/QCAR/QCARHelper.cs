using System;
using UnityEngine;
using Vuforia;

namespace Zenvoro.AR.QCAR
{
	/// <summary>
	/// Brings up and tears down Vuforia: the AR camera (a QCARBehaviour with its child "Camera"), which initialises
	/// on its first frame and reports a failure through InitializationError; SetState starts and stops the camera.
	/// </summary>
	public static class QCARHelper
	{
		public static event Action<QCARUnity.InitError> InitializationError;

		private static QCARBehaviour arBehaviour;

		public static bool Initialized
		{
			get { return arBehaviour != null && QCARManager.Instance.Initialized; }
		}

		public static Camera ARCam
		{
			get
			{
				Transform cam = arBehaviour == null ? null : arBehaviour.transform.FindChild("Camera");
				return cam == null ? null : cam.GetComponent<Camera>();
			}
		}

		public static void AttemptToInitialise()
		{
			if (arBehaviour != null)
				return;

			arBehaviour = UnityEngine.Object.FindObjectOfType<QCARBehaviour>();
			if (arBehaviour == null)
			{
				arBehaviour = new GameObject("ARCamera").AddComponent<QCARBehaviour>();
				new GameObject("Camera").AddComponent<Camera>().transform.parent = arBehaviour.transform;
			}
			arBehaviour.RegisterQCARInitErrorCallback(OnInitError);
		}

		public static void AttemptToDestroy()
		{
			if (arBehaviour == null)
				return;

			arBehaviour.UnregisterQCARInitErrorCallback(OnInitError);
			UnityEngine.Object.Destroy(arBehaviour.gameObject);
			arBehaviour = null;
		}

		public static void SetState(bool toState)
		{
			if (arBehaviour != null)
				arBehaviour.enabled = toState;
		}

		private static void OnInitError(QCARUnity.InitError error)
		{
			if (InitializationError != null)
				InitializationError(error);
		}
	}
}
