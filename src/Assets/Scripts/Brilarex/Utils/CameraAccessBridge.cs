/*
 * Declares the camera-permission contracts: a bridge that checks or requests access and must be
 * disposed, and a receiver that takes raw string messages. A handler surfaces changes as a bool
 * event.
 */
using UnityEngine;
using Brilarex.Bridges;
using System;

namespace Brilarex.Utils {
    public delegate void CameraAuthorisationStatusChangedDelegate(bool authorisation);

    public interface ICameraAccessBridgeMessageReceiver {
        void CameraAccessAuthorisationChanged(string msg);
    }

    public interface ICameraAccessBridgeMessageHandler {
        event CameraAuthorisationStatusChangedDelegate CameraAuthorisationStatusChangedEvent;
    }

    public interface ICameraAccessBridge : IDisposable {
        bool IsCameraAccessAuthorised();
        void RequestCameraAccessDialog();
        /// <summary>
        /// The constraint requires the receiver to be both a Unity MonoBehaviour and a message
        /// receiver.
        /// </summary>
        void SetMsgReceiver<T>(T receiver) where T: MonoBehaviour, ICameraAccessBridgeMessageReceiver;
    }
}
