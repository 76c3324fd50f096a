/*
 * Relays messages between the in-game message hub and a web bridge while the component is enabled.
 * Instruction requests from the web bridge are sent back into the hub as interaction requests.
 * Content messages from the hub are either folded into a per-frame game state or passed on to the
 * web bridge. One coroutine pushes the collected game state to the web bridge at the end of every
 * frame and then starts a fresh one. A second coroutine sends build information once the web
 * document reports ready.
 */
using System.Collections;
using System.Collections.Generic;
using Zenvoro.Content.ARP;
using UnityEngine;

namespace belmevel.Internal
{
    public class JSMessageBridgeBehaviour : MonoBehaviour
    {

        /// <summary>
        /// Handles kept so OnDisable can stop exactly the coroutines started in OnEnable.
        /// </summary>
        private Coroutine gameStateCoroutine;
        private Coroutine buildInfoCoroutine;

        /// <summary>
        /// Collects values for the current frame and is replaced with a new GameState right after
        /// each send, so a value set in one frame is reported only for that frame.
        /// </summary>
        private GameState gameState;
        /// <summary>
        /// Stays set once build info has been sent, so re-enabling the component does not send it
        /// again.
        /// </summary>
        private BuildInfo? buildInfo;

        /// <summary>
        /// Looked up from the shared controller manager on every access instead of being cached.
        /// </summary>
        private IARPCoherentBridge WebBridge
        {
            get
            {
                return ARPCoherentControllerManager.SharedInstance.WebBridge;
            }
        }

        void OnEnable()
        {
            // The same handlers are removed in OnDisable, so repeated enable and disable cycles do
            // not stack duplicate subscriptions.
            WebBridge.ContentInstructionRequest += OnContentInstructionRequestEvent;
            MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessageReceivedEvent;

            gameStateCoroutine = StartCoroutine(UpdateGameStateAtEndOfFrame());

            buildInfoCoroutine = StartCoroutine(UpdateBuildInfoAtEndOfFrame());
        }

        void OnDisable()
        {
            WebBridge.ContentInstructionRequest -= OnContentInstructionRequestEvent;
            MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessageReceivedEvent;

            if (gameStateCoroutine != null)
            {
                StopCoroutine(gameStateCoroutine);
                gameStateCoroutine = null;
            }

            if (buildInfoCoroutine != null)
            {
                StopCoroutine(buildInfoCoroutine);
                buildInfoCoroutine = null;
            }
        }

        void OnContentInstructionRequestEvent(string contentName, string category, string methodName, object[] parameters)
        {
            // The web event carries no caller object, so null is passed as the caller.
            MessageManager.SharedInstance.SendInteractionRequest(null, contentName, category, methodName, parameters);
        }

        void OnContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
        {
            // A null content name becomes an empty string, so neither the state update nor the web
            // bridge receives null.
            if (contentName == null)
            {
                contentName = string.Empty;
            }

            // A result of 1 means the game state consumed the message and it goes no further; 0
            // means it was not handled and is forwarded unchanged.
            int updateResult = UpdateGameStateObject(callingObject, contentName, categoryName, methodName, parameters);
            if (updateResult == 0)
            {
                WebBridge.NotifyContentEvent(contentName, categoryName, methodName, parameters);
            }
        }

        IEnumerator UpdateGameStateAtEndOfFrame()
        {
            for (; ; )
            {
                // Waiting for the end of the frame lets every message of the frame update the
                // state before it is sent.
                yield return new WaitForEndOfFrame();

                WebBridge.NotifyGameState(gameState);

                gameState = new GameState();
            }
        }

        IEnumerator UpdateBuildInfoAtEndOfFrame()
        {
            // The outer loop runs once, because buildInfo is assigned before its condition is
            // tested again. If the document is already ready, nothing is yielded and the info is
            // sent within the StartCoroutine call in OnEnable.
            while (!buildInfo.HasValue)
            {
                while (!ARPCoherentControllerManager.SharedInstance.DocumentReady)
                {
                    yield return new WaitForEndOfFrame();
                }

                buildInfo = new BuildInfo(ARPAppHelper.CurrentAppInfo);

                WebBridge.NotifyBuildInfo(buildInfo.Value);
            }
        }

        /// <summary>
        /// Example: category "Viewer", method "SetBearing", parameters {90f} sets Viewer_Bearing to
        /// 90 and returns 1. Parameters {90} hold an int, fail the float test, return 0 and are
        /// forwarded.
        /// </summary>
        int UpdateGameStateObject(object callingObject, string contentName, string categoryName, string methodName, object[] parameters)
        {
            int retVal = 0;
            switch (categoryName)
            {
                case "Viewer":
                    switch (methodName)
                    {
                        case "SetBearing":
                            if (parameters != null
                                && parameters.Length > 0
                                && parameters[0] is float)
                            {
                                gameState.Viewer_Bearing = (float)parameters[0];
                                retVal = 1;
                            }
                            break;
                    }
                    break;

            }
            return retVal;
        }
    }

    public class MessageManager
    {
        /// <summary>
        /// Created on the first read of SharedInstance and reused for every later read.
        /// </summary>
        private static IMessageManager cachedInstance;

        public static IMessageManager SharedInstance
        {
            get
            {
                if (cachedInstance == null)
                {
                    cachedInstance = new MessageManagerImpl();
                }
                return cachedInstance;
            }
        }

        private class MessageManagerImpl : IMessageManager
        {
            public event MessageRequestDelegate InteractionRequestReceivedEvent;
            public event MessageRequestDelegate ContentMessageReceivedEvent;

            /// <summary>
            /// Raising with no subscribers does nothing, and the same holds for the content message
            /// event below.
            /// </summary>
            private void RaiseInteractionRequestReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
            {
                if (InteractionRequestReceivedEvent != null)
                {
                    InteractionRequestReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
                }
            }

            private void RaiseContentMessageReceivedEvent(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
            {
                if (ContentMessageReceivedEvent != null)
                {
                    ContentMessageReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
                }
            }

            /// <summary>
            /// Reaches InteractionRequestReceivedEvent subscribers, not ContentMessageReceivedEvent
            /// ones, so the bridge behaviour does not hear its own forwarded instructions again.
            /// </summary>
            public void SendInteractionRequest(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
            {
                RaiseInteractionRequestReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
            }

            public void SendContentMessage(object callingObject, string contentName, string categoryName, string methodName, params object[] parameters)
            {
                RaiseContentMessageReceivedEvent(callingObject, contentName, categoryName, methodName, parameters);
            }
        }
    }
}
