/*
 * Connects a Coherent UI page to the content system in both directions. SetCoherentBridge
 * registers handlers for named page events, and each handler turns its arguments into a (content
 * name, category, method, parameters) instruction that RaiseContentInstructionRequest passes to
 * ContentInstructionRequest subscribers. In the other direction, ShowOverlay, HideOverlay and the
 * Notify methods push engine-side events to the page through TriggerEvent, with NotifyContentEvent
 * mapping a category and event name pair to a page event name. The stored bridge is the shared
 * state: every outgoing method except NotifyGameState uses it without a null check, so
 * SetCoherentBridge must receive a non-null bridge before any of them is called.
 */
namespace Zenvoro.Content.ARP
{
    using Coherent;
    using System.Collections.Generic;
    using UnityEngine;

    public class ARPCoherentBridge : IARPCoherentBridge
    {
        /// <summary>
        /// Backing multicast delegate for ContentInstructionRequest. It stays null until the first
        /// subscriber is added and becomes null again once the last one is removed.
        /// </summary>
        private WebDelegate_ContentInstructionRequest onARP_ContentInstructionRequest;
        private ICoherentBridge bridge;

        /// <summary>
        /// The explicit add and remove accessors store handlers in the private field, so that
        /// RaiseContentInstructionRequest can test it for null and invoke it directly.
        /// </summary>
        public event WebDelegate_ContentInstructionRequest ContentInstructionRequest
        {
            add
            {
                this.onARP_ContentInstructionRequest += value;
            }
            remove
            {
                this.onARP_ContentInstructionRequest -= value;
            }
        }

        /// <summary>
        /// Registration happens only here, so handlers exist only on the bridge passed in. Passing
        /// null clears the stored reference but unregisters nothing from a previous bridge, and
        /// later outgoing calls that lack a null check will then fail.
        /// </summary>
        public void SetCoherentBridge(ICoherentBridge toBridge)
        {
            this.bridge = toBridge;

            if (this.bridge != null)
            {
                // "InteractionReq" and "InteractionReqP0" both route to the zero-argument handler,
                // so the page may use either name. The Pn suffix is the number of extra string
                // arguments after content, category and method, and each count gets its own fixed
                // delegate type.
                this.bridge.RegisterEvent("InteractionReq", new ARPCoherentBridge.InteractionRequestDelegate_P0(this.OnWeb_InteractionRequestP0));
                this.bridge.RegisterEvent("InteractionReqP0", new ARPCoherentBridge.InteractionRequestDelegate_P0(this.OnWeb_InteractionRequestP0));
                this.bridge.RegisterEvent("InteractionReqP1", new ARPCoherentBridge.InteractionRequestDelegate_P1(this.OnWeb_InteractionRequestP1));
                this.bridge.RegisterEvent("InteractionReqP2", new ARPCoherentBridge.InteractionRequestDelegate_P2(this.OnWeb_InteractionRequestP2));
                this.bridge.RegisterEvent("InteractionReqP3", new ARPCoherentBridge.InteractionRequestDelegate_P3(this.OnWeb_InteractionRequestP3));
                this.bridge.RegisterEvent("InteractionReqP4", new ARPCoherentBridge.InteractionRequestDelegate_P4(this.OnWeb_InteractionRequestP4));
#region Legacy
                // Each of these single-purpose events maps to one fixed category and method pair.
                // For example, PlayVideo("intro") becomes the instruction ("intro", "Video",
                // "Play") with an empty parameter array.
                this.bridge.RegisterEvent("PlayAnim", new System.Action<string>(this.OnWeb_PlayAnimRequest));
                this.bridge.RegisterEvent("PlayVideo", new System.Action<string>(this.OnWeb_PlayVideoRequest));
                this.bridge.RegisterEvent("PauseVideo", new System.Action<string>(this.OnWeb_PauseVideoRequest));
                this.bridge.RegisterEvent("StopVideo", new System.Action<string>(this.OnWeb_StopVideoRequest));
                this.bridge.RegisterEvent("ResumeVideo", new System.Action<string>(this.OnWeb_ResumeVideoRequest));
                this.bridge.RegisterEvent("PlaySound", new System.Action<string>(this.OnWeb_PlaySoundRequest));
                this.bridge.RegisterEvent("StopSound", new System.Action<string>(this.OnWeb_StopSoundRequest));
                this.bridge.RegisterEvent("PauseSound", new System.Action<string>(this.OnWeb_PauseSoundRequest));
                this.bridge.RegisterEvent("OpenWebPage", new System.Action<string>(this.OnWeb_OpenWebPageRequest));
                // The AR events carry no argument, so their handlers send an empty content name.
                this.bridge.RegisterEvent("AR_SetTriggerMode", new System.Action(this.OnWeb_ARTriggerModeRequest));
                this.bridge.RegisterEvent("AR_SetTrackingMode", new System.Action(this.OnWeb_ARTrackingModeRequest));
                this.bridge.RegisterEvent("AR_ResetTrackingMode", new System.Action(this.OnWeb_ARResetTrackingModeRequest));
#endregion Legacy
            }
        }

