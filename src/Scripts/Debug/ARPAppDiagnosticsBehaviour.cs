/*
 * Builds a plain-text report of app, channel, AR tracking, camera and UI-bridge state and sends it
 * to the controller manager's console log. It runs when that manager raises its diagnostics
 * request event or when the D key is pressed. The handler is attached in OnEnable and removed in
 * OnDisable, so requests are answered only while the component is enabled. GetCurrentDiagnosticMsg
 * writes its sections through local lambdas that share one StringBuilder and one indentation
 * counter. Each nested block raises indentCount before its lines and lowers it afterwards, so
 * every increment needs a matching decrement.
 */
using UnityEngine;
using eldalio.Misc;
using eldalio.Misc.Extensions;

namespace Zenvoro.Content.ARP
{
    /**
     * Diagnotic utility to log common app state
     */
    public class ARPAppDiagnosticsBehaviour : MonoBehaviour
    {
        //--------------------------------------------------------------------------
        #region MonoBehaviours

        void OnEnable()
        {
            ARPCoherentControllerManager.SharedInstance.DiagnosticsReportRequestEvent += OnDiagnosticsRequested;
        }

        void OnDisable()
        {
            ARPCoherentControllerManager.SharedInstance.DiagnosticsReportRequestEvent -= OnDiagnosticsRequested;
        }

        void Update()
        {
            // A key press builds the report twice: once for the Unity log and once inside
            // OnDiagnosticsRequested for the console log.
            if (UnityEngine.Input.GetKeyDown(KeyCode.D))
            {
                Debug.Log(GetCurrentDiagnosticMsg());
                OnDiagnosticsRequested();
            }
        }

        private void OnDiagnosticsRequested()
        {
            var str = this.GetCurrentDiagnosticMsg();
            // Every report request, from the event or from the key, ends here.
            ARPCoherentControllerManager.SharedInstance.ConsoleLog(str);
        }

        #endregion

        //--------------------------------------------------------------------------
        #region Publics and Utils

