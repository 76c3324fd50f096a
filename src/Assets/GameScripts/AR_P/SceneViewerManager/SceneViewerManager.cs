/*
 * Keeps one active scene viewer and a stack of the view configs shown through it, and switches
 * between them one request at a time. Public calls only store an enumerator in switchOp; Update
 * advances it one step per frame, so the work begins on the next frame and spans frames while
 * modules initialise, unload or load. The operation reuses the current viewer when it can handle
 * the new config, otherwise gets one from SceneViewerFactory and tears the old one down, then
 * pushes the config on success and raises a switched or failed event. While a switch runs, every
 * further request returns false.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using eldalio.Modules;

namespace Zenvoro.Content.ARP
{

    /// <summary>
    /// Simple stateful container for the current ISceneViewer. Handles switching and management of the current 
    /// ISceneViewer in line with the current view stack.
    /// 
    /// This is a sinlgeton (e.g. single app global in our case)
    /// This should exist in each scene where the current AR&P stub is instantiated.
    /// </summary>
    public class SceneViewerManager : MonoBehaviour, ISceneViewerManager
    {
        /// <summary>
        /// Event raised when the active ISceneViewer changes.  This is overall when the viewer
        /// has successfully swapped and has been able to handle the target view config.  Possibly
        /// wasn't successful, may be other error events.
        /// </summary>
        public event SceneViewerDelegate ViewerSwitchedEvent;

        /// <summary>
        /// Raised when getting, activating or loading a viewer records an error; carries the viewer
        /// current at that point, the code and the exception message, which is null when the
        /// factory had no viewer.
        /// </summary>
        public event SceneViewer_ErrorDelegate ViewerSwitchFailedEvent;

        private SceneViewer currentViewer = null;
        /// <summary>
        /// Parent given to each newly created viewer; null leaves it at the scene root.
        /// </summary>
        public Transform ViewerParent;

        /// <summary>
        /// Configs loaded successfully with addToStack set; the top is the one on screen.
        /// ResetStack counts indices from the bottom, so index i means keeping i + 1 entries.
        /// </summary>
        private Stack<IViewConfig> configs = new Stack<IViewConfig>();

        /// <summary>
        /// The ISceneViewer currently active.
        /// </summary>
        public ISceneViewer CurrentViewer
        {
            get { return this.currentViewer; }
        }

        /// <summary>
        /// True from the moment a request is accepted until Update sees the operation finish.
        /// </summary>
        public bool IsSwitchingViewer
        {
            get { return this.switchOp != null; }
        }

        #region SceneViewManager interface methods

        /// <summary>
        /// Switch from the currently active ISceneViewer to a new ViewConfig
        /// </summary>
        /// <param name="forConfig">The view config to switch and load</param>
        public bool SwitchAndLoadViewer( IViewConfig forConfig )
        {
            return StartSwitching( forConfig, true );
        }

        /// <summary>
        /// Unload the current ISceneViewer, if one is active.
        /// </summary>
        public bool UnloadCurrentViewer()
        {
            // Example: with three configs the stack is trimmed to two and the new top is shown
            // again without a second push; with one or none, the viewer is unloaded and the stack
            // cleared.
            var lastViewIndex = this.configs.Count - 1;
            if (lastViewIndex > 0)
            {
                return StartSwitchingViewerToIndex( lastViewIndex - 1 );
            }
            return ResetViewers();
        }

        /// <summary>
        /// Calls UnloadCurrentViewer until all ViewConfigs in the view stack have been popped.
        /// </summary>
        public bool ResetViewers()
        {
            // Index -1 clears the whole stack, and the null config tears the current viewer down;
            // nothing is pushed because -1 is below zero.
            return StartPushingViewerToIndex( -1, null );
        }

        public bool ResetViewers( IViewConfig newConfig  )
        {
            // Clears any existing entries, then pushes newConfig once it has loaded, leaving it as
            // the only entry.
            return StartPushingViewerToIndex( 0, newConfig );
        }

        #endregion

        void Update()
        {
            // Switching operations are marshaled via coroutine
            if ( this.switchOp != null )
            {
                // Runs the operation up to its next yield; the yielded values are ignored. False
                // means it has finished and new requests can be accepted.
                if ( !this.switchOp.MoveNext() )
                {
                    this.switchOp = null;
                }
            }
        }

        /// <summary>
        /// Only creates the enumerator; none of its body runs until Update calls MoveNext.
        /// </summary>
        bool StartSwitching( IViewConfig forConfig, bool addToStack )
        {
            if ( this.switchOp == null )
            {
                this.switchOp = SwitchViewerOperation( forConfig, addToStack );
                return true;
            }
            return false;
        }

        bool StartSwitchingViewerToIndex( int toIndex )
        {
            if ( this.switchOp != null ) return false;
            if ( toIndex < 0 ) return false;

            // Entries are popped before the switch runs, so they stay removed even if it then
            // fails.
            if ( !ResetStack( toIndex ) ) return false;
            return StartSwitching( configs.Peek(), false );
        }

        bool StartPushingViewerToIndex( int toIndex, IViewConfig forConfig )
        {
            if ( this.switchOp != null ) return false;
            // When toIndex equals Count there is nothing to pop; otherwise the stack is trimmed to
            // toIndex entries so that pushing forConfig makes it entry toIndex.
            if ( toIndex == this.configs.Count )
            {
                // nothing more to do
            }
            else
            {
                if ( !ResetStack( toIndex - 1 ) ) return false;
            }
            return StartSwitching( forConfig, toIndex >= 0 );
        }

        bool ResetStack( int toIndex )
        {
            // False when nothing would be popped, and callers drop the request. Example: Count 3
            // and toIndex 0 pop twice, keeping the bottom entry.
            if ( toIndex >= configs.Count - 1 ) return false;
            if ( toIndex < 0 ) configs.Clear();
            else
            {
                while ( toIndex < configs.Count - 1 )
                {
                    configs.Pop();
                }
            }
            return true;
        }

        /// <summary>
        /// Captured locals receive the most recent error from the viewer's events: a
        /// ViewerException supplies its own code, any other exception gives -1 cast to
        /// ViewerErrorCode.
        /// </summary>
        IEnumerator SwitchViewerOperation( IViewConfig forConfig, bool addToStack )
        {
                String moduleErrorMsg = null;
                ViewerErrorCode? moduleErrorCode = null;
                ISceneViewer oldViewer = this.currentViewer;
                SceneViewer newViewer;

                ILoaderModuleErrorDelegate moduleErrorDelegate =
                    ( ILoaderModule module, System.Exception ex ) =>
                    {
                        moduleErrorMsg = ex.Message;
                        var vEx = ex as ViewerException;
                        moduleErrorCode = vEx == null ? (ViewerErrorCode)(-1) : vEx.ErrorCode;
                    };

                if ( forConfig == null )
                {
                    newViewer = null;
                }
                else
                {
                    if ( this.currentViewer != null && this.currentViewer.CanHandleConfig( forConfig ) )
                    {
                        // existing active ViewConfig is still OK for loaded ViewConfigs, change the view stack only
                        newViewer = this.currentViewer;
                    }
                    else
                    {
                        // completely unload the existing viewer and create and use a new one.
                        newViewer = SceneViewerFactory.ViewerForMap( forConfig );
                        // With no factory viewer the error is set and all later steps are skipped,
                        // so the current viewer and the stack stay unchanged.
                        if ( newViewer == null )
                        {
                            moduleErrorCode = ViewerErrorCode.Init_ViewerNotSupported;
                        }
                        else
                        {
                            newViewer.transform.parent = ViewerParent;
                        }
                    }
                }
                if ( !moduleErrorCode.HasValue )
                {
                    // SwitchViewer
                    if ( this.currentViewer != newViewer && this.currentViewer != null && this.currentViewer.ModuleIsActive )
                    {
                        // The old viewer is deactivated and destroyed only when it is being
                        // replaced and is active; the loop waits a frame at a time for its
                        // shutdown.
                        this.currentViewer.DeactivateModule();
                        while ( this.currentViewer.IsUninitialising )
                        {
                            yield return false;
                        }

                        Destroy(this.currentViewer.gameObject);
                        this.currentViewer = null;
                    }

                    this.currentViewer = newViewer;
                    if ( this.currentViewer != null )
                    {
                        // A new viewer is activated with the error delegate attached only during
                        // initialisation; a reused one drops its loaded content instead.
                        if ( !this.currentViewer.ModuleIsActive )
                        {
                            this.currentViewer.ModuleInitFailedEvent += moduleErrorDelegate;
                            this.currentViewer.ActivateModule();
                            while ( this.currentViewer.IsInitialising ) { yield return false; }
                            this.currentViewer.ModuleInitFailedEvent -= moduleErrorDelegate;
                        }
                        else
                        {
                            this.currentViewer.UnloadContent();
                            while ( this.currentViewer.IsUnloadingContent ) { yield return false; }
                        }

                        // The config is applied even after a failed activation, but content loads
                        // only when no error was recorded.
                        this.currentViewer.SetViewConfig( forConfig );
                        if ( !moduleErrorCode.HasValue )
                        {
                            this.currentViewer.ModuleContentLoadFailedEvent += moduleErrorDelegate;
                            this.currentViewer.LoadContent();
                            while ( this.currentViewer.IsLoadingContent ) { yield return false; }
                            this.currentViewer.ModuleContentLoadFailedEvent -= moduleErrorDelegate;
                        }
                        if ( !moduleErrorCode.HasValue && addToStack ) this.configs.Push( forConfig );
                    }
                }
                // Reusing the same viewer raises no switched event even though the config changed;
                // switching an existing viewer to a null config raises it with null.
                if ( moduleErrorCode.HasValue )
                    RaiseViewerSwitchFailedEvent( this.currentViewer, moduleErrorCode.Value, moduleErrorMsg );
                else if ( oldViewer != (ISceneViewer)this.currentViewer )
                    RaiseViewerSwitchedEvent( this.currentViewer );

                Debug.Log( String.Format( "Viewer Switched: {0}".InRichColor( Color.yellow ) + "\n{1}", forConfig == null ? "<null>" : forConfig.Name, this.ToString() ) );
        }

        void RaiseViewerSwitchedEvent( ISceneViewer viewer )
        {
            if ( ViewerSwitchedEvent != null )
                ViewerSwitchedEvent( viewer );
        }

        void RaiseViewerSwitchFailedEvent( ISceneViewer viewer, ViewerErrorCode error, String msg )
        {
            if ( ViewerSwitchFailedEvent != null )
                ViewerSwitchFailedEvent( viewer, error, msg );
        }

        #region Debug

        public override string ToString()
        {
            var ret = String.Concat( "SceneViewerManager\nViews Stack Count = ", configs.Count, "\n" );
            for ( var i = 0; i < this.configs.Count; i++ )
            {
                var config = this.configs.ElementAt( i );
                // Stack enumeration starts at the top, so entry 0 is the most recently pushed
                // config.
                ret += String.Format( "{0}: {1}{2}\n", i, config.Name, i == 0 ? "<== CURRENT VIEWER" : string.Empty );
            }

            return ret;
        }
        #endregion
        #region CoroutineOperations

        IEnumerator  switchOp = null;
        #endregion
    }
}
