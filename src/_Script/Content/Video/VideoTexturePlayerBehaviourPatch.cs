/*
 * Chooses a per-platform controller name and writes it into the sibling
 * VideoTexturePlayerBehaviour's PlayerType during Awake, then removes itself. This runs before the
 * player's first Update, which is where the controller is first created from that name.
 */
using UnityEngine;

namespace Zenvoro.Content.Video
{
    [RequireComponent(typeof(VideoTexturePlayerBehaviour))]
    public class VideoTexturePlayerBehaviourPatch : MonoBehaviour
    {
        public string PlayerType_Editor = "Debug";
        public string PlayerType_Android;
        public string PlayerType_iOS;
        public string PlayerType_OSX;
        public string PlayerType_Windows;

        public void Awake()
        {
            VideoTexturePlayerBehaviour videoPlayer = GetComponent<VideoTexturePlayerBehaviour>();
            if (videoPlayer != null)
            {
                string patchStr = GetPatchedString();
                // A null or empty entry, including any platform not listed below, leaves the
                // player's own PlayerType unchanged.
                if (!string.IsNullOrEmpty(patchStr))
                {
                    videoPlayer.PlayerType = patchStr;
                }
            }

            // Only the component is destroyed, not its GameObject, so the player keeps running
            // with the chosen type.
            Destroy(this);
        }

        private string GetPatchedString()
        {
            // The editor is checked first, so PlayerType_Editor wins over the platform fields
            // whenever the game runs inside the editor.
            if (Application.isEditor)
            {
                return PlayerType_Editor;
            }
                
            if (Application.platform == RuntimePlatform.Android)
            {
                return PlayerType_Android;
            }
            
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                return PlayerType_iOS;
            }
                
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                return PlayerType_OSX;
            }

            if (Application.platform == RuntimePlatform.WindowsPlayer)
            {
                return PlayerType_Windows;
            }

                return null;
        }
    }
}
