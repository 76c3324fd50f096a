/*
 * Contract for a native push plugin: listener GameObjects, reading deep links and incoming pushes
 * with optional clearing, push and location toggles, tags, alias and push ID.
 */
using UnityEngine;

interface IUAirshipPlugin {
    void AddListener (GameObject gameObject) ;
    void RemoveListener (GameObject gameObject) ;
    string GetDeepLink (bool clear) ;
    string GetIncomingPush(bool clear);
    bool IsPushEnabled ();
    void EnablePush ();
    void DisablePush ();
    void AddTag (string tag);
    void RemoveTag (string tag) ;
    string GetTags ();
    void SetAlias (string alias) ;
    string GetAlias ();
    string GetPushID ();
    bool IsLocationEnabled () ;
    void EnableLocation () ;
    void DisableLocation () ;
    bool IsBackgroundLocationEnabled ();
    void EnableBackgroundLocation ();
    void DisableBackgroundLocation ()   ;
} 
