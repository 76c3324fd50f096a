/*
 * Declares an interface that shows a page by URL and hides it, raises ContentInstructionRequest
 * with a content name, category, method name and argument array, and sends content events and the
 * GameState, SyncState and BuildInfo structs out through its Notify methods.
 */
namespace Zenvoro.Content.ARP
{
    public delegate void WebDelegate_ContentInstructionRequest(string content, string category, string method, object[] ps);

    /// <summary>State the page is sent at the end of every frame.</summary>
    public struct GameState
    {
        public float Viewer_Bearing;
    }

    public struct SyncState
    {
        public string LastLoadedChannelID;
        public string CurrentCacheStateJSON;
    }

    public struct BuildInfo
    {
        public string Platform;
        public string ARPVersion;
        public int ARPBuildNumber;
        public string UnityVersion;

        /// <summary>
        /// Fills each field from appInfo, turning the platform and both versions into text with
        /// ToString; a null appInfo throws NullReferenceException.
        /// </summary>
        public BuildInfo(IARPAppInfo appInfo)
        {
            this.Platform = appInfo.GetPrimaryPlatform().ToString();
            this.ARPVersion = appInfo.GetPrimaryARPVersion().ToString();
            this.ARPBuildNumber = appInfo.GetARPBuildNumber();
            this.UnityVersion = appInfo.GetUnityVersion().ToString();
        }
    }

    public interface IARPCoherentBridge
    {
        event WebDelegate_ContentInstructionRequest ContentInstructionRequest;

        void ShowOverlay(string url);
        void HideOverlay();

        void NotifyContentEvent(string fromContentName, string category, string eventName, params object[] parameters);
        void NotifyGameState(GameState gameState);
        void NotifySyncState(SyncState syncState);
        void NotifyBuildInfo(BuildInfo buildInfo);
    }
}
