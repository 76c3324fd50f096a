/*
 * Lets a developer steer the shared gyroscope's rotation in the editor while holding Shift.
 * Shift+Z aims RotationOffset along the current heading flattened to the horizontal. Shift+X
 * points it along world forward. Holding the left mouse button and dragging turns the forward
 * direction, with horizontal drag changing yaw and vertical drag tilting it. Releasing Shift or
 * the button ends the drag, and outside the editor the component destroys itself in Awake.
 */
using System;
using UnityEngine;

namespace Zenvoro.Motion
{
    public class SharedGyroEditorController : MonoBehaviour
    {
        public bool FlipX;

        public bool FlipY;

        /// <summary>
        /// Mouse position when the current drag began; null means the next frame with the button
        /// held starts a new drag.
        /// </summary>
        private Vector2? initialMP;

        /// <summary>
        /// Forward direction of Rotation at drag start; each drag frame is computed from it, not
        /// from the previous frame, so movement does not accumulate.
        /// </summary>
        private Vector3 initialFwd;

        public SharedGyroEditorController()
        {
        }

        /// <summary>
        /// Degrees of yaw per pixel of horizontal drag.
        /// </summary>
        private float GyroRotRateX
        {
            get
            {
                return 1f;
            }
        }

        /// <summary>
        /// Change in the forward vector's y component per pixel of vertical drag.
        /// </summary>
        private float GyroRotRateY
        {
            get
            {
                return 0.01f;
            }
        }

        private Quaternion StandardOffset
        {
            get
            {
                return Quaternion.identity;
            }
        }

        private void Awake()
        {
            // Update also checks isEditor, so in players the component does nothing even before it
            // is destroyed.
            if (!Application.isEditor)
            {
                UnityEngine.Object.Destroy(this);
            }
        }

        private void SetRotationOffsetToForwardDir(Vector3 fwd)
        {
            this.SetRotationOffsetToForwardDir(fwd, Vector3.up);
        }

        private void SetRotationOffsetToForwardDir(Vector3 fwd, Vector3 upDir)
        {
            IGyro sharedStatus = SharedGyroBridge.SharedStatus as IGyro;
            if (sharedStatus != null)
            {
                // The cast skips the call when the shared status does not implement IGyro;
                // StandardOffset is identity, so the look rotation becomes the offset unchanged.
                sharedStatus.RotationOffset = Quaternion.LookRotation(fwd, upDir) * this.StandardOffset;
            }
        }

        private void Update()
        {
            Vector2 mousePosition;
            float x;
            float y;
            Vector3 forwardDir;

            if (Application.isEditor)
            {
                if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
                {
                    this.initialMP = null;
                }
                else
                {
                    IGyro sharedStatus = SharedGyroBridge.SharedStatus as IGyro;
                    if (sharedStatus != null)
                    {
                        if (Input.GetKeyDown(KeyCode.Z))
                        {
                            // Keeps only the current yaw, so the new offset faces the present
                            // heading on the horizontal plane.
                            this.SetRotationOffsetToForwardDir(Quaternion.Euler(0f, sharedStatus.Rotation.eulerAngles.y, 0f) * Vector3.forward);
                            this.initialMP = null;
                        }
                        else if (Input.GetKeyDown(KeyCode.X))
                        {
                            // The result is LookRotation(forward, up) times StandardOffset, which
                            // are both identity, so the offset ends as identity.
                            sharedStatus.RotationOffset = this.StandardOffset;
                            this.SetRotationOffsetToForwardDir(Vector3.forward);
                            this.initialMP = null;
                        }
                        else if (Input.GetMouseButton(0))
                        {
                            mousePosition = Input.mousePosition;
                            if (!this.initialMP.HasValue)
                            {
                                this.initialMP = new Vector2?(mousePosition);
                                this.initialFwd = sharedStatus.Rotation * Vector3.forward;
                            }
                            Vector2 mouseOffset = mousePosition - this.initialMP.Value;
                            // With the default rates, a drag 45 pixels right and 100 pixels up
                            // turns the flattened start direction 45 degrees about y and raises
                            // its y component by 1. FlipX and FlipY negate the rates, and
                            // LookRotation normalises the resulting vector.
                            x = mouseOffset.x * (!this.FlipX ? this.GyroRotRateX : -this.GyroRotRateX);
                            y = mouseOffset.y * (!this.FlipY ? this.GyroRotRateY : -this.GyroRotRateY);
                            forwardDir = this.initialFwd;
                            // Zeroing y before the yaw turn keeps the rotation in the horizontal
                            // plane; y is then rebuilt from the starting tilt plus the vertical
                            // drag.
                            forwardDir.y = 0f;
                            forwardDir = Quaternion.Euler(0f, x, 0f) * forwardDir;
                            forwardDir.y = this.initialFwd.y + y;
                            this.SetRotationOffsetToForwardDir(forwardDir);
                        }
                        else
                        {
                            this.initialMP = null;
                        }
                    }
                }
            }
        }
    }
}