        /// <summary>
        /// The url is the event's only argument. A bridge must already be set.
        /// </summary>
        public void ShowOverlay(string url)
        {
            Debug.Log(string.Format("{0}.ShowOverlay: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), url));
            this.bridge.TriggerEvent("ShowOverlay", new object[] { url });
        }

        public void HideOverlay()
        {
            Debug.Log(string.Format("{0}.HideOverlay", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta)));
            this.bridge.TriggerEvent("HideOverlay");
        }

        /// <summary>
        /// Logs the call with its parameters flattened to text, then forwards only the recognised
        /// category and event name pairs to the page. Any other pair is logged and nothing more.
        /// The outgoing event names do not always match the incoming ones, for example "Finished"
        /// becomes OnAnimComplete, OnVideoComplete or OnScene...Completed.
        /// </summary>
        public void NotifyContentEvent(string fromContentName, string category, string eventName, params object[] parameters)
        {
            string strParams;

            if (parameters != null)
            {
                // Each entry is prefixed with ", " and the first two characters are cut off
                // afterwards. For example, {"walk", null} builds ", 'walk', '<NULL>'" and ends as
                // "'walk', '<NULL>'". An empty array leaves the string empty, so Substring is
                // skipped.
                strParams = string.Empty;

                for (int i = 0; i < parameters.Length; ++i)
                {
                    strParams += string.Format(", '{0}'", parameters[i] != null ? parameters[i].ToString() : "<NULL>");
                }

                if (!string.IsNullOrEmpty(strParams))
                {
                    strParams = strParams.Substring(2);
                }
            }
            else
            {
                // A null array is logged as the literal text null, which tells it apart from an
                // empty array, whose text is empty.
                strParams = "null";
            }

            Debug.Log(string.Format("{0}.{1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta),
                string.Format("ARPScenePlayer.NotifyContentEvent('{0}', '{1}', '{2}', Params:'{3}'", fromContentName, category, eventName, strParams)));

            switch (category)
            {
                case "Anim":
                    // For Anim events the animation name comes from the first parameter. If that
                    // parameter is missing or null, nothing is sent to the page.
                    if (parameters != null && parameters.Length > 0 && parameters[0] != null)
                    {
                        string animName = parameters[0].ToString();

                        switch (eventName)
                        {
                            case "Started":
                                Debug.Log(string.Format("{0}.NotifyAnimStarted: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), animName));
                                this.bridge.TriggerEvent("OnAnimStart", new object[] { animName });
                                break;
                            case "Finished":
                                Debug.Log(string.Format("{0}.NotifyAnimCompleted: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), animName));
                                this.bridge.TriggerEvent("OnAnimComplete", new object[] { animName });
                                break;
                        }
                    }
                    break;
                case "Video":
                    // Video events send fromContentName as the page argument and ignore
                    // parameters.
                    switch (eventName)
                    {
                        case "Started":
                            Debug.Log(string.Format("{0}.NotifyVideoStarted: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), fromContentName));
                            this.bridge.TriggerEvent("OnVideoStarted", new object[] { fromContentName });
                            break;
                        case "Stopped":
                            Debug.Log(string.Format("{0}.NotifyVideoStopped: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), fromContentName));
                            this.bridge.TriggerEvent("OnVideoStopped", new object[] { fromContentName });
                            break;
                        case "Finished":
                            Debug.Log(string.Format("{0}.NotifyVideoFinished: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.magenta), fromContentName));
                            this.bridge.TriggerEvent("OnVideoComplete", new object[] { fromContentName });
                            break;
                    }
                    break;
                case "SceneController":
                    // Each case forwards fromContentName plus a fixed number of leading entries:
                    // one for LoadStarted, three for UnloadProgress and UnloadFailed, and two for
                    // the rest. The caller must supply at least that many entries, and any extra
                    // ones are dropped.
                    switch (eventName)
                    {
                        case "SceneContentLoadStarted":
                            this.bridge.TriggerEvent("OnSceneContentLoadStarted", new object[] { fromContentName, parameters[0] }); break;
                        case "SceneContentLoadProgress":
                            this.bridge.TriggerEvent("OnSceneContentLoadProgress", new object[] { fromContentName, parameters[0], parameters[1] }); break;
                        case "SceneContentLoadFinished":
                            this.bridge.TriggerEvent("OnSceneContentLoadCompleted", new object[] { fromContentName, parameters[0], parameters[1] }); break;
                        case "SceneContentLoadFailed":
                            this.bridge.TriggerEvent("OnSceneContentLoadFailed", new object[] { fromContentName, parameters[0], parameters[1] }); break;

                        case "SceneContentUnloadStarted":
                            this.bridge.TriggerEvent("OnSceneContentUnloadStarted", new object[] { fromContentName, parameters[0], parameters[1] }); break;
                        case "SceneContentUnloadProgress":
                            this.bridge.TriggerEvent("OnSceneContentUnloadProgress", new object[] { fromContentName, parameters[0], parameters[1], parameters[2] }); break;
                        case "SceneContentUnloadFinished":
                            this.bridge.TriggerEvent("OnSceneContentUnloadCompleted", new object[] { fromContentName, parameters[0], parameters[1] }); break;
                        case "SceneContentUnloadFailed":
                            this.bridge.TriggerEvent("OnSceneContentUnloadFailed", new object[] { fromContentName, parameters[0], parameters[1], parameters[2] }); break;
                    }
                    break;
            }
        }

        /// <summary>
        /// This is the only outgoing method that tolerates a missing bridge. Without one, the
        /// update is silently skipped.
        /// </summary>
        public void NotifyGameState(GameState gameState)
        {
            if (this.bridge != null)
                this.bridge.TriggerEvent("OnGameStateUpdated", new object[] { gameState });
        }

        /// <summary>
        /// The state object is passed to TriggerEvent as is. A bridge must already be set.
        /// </summary>
        public void NotifySyncState(SyncState syncState)
        {
            this.bridge.TriggerEvent("OnSyncStateUpdated", new object[] { syncState });
        }

        public void NotifyBuildInfo(BuildInfo buildInfo)
        {
            this.bridge.TriggerEvent("OnBuildInfoUpdated", new object[] { buildInfo });
        }

        private void OnWeb_PlayAnimRequest(string animName)
        {
            Debug.Log(string.Format("{0}.OnWeb_PlayAnimRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), animName));
            // Animation requests carry the name as a parameter and leave the content name empty.
            // Video, sound and web requests instead pass the name as the content name with no
            // parameters.
            this.RaiseContentInstructionRequest(string.Empty, "Anim", "Play", new object[] { animName });
        }

        private void OnWeb_PlayVideoRequest(string vidName)
        {
            Debug.Log(string.Format("{0}.OnWeb_PlayVideoRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), vidName));
            this.RaiseContentInstructionRequest(vidName, "Video", "Play");
        }

        private void OnWeb_ResumeVideoRequest(string vidName)
        {
            Debug.Log(string.Format("{0}.OnWeb_ResumeVideoRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), vidName));
            this.RaiseContentInstructionRequest(vidName, "Video", "Resume");
        }

        private void OnWeb_PauseVideoRequest(string vidName)
        {
            Debug.Log(string.Format("{0}.OnWeb_PauseVideoRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), vidName));
            this.RaiseContentInstructionRequest(vidName, "Video", "Pause");
        }

        private void OnWeb_StopVideoRequest(string vidName)
        {
            Debug.Log(string.Format("{0}.OnWeb_StopVideoRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), vidName));
            this.RaiseContentInstructionRequest(vidName, "Video", "Stop");
        }

        private void OnWeb_PlaySoundRequest(string soundName)
        {
            Debug.Log(string.Format("{0}.OnWeb_PlaySoundRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), soundName));
            // Sound requests use the category "Audio", not "Sound".
            this.RaiseContentInstructionRequest(soundName, "Audio", "Play");
        }

        private void OnWeb_StopSoundRequest(string soundName)
        {
            Debug.Log(string.Format("{0}.OnWeb_StopSoundRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), soundName));
            this.RaiseContentInstructionRequest(soundName, "Audio", "Stop");
        }

        private void OnWeb_PauseSoundRequest(string soundName)
        {
            Debug.Log(string.Format("{0}.OnWeb_PauseSoundRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), soundName));
            this.RaiseContentInstructionRequest(soundName, "Audio", "Pause");
        }

        private void OnWeb_OpenWebPageRequest(string contentName)
        {
            Debug.Log(string.Format("{0}.OnWeb_OpenWebPageRequest: {1}", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan), contentName));
            // The page supplies a content name here, not a URL. Resolving it is left to the
            // instruction subscribers.
            this.RaiseContentInstructionRequest(contentName, "Web", "OpenWebPage");
        }

        private void OnWeb_ARTriggerModeRequest()
        {
            Debug.Log(string.Format("{0}.OnWeb_ARTriggerModeRequest: ", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan)));
            this.RaiseContentInstructionRequest(string.Empty, "AR", "ActivateTriggerMode");
        }

        private void OnWeb_ARTrackingModeRequest()
        {
            Debug.Log(string.Format("{0}.OnWeb_ARTrackingModeRequest: ", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan)));
            this.RaiseContentInstructionRequest(string.Empty, "AR", "ActivateTrackingMode");
        }

        private void OnWeb_ARResetTrackingModeRequest()
        {
            Debug.Log(string.Format("{0}.OnWeb_ARResetTrackingModeRequest: ", DebugUtilityExtensions.InRichColor("ARPCoherentBridge", Color.cyan)));
            this.RaiseContentInstructionRequest(string.Empty, "AR", "ResetTrackingMode");
        }

        /// <summary>
        /// Common sink for the fixed-arity Pn handlers. It adds nothing beyond the forwarding call.
        /// </summary>
        private void OnWeb_InteractionRequest(string contentName, string category, string methodName, params object[] ps)
        {
            this.RaiseContentInstructionRequest(contentName, category, methodName, ps);
        }

        /// <summary>
        /// With no subscribers the request is dropped silently. Callers that pass no trailing
        /// arguments get an empty array, not null, because of params.
        /// </summary>
        private void RaiseContentInstructionRequest(string contentName, string category, string methodName, params object[] parameters)
        {
            if (this.onARP_ContentInstructionRequest != null)
                this.onARP_ContentInstructionRequest(contentName, category, methodName, parameters);
        }

        /// <summary>
        /// Each Pn handler packs its string arguments into an object[] so that subscribers see one
        /// shape whatever the count. P0 passes an empty array.
        /// </summary>
        private void OnWeb_InteractionRequestP0(string contentName, string category, string methodName)
        {
            this.OnWeb_InteractionRequest(contentName, category, methodName, new object[] { });
        }

        private void OnWeb_InteractionRequestP1(string contentName, string category, string methodName, string p1)
        {
            // The P1 to P4 handlers keep the page's argument order, so p1 is always index 0 of the
            // parameter array.
            this.OnWeb_InteractionRequest(contentName, category, methodName, new object[] { p1 });
        }

        private void OnWeb_InteractionRequestP2(string contentName, string category, string methodName, string p1, string p2)
        {
            this.OnWeb_InteractionRequest(contentName, category, methodName,
                new object[] { p1, p2 });
        }

        private void OnWeb_InteractionRequestP3(string contentName, string category, string methodName, string p1, string p2, string p3)
        {
            this.OnWeb_InteractionRequest(contentName, category, methodName,
                new object[] { p1, p2, p3 });
        }

        private void OnWeb_InteractionRequestP4(string contentName, string category, string methodName, string p1, string p2, string p3, string p4)
        {
            this.OnWeb_InteractionRequest(contentName, category, methodName,
                new object[] { p1, p2, p3, p4 });
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are compiled only when
        /// UNITY_EDITOR is defined. Output looks like "core.desc: 'a' 'b'", and parameters are
        /// appended only when at least one is given.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR")]
        private void DebugLog(string coreMsg, Color col, string desc, params object[] parameters)
        {
            string buildString = string.Format("{0}.{1}", DebugUtilityExtensions.InRichColor(coreMsg, col), desc);

            if (parameters != null && parameters.Length > 0)
            {
                // The ": " separator is left out when desc already ends with a newline, so the
                // parameters start on the next line.
                if (!buildString.EndsWith("\n"))
                {
                    buildString += ": ";
                }

                buildString += GenParamsString(parameters);
            }

            Debug.Log(buildString);
        }

        /// <summary>
        /// Recurses into nested arrays and wraps each one in brackets. For example, {"x", new[]{1,
        /// 2}, null} yields "'x' ['1' '2'] '&lt;NULL&gt;'". Strings are not System.Array, so they
        /// are quoted rather than split. A null collection yields an empty string.
        /// </summary>
        private string GenParamsString(System.Collections.IEnumerable ps)
        {
            if (ps == null)
                return string.Empty;

            string format = "'{0}'";
            string result = string.Empty;

            foreach (var p in ps)
            {
                if (result.Length > 0)
                    result += " ";

                if (p is System.Array)
                {
                    result += string.Format("[{0}]", GenParamsString((System.Collections.IEnumerable)p));
                }
                else
                {
                    result += string.Format(format, (p == null) ? "<NULL>" : p.ToString());
                }
            }

            return result;
        }

        private delegate void InteractionRequestDelegate(string contentName, string category, string methodName, params string[] parameters);

        /// <summary>
        /// These fixed signatures decide how many string arguments each registered event name
        /// expects from the page, from zero up to four after content, category and method.
        /// </summary>
        private delegate void InteractionRequestDelegate_P0(string contentName, string category, string methodName);

        private delegate void InteractionRequestDelegate_P1(string contentName, string category, string methodName, string p1);

        private delegate void InteractionRequestDelegate_P2(string contentName, string category, string methodName, string p1, string p2);

        private delegate void InteractionRequestDelegate_P3(string contentName, string category, string methodName, string p1, string p2, string p3);

        private delegate void InteractionRequestDelegate_P4(string contentName, string category, string methodName, string p1, string p2, string p3, string p4);
    }
}
