/*
 * Hides the primary Coherent view while a full-screen video plays and shows it again when that
 * video stops, finishes or its content unloads. While the component is enabled it listens to the
 * shared message manager's content messages, sending "Video" messages to OnVideoEvent, which
 * reacts only to content whose first video interaction is full screen. The instance IDs of
 * full-screen videos that have started are kept in a list. An unload of scene content restores the
 * view only if that content's ID was being tracked.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Zenvoro;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

namespace belmevel.Internal {
    public class CoherentFSVideoPatch : MonoBehaviour {
        /// <summary>
        /// Instance IDs of content whose full-screen video has started and not yet stopped;
        /// StartTrackingID keeps null, empty and duplicate IDs out of it.
        /// </summary>
        private List<string> currentFSVideoIDs = new List<string>();

        void OnEnable ()
        {
            RegisterListeners();
        }
        void OnDisable ()
        {
            UnregisterListeners();
        }

        private void RegisterListeners() {
            // Removing the handler first means a repeated register leaves one subscription rather
            // than a handler that runs twice per message.
            UnregisterListeners();
            MessageManager.SharedInstance.ContentMessageReceivedEvent += OnContentMessageReceivedEvent;
        }
        
        private void UnregisterListeners() {
            MessageManager.SharedInstance.ContentMessageReceivedEvent -= OnContentMessageReceivedEvent;
        }

        
        private void OnContentMessageReceivedEvent (object callingObject, string contentName, string categoryName, string methodName, params object[] parameters) {
            if (categoryName == "Video") {
                OnVideoEvent ( callingObject as SceneContent, categoryName, methodName, parameters );
            }
            else if (categoryName == "SceneController" && methodName == "SceneContentUnloadStarted" ) {
            	// The unloading content's ID is read from the second parameter; a null or
            	// one-element parameter array is ignored.
            	object contID = (parameters != null && parameters.Length > 1 ) ? parameters[1] : null;
            	if ( contID != null ) {
            		// The view is shown only when the unloaded content was a tracked full-screen
            		// video, so unrelated unloads leave visibility alone.
            		if ( StopTrackingID ( contID.ToString() ) ) {
            			ShowCoherent ( true );
            		}
            	}
            }
        }
        
        private void OnVideoEvent ( SceneContent fromContent, string categoryName, string methodName, params object[] parameters ) {
    		if (fromContent == null) {
    			return;
    		}
    		ISceneContentInteraction_Video videoPlayback = fromContent.GetFirstSceneContentInteraction<ISceneContentInteraction_Video>();
    		if (videoPlayback == null) {
    			return;
    		}
    		if ( !videoPlayback.IsFullScreenVideo ) {
    			return;
    		}

            // Null means the method does not change visibility; false hides the view on "Started"
            // and true shows it on "Stopped" or "Finished".
            bool? newState;
            switch (methodName)
            {
            case "Started":
            	newState = false;
            	break;
            case "Stopped":
            	newState = true;
            	break;
            case "Finished":
            	newState = true;
            	break;
            default:
            	newState = null;
            	break;
            }
            if ( newState != null ) {
	            if ( ! newState.Value ) {
	            	StartTrackingID ( fromContent.InstanceID );
	            }
	            else {
	            	StopTrackingID ( fromContent.InstanceID );
	            }
	            // Visibility follows the latest event alone: two videos started and one stopped
	            // shows the view even though one ID is still tracked.
	            ShowCoherent ( newState.Value );
            }
        }
        
        private void ShowCoherent ( bool toState ) {
       		ARPCoherentControllerManager.SharedInstance.PrimaryViewVisible = toState;
        }
        
        /// <summary>
        /// Returns false for a null, empty or already tracked ID, so each ID appears at most once
        /// and the single Remove in StopTrackingID clears it.
        /// </summary>
        private bool StartTrackingID ( string id ) {
    		if (String.IsNullOrEmpty(id)) {
    			return false;
    		}
    		
   			if ( currentFSVideoIDs.Contains(id) ) {
    			return false;
    		}
            currentFSVideoIDs.Add ( id );
            return true;
        }
        private bool StopTrackingID ( string id ) {
       		return currentFSVideoIDs.Remove(id);
        }
    }
}