        /** build and return a log message of the scene contents and state at this point */
        public string GetCurrentDiagnosticMsg() 
        {
            // Shared by all the helper lambdas below, which append to it in order.
            var ret = new System.Text.StringBuilder();

            // Printed in place of any null value, so missing objects still show up in the report.
            string nullDescStr = "<NULL>";
            // The lambdas capture this variable and do not copy it, so changing it affects the
            // indentation of every line written afterwards.
            int indentCount = 0;
            // Target width both for section headers and for the column where values start.
            const int sepCount = 60;

            // Four spaces per level; at indentCount 2 this returns eight spaces.
            System.Func<string> indentStr = () =>
            {
                var buffer = string.Empty; 
                for(int i = 0; i < indentCount; i++) 
                { 
                    buffer += "    "; 
                } 
                
                return buffer;
            };

            var appendOverview = (System.Action<string>) ((string cb_sectionName) =>
            {
                // Example: "Overview" (8 characters) at indent 0 gives 60 - 8 = 52 '=' signs with
                // the name inserted after the 26th, so the whole line, indent included, is 60
                // characters wide.
                var len = sepCount - cb_sectionName.Length - indentStr().Length;
                // A name too long to fit is written bare, without '=' padding.
                if (len > 0)
                {
                    var sepSrc = new string('=', len);
                    var sepLine = sepSrc.Insert(sepSrc.Length / 2, cb_sectionName);
                    cb_sectionName = sepLine;
                }

                ret.AppendLine(indentStr() + cb_sectionName);
            });

            var appendSingleLine = (System.Action<string, object>) ((string cb_topic, object cb_msg) =>
            {
                // Converting here to a string or the null marker lets the lambda take enums,
                // numbers and objects alike.
                if (cb_msg != null) { cb_msg = cb_msg.ToString(); }
                else { cb_msg = nullDescStr; }

                var topic = indentStr() + cb_topic;
                var postCount = sepCount - topic.Length;
                var headSrc = topic;
                // Pads with spaces up to column 60 so that values line up; for example "Build" at
                // indent 1 is 9 characters, so 51 spaces follow. A topic that is already 60 or
                // more characters long gets no padding, and the value follows straight after it.
                var headLine = postCount <= 0 ? headSrc : headSrc + new string(' ', postCount);

                ret.AppendLine(headLine + cb_msg);
            });

            // ------------------------- general 

            appendOverview("Overview");

            appendSingleLine("ProductName", ZenvoroVersion.VersionProductName);
            appendSingleLine("Platform", UnityEngine.Application.platform);
            appendSingleLine("Version", ZenvoroVersion.VersionMarketingString);
            appendSingleLine("Build", ZenvoroVersion.VersionBuildNumber);
            appendSingleLine("ARPVersion", ARPAppHelper.CurrentAppInfo.GetPrimaryARPVersion());
            appendSingleLine("ARPPlatform", ARPAppHelper.CurrentAppInfo.GetPrimaryPlatform());
            appendSingleLine("Time", System.DateTime.UtcNow);

            // ------------------------- controller channel state

            appendOverview("Channel State");

            // When no ChannelSequenceBehaviour is found, only the null marker is logged and the
            // channel details are skipped.
            var chanSeq = GameObject.FindObjectOfType<ChannelSequenceBehaviour>();
            appendSingleLine("ChannelController", chanSeq);
            if (chanSeq != null)
            {
                var currChan = chanSeq.CurrentChannel;
                var loadedChan = chanSeq.LoadedChannel;
                var loadedARP = chanSeq.LoadedARPPlayer;

                appendSingleLine("CurrentState", chanSeq.CurrentState);

                // properties
                if (currChan != null)
                {
                    appendSingleLine("CurChannel", currChan.ID);
                    appendSingleLine("CurChannelVersion", currChan.Version);
                    var currSceneIDs = currChan.SceneIDs;
                    appendSingleLine("CurChannelSceneCount", currSceneIDs.Length);
                    // Scene lines sit one level under the channel, and each found entry's version
                    // and manifest ID one level deeper.
                    indentCount++;
                    foreach (var currScene in currSceneIDs)
                    {
                        // Resolves each scene ID to its synced entry; an ID with no entry is
                        // logged as the raw ID.
                        var sceneEntry = belmevel.Internal.BelmevelResources.SharedInstance.SyncUtil.SceneBridge.FindEntry(currScene);
                        if (sceneEntry != null)
                        {
                            appendSingleLine("Scene", sceneEntry.ID);
                            indentCount++;
                            appendSingleLine("SceneVersion", sceneEntry.Version);
                            appendSingleLine("SceneManID", sceneEntry.ManifestID);
                            indentCount--;
                        }
                        else
                        {
                            appendSingleLine("Scene", currScene);
                        }
                    }
                    indentCount--;
                }
                else
                {
                    // currChan is null on this branch, so this prints the null marker; the
                    // LoadedChannel and LoadedARPPlayer else-branches below work the same way.
                    appendSingleLine("CurChannel", currChan);
                }

                if (loadedChan != null)
                {
                    appendSingleLine("LoadedChannel", loadedChan.ChannelName);
                }
                else
                {
                    appendSingleLine("LoadedChannel", loadedChan);
                }

                if (loadedARP != null)
                {
                    appendSingleLine("LoadedARPPlayer", loadedARP.SceneName);
                    indentCount++;
                    appendSingleLine("Visible", loadedARP.IsShown);
                    indentCount--;
                }
                else
                {
                    appendSingleLine("LoadedARPPlayer", loadedARP);
                }

                // additional state variables
                appendSingleLine("ChannelLoadProgress", chanSeq.ChannelLoadProgress);
                appendSingleLine("ARPLoadProgress", chanSeq.ARPLoadProgress);
                appendSingleLine("ARPUnloadProgress", chanSeq.ARPUnloadProgress);
            }

            // ------------------------- AR state

            appendOverview("AR State");

            // With no bridge instance, the AR section shows only its header.
            var qar = ARPQCARBridge.SharedInstance;
            if (qar != null)
            {
                var targets = qar.Targets;
                // Collects every TrackableBehaviour in the scene, apart from the targets the
                // bridge registered, so that the two lists can be compared in the report.
                var trackableBehaviours = GameObject.FindObjectsOfType<Vuforia.TrackableBehaviour>();

                // Logs a target's name and the content it is for; when the target has rules, also
                // whether it can be replaced and whether it deactivates when tracking is lost.
                var appendTarConfig = (System.Action<string, ITarget>)((string cb_msg, ITarget cb_config) =>
                {
                    if (cb_config != null)
                    {
                        appendSingleLine(cb_msg, cb_config.Name);
                        indentCount++;
                        appendSingleLine("ForArp", cb_config.RelevantContentName);
                        {
                            var currRule = cb_config.CurrentRules;
                            if (currRule != null)
                            {
                                appendSingleLine("Replaceable", currRule.CanBeReplacedByOtherModule);
                                appendSingleLine("DeactivateOnTrackingLost", currRule.DeactivateOnTrackingLost);
                            }
                        }
                        indentCount--;
                    }
                    else
                    {
                        appendSingleLine(cb_msg, cb_config);
                    }
                });

                // Logs a trackable behaviour's name and tracking status, plus the ID and name of
                // its underlying trackable when one is attached.
                var appendTB = (System.Action<string, Vuforia.TrackableBehaviour>)((string cb_msg, Vuforia.TrackableBehaviour cb_tb) =>
                {
                    if (cb_tb != null)
                    {
                        appendSingleLine(cb_msg, cb_tb.TrackableName);
                        indentCount++;
                        appendSingleLine("TrackingStatus", cb_tb.CurrentStatus);
                        if (cb_tb.Trackable != null)
                        {
                            appendSingleLine("Trackable", cb_tb.Trackable.ID);
                            appendSingleLine("TrackableName", cb_tb.Trackable.Name);
                        }
                        else { appendSingleLine("Trackable", cb_tb.Trackable); }
                        indentCount--;
                    }
                    else
                    {
                        appendSingleLine(cb_msg, cb_tb);
                    }
                });

                appendTarConfig("CurrentModuleTarget", qar.CurrentModuleTarget);
                appendTarConfig("CurrentTrackingTarget", qar.CurrentTrackingTarget);
                // Each marker is labelled with its index in the bridge's target array.
                appendSingleLine("RegisteredMarkerCount", targets.Length);
                indentCount++;
                for (int i = 0; i < targets.Length; i++)
                {
                    appendTarConfig("Marker: " + i, targets[i]);
                }
                indentCount--;

                appendSingleLine("TotalTrackableCount", trackableBehaviours.Length);
                indentCount++;
                for (int i = 0; i < trackableBehaviours.Length; i++)
                {
                    appendTB("Trackable: " + i, trackableBehaviours[i]);
                }
                indentCount--;
            }

            // ------------------------- camera state

            appendOverview("AR State");

            // Camera.allCameras lists only enabled cameras, so disabled ones do not appear here.
            var cams = Camera.allCameras;
            appendSingleLine("TotalCameras", cams.Length);
            indentCount++;
            for (int i = 0; i < cams.Length; i++)
            {
                var cam = cams[i];
                appendSingleLine("Name", "'" + cam.name + "'");
                indentCount++;
                appendSingleLine("Path", cam.transform.GetFullHierachyName());
                // First the component's own enabled flag, then whether it is both enabled and in
                // an active hierarchy.
                appendSingleLine("Enabled", "" + cam.enabled + " " + cam.isActiveAndEnabled);
                // First whether the object is active in the hierarchy, then its own active flag;
                // the two differ when a parent object is inactive.
                appendSingleLine("Active", "" + cam.gameObject.activeInHierarchy + " " + cam.gameObject.activeSelf);
                appendSingleLine("ClearFlags", "" + cam.clearFlags);
                appendSingleLine("Depth", "" + cam.depth);
                appendSingleLine("DepthTextureMode", "" + cam.depthTextureMode);
                appendSingleLine("Render Texture?", "" + (cam.targetTexture != null));
                appendSingleLine("Perspective?", "" + !cam.isOrthoGraphic);
                // Shows the mask both as an integer and as a base-2 string, so the set layer bits
                // can be read directly.
                appendSingleLine("CullingMask", "" + cam.cullingMask + " b: " + System.Convert.ToString(cam.cullingMask, 2));
                indentCount--;
            }
            indentCount--;


            // ------------------------- CUI state
            appendOverview("CUI State");

            // When no bridge is registered under "PlatformView", only "NOT FOUND" is logged, and
            // the indent change below still balances.
            var v = Zenvoro.Coherent.CoherentBridgeManager.BridgeFor("PlatformView");
            appendSingleLine("PlatformView", v == null ? "NOT FOUND" : "FOUND");
            indentCount++;
            if (v != null)
            {
                Zenvoro.Coherent.ICoherentBridge v2 = v;
                appendSingleLine("Path", v2.GetCurrentPath());
                appendSingleLine("IsInitialised", v2.IsInitialised);
                appendSingleLine("IsReadyForBindings", v2.IsReadyForBindings);
                appendSingleLine("IsSurfaceView", v2.IsSurfaceView);
                appendSingleLine("IsVisible", v2.IsVisible);
                appendSingleLine("ViewRect", v2.ViewRect);
            }

            indentCount--;

            // A closing header marks the end of the report.
            appendOverview("END");

            return ret.ToString();
        }

        #endregion
    }
}
