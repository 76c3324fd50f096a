/*
 * Declares shared resource contracts. A browser launches URLs externally behind a validation
 * callback. A helper turns parsed material data into shaders and Unity materials. A resource hub
 * exposes these together with the gallery and sync stores, a root directory and landing-page
 * paths. The landing and pre-landing pages each have a custom and a default variant, and each
 * variant has a Has flag and a path.
 */
using System;
using eldalio.Misc;
using eldalio.Misc.Obj;
using UnityEngine;

namespace belmevel.Internal {
    /// <summary>
    /// The URL is passed by ref and a bool is returned, so a validator can both refuse a launch and
    /// rewrite the URL.
    /// </summary>
    public delegate bool BrowserCanOpenUrlRequestDelegate (IBelmevelBrowser BelmevelBrowser, ref string url);
    public delegate void BrowserWillLaunchUrlDelegate (IBelmevelBrowser BelmevelBrowser, string url);

    public interface IBelmevelBrowser {
        event BrowserWillLaunchUrlDelegate BrowserWillLaunchUrlExternallyEvent;

        /// <summary>
        /// This property is set-only, so the interface gives no way to read back an assigned
        /// validator.
        /// </summary>
        BrowserCanOpenUrlRequestDelegate ValidateLaunchURLExternallyRequestCB {
            set;
        }

        void LaunchURLExternally (string url);
    }


    public interface IMaterialHelper {
        Shader LoadShader(IObjMtl forMtl);
        Material GenerateMaterial (IObjMtl forMtl);
        Material GenerateMaterial (IObjMtl forMtl, IlluminationModel? forcedModel, IlluminationModel? fallbackModel);
    }

    public interface IBelmevelResources {
        IBelmevelBrowser Browser { get; }
        IGalleryDB GalleryBridge { get; }
        ISyncUtil SyncUtil { get; }
        IMaterialHelper MaterialHelper { get; }

        string CoherentRootDirectory { get; }

        bool HasCustomLandingPageUI {get;}
        string CustomLandingPageUIPath {get;}
        
        bool HasDefaultLandingPageUI {get;}
        string DefaultLandingPageUIPath {get;}

        bool HasCustomPreLandingPageUI {get;}
        string CustomPreLandingPageUIPath {get;}
        
        bool HasDefaultPreLandingPageUI {get;}
        string DefaultPreLandingPageUIPath {get;}

        /// <summary>
        /// Takes a last-modified time and returns a bool; the pre-landing page has a matching check
        /// below.
        /// </summary>
        bool LandingPageIsUpToDate (DateTime lastModifiedTime);
        bool PreLandingPageIsUpToDate (DateTime lastModifiedTime);
    }
}
