/*
 * Wraps one analytics translator and turns app events into Log objects sent to it, adjusting each
 * log to whether the translator is the Google or the Mixpanel implementation. The constructor
 * caches typed casts of the translator and picks an event-name converter. Each event method passes
 * a fixed internal name through that converter, builds a Log with CreateLog and hands it to DoLog.
 * DoLog drops the log unless a translator exists and reports a started session, so StartSession
 * has to come before event logging. StartSession starts the translator, records a UTC start time
 * and, for either backend, logs a start event. EndSession logs a finish event with the elapsed
 * seconds and then ends the translator's session, while user properties go to Mixpanel profile
 * updates and navigation state goes to the Google page or to Mixpanel super properties.
 */
using System;
using System.Collections.Generic;

using Zenvoro.Analytics;
using Zenvoro.Misc;

namespace Zenvoro.Content.ARP
{

    /// <summary>
    /// An instance is bound to one translator for its whole life: analytics and its two casts are
    /// assigned only in the constructor, and the rest of the class branches on which cast is
    /// non-null.
    /// </summary>
    public class AnalyticLogger
    {
        
        #region core properties and methods
        
        
        // # PROPERTIES
        
        
        public string  Name { get; private set; }
        
        
        /// <summary>
        /// Copied from the translator's UserID at construction, or null without a translator; later
        /// SetUserID calls here do not change it.
        /// </summary>
        public string  FallbackUserID { get; set; }
        
        
        /// <summary>
        /// May be null. Every method that would reach the translator checks it first and then does
        /// nothing, and GetUserID returns null.
        /// </summary>
        private IZenvoroAnalyticTranslator  analytics;
        /// <summary>
        /// Typed views of analytics made with 'as' casts. Each is null unless the translator is
        /// that concrete type or derives from it, and they select the backend-specific branches
        /// throughout the class.
        /// </summary>
        private ZenvoroAnalyticTranslator_Google  analytics_G;
        private ZenvoroAnalyticTranslator_Mixpanel  analytics_MP;
        
        /// <summary>
        /// Maps the fixed internal event names used by the event methods to the names actually
        /// sent. It is chosen once in the constructor and is never null afterwards.
        /// </summary>
        private Func<string, string>  evNameConverter;
        
        
        public bool  SessionStarted
        {
            get
            {
                // False when there is no translator, otherwise whatever the translator reports;
                // CanLog applies the same test to gate every log.
                return analytics != null && analytics.SessionStarted;
            }
        }
        
        
        /// <summary>
        /// UTC time of the most recent StartSession that reached a translator, null before that;
        /// ExtraSessionStoppedLogic measures the session length from it.
        /// </summary>
        private DateTime?  sessionStartTime;
        
        
        // # CTORS
        
        
        public AnalyticLogger(string name, IZenvoroAnalyticTranslator analyticTranslator)
        {
            // A null name becomes the empty string, so Name is never null.
            Name = name == null ? string.Empty : name;
            analytics = analyticTranslator;
            
            // Both casts are attempted, but Google is tested first below, so it takes precedence
            // when choosing the converter.
            analytics_G = analytics as ZenvoroAnalyticTranslator_Google;
            analytics_MP = analytics as ZenvoroAnalyticTranslator_Mixpanel;
            
            FallbackUserID = analytics == null ? null : analytics.UserID;
            
            if (analytics_G != null)
            {
                evNameConverter = GoogleEventNameConverter;
            }
            else if (analytics_MP != null)
            {
                evNameConverter = MixpanelEventNameConverter;
            }
            
            // Reached for a null translator or any translator that is neither Google nor Mixpanel,
            // and then event names pass through unchanged.
            if (evNameConverter == null)
            {
                evNameConverter = DefaultEventNameConverter;
            }
        }
        
        
        // # ANALYTIC SESSION-RELATED METHODS
        
        
        public void  StartSession(string apiKey, string serverUrl, string token)
        {
            if (analytics != null)
            {
                // The translator's session is started first so that, when ExtraSessionStartedLogic
                // logs the start event, CanLog can already see analytics.SessionStarted; with the
                // calls reversed that event could be dropped.
                analytics.StartSession(apiKey, serverUrl, token);
                ExtraSessionStartedLogic();
            }
        }
        
        
        public void  EndSession()
        {
            if (analytics != null)
            {
                // Runs before analytics.EndSession so the finish event is logged while the
                // translator still reports a started session, and while Mixpanel still holds the
                // Session ID super property.
                ExtraSessionStoppedLogic();
                analytics.EndSession();
            }
        }
        
        
        public void  SetUserID(string toID)
        {
            if (analytics != null)
            {
                // Changes only the translator's ID. FallbackUserID keeps its constructor value,
                // and the Mixpanel 'User.Distinct ID' super property is refreshed only at the next
                // session start.
                analytics.SetUserID(toID);
            }
        }
        
        
        public string  GetUserID()
        {
            if (analytics != null)
            {
                return analytics.UserID;
            }
            else
            {
                return null;
            }
        }
        
        
        public void  SetUserProperty(string propertyName, string propertyVal, string customSetOperation)
        {
            // Has an effect only with a Mixpanel translator; PerformSetUserProperty decides the
            // operation and how the value is converted.
            PerformSetUserProperty(propertyName, propertyVal, customSetOperation);
        }
        
        
        public void  SetNavigationState(string currentGroup, string currentScene)
        {
            // Google takes precedence: with a Google translator the Mixpanel branch is never
            // reached.
            ZenvoroAnalyticTranslator_Google transG = analytics_G;
            if (transG != null) {
                
                // Page ID and title are built as paths. For group '12' and scene '5' the ID
                // becomes BuildName + '/Group-12/Scene-5', while the title gets only '/Group-12'.
                // The scene is ignored when the group is empty, and with neither the two values
                // stay at their base names.
                string pageID = ZenvoroVersion.BuildName;
                // The title falls back to BuildName when the product name is null or empty.
                string pageTitle = !string.IsNullOrEmpty(ZenvoroVersion.VersionProductName) ? ZenvoroVersion.VersionProductName : ZenvoroVersion.BuildName;
                
                if (!string.IsNullOrEmpty(currentGroup))
                {
                    pageID = pageID + "/Group-" + currentGroup;
                    pageTitle = pageTitle + "/Group-" + currentGroup;
                    
                    if (!string.IsNullOrEmpty(currentScene))
                    {
                        pageID = pageID + "/Scene-" + currentScene;
                    }
                }
                
                transG.SetPage(pageTitle, pageID);
            }
            else {
                
                ZenvoroAnalyticTranslator_Mixpanel transMP = analytics_MP;
                if (transMP != null) {
                    
                    // Display names are looked up only for non-empty IDs, and the lookup results
                    // themselves may be empty.
                    string groupName = string.IsNullOrEmpty(currentGroup) ? null : ARPAppHelper.GetNameForChannel(currentGroup);
                    string sceneName = string.IsNullOrEmpty(currentScene) ? null : ARPAppHelper.GetNameForScene(currentScene);
                    
                    // Each of the four super properties is either set or removed, so none keeps a
                    // value from the previous navigation state. An ID can be set while its name is
                    // removed when the lookup gave nothing.
                    if (string.IsNullOrEmpty(currentGroup))
                    {
                        transMP.RemoveSuperProperty("Group ID");
                    }
                    else
                    {
                        transMP.SetSuperProperty("Group ID", currentGroup);
                    }
                    if (string.IsNullOrEmpty(currentScene))
                    {
                        transMP.RemoveSuperProperty("Scene ID");
                    }
                    else
                    {
                        transMP.SetSuperProperty("Scene ID", currentScene);
                    }
                    
                    if (string.IsNullOrEmpty(groupName))
                    {
                        transMP.RemoveSuperProperty("Group Name");
                    }
                    else
                    {
                        transMP.SetSuperProperty("Group Name", groupName);
                    }
                    if (string.IsNullOrEmpty(sceneName))
                    {
                        transMP.RemoveSuperProperty("Scene Name");
                    }
                    else
                    {
                        transMP.SetSuperProperty("Scene Name", sceneName);
                    }
                }
            }
        }
        
        #endregion
        
        
        #region private methods
        
        
        /// <summary>
        /// Same test as SessionStarted; it is the single gate that DoLog checks before anything
        /// reaches the translator.
        /// </summary>
        private bool  CanLog()
        {
            return analytics != null && analytics.SessionStarted;
        }
        
        
        private void  DoLog(ILog log)
        {
            // Logs made while no session is started are silently dropped, and so are null logs
            // passed in through CustomLog(ILog).
            if (CanLog() && log != null)
            {
                analytics.LogEvent(log);
            }
        }
        
        
        // this session is more of a tracking thing for us, and not something that
        // exists in mixpanel, so we can perform any required operations here
        private void  ExtraSessionStartedLogic()
        {
            // Recorded for every translator, not just Mixpanel, because ExtraSessionStoppedLogic
            // also computes the Google finish duration from it.
            sessionStartTime = DateTime.UtcNow;
            
            if (analytics_MP != null)
            {
                ZenvoroAnalyticTranslator_Mixpanel transMP = analytics_MP;
                
                DateTime timeSessionStarted = sessionStartTime.Value;
                // One string serves both as the profile timestamps and as the Session ID super
                // property, so a session is identified by its start time.
                string timeSessionStartedAsStr = MixpanelAnalytics.DateTimeToString(timeSessionStarted);
                MixpanelUpdateInstructions instr;
                
                // the first session time must only be stored once, so we use "SetOnce" for this
                instr = new MixpanelUpdateInstructions();
                instr.Operation = MixpanelUpdateOperation.SetOnce;
                instr["First Session"] = timeSessionStartedAsStr;
                transMP.LogProfileUpdate(instr);
                
                // and update this session counter
                instr = new MixpanelUpdateInstructions();
                instr.Operation = MixpanelUpdateOperation.Add;
                // Add with 1 increments the profile counter once for each session start.
                instr["Session Count"] = 1;
                transMP.LogProfileUpdate(instr);
                
                // set our last session time
                instr = new MixpanelUpdateInstructions();
                instr.Operation = MixpanelUpdateOperation.Set;
                instr["Last Session"] = timeSessionStartedAsStr;
                transMP.LogProfileUpdate(instr);
                
                // # SESSION CONTEXT
                
                transMP.SetSuperProperty("Session ID", timeSessionStartedAsStr);
                
                // Read from the translator at start time. With no ID, a 'User.Distinct ID' left
                // over from an earlier session is removed instead of being kept.
                string userID = GetUserID();
                if (string.IsNullOrEmpty(userID))
                {
                    transMP.RemoveSuperProperty("User.Distinct ID");
                }
                else
                {
                    transMP.SetSuperProperty("User.Distinct ID", userID);
                }
                
                // Logged after the super properties are set, so they are already in place when the
                // start event is sent.
                LogSessionStarted();
            }
            else if (analytics_G != null)
            {
                // Only these two backends get a start event; any other translator type logs
                // nothing here, although the start time was still recorded.
                LogSessionStarted();
            }
        }
        
        
        private void  ExtraSessionStoppedLogic()
        {
            // Whole seconds since the start, truncated by integer division of ticks at 10,000,000
            // per second, so a 90.7-second session gives 90. It is null if StartSession never
            // reached a translator, and the finish event then carries no duration.
            int? secondsElapsedDuringSession = sessionStartTime != null ?
                                               (int?)( (DateTime.UtcNow.Subtract(sessionStartTime.Value.ToUniversalTime() ) ).Ticks / 10000000L) :
                                               (int?)null
                                               ;
            
            ZenvoroAnalyticTranslator_Mixpanel transMP;
            if ((transMP = analytics_MP) != null)
            {
                // Logged before the Session ID super property is removed, so the finish event
                // still carries that ID.
                LogSessionFinished(secondsElapsedDuringSession);
                
                // this session ID is now terminated, so no need to keep referring to this
                transMP.RemoveSuperProperty("Session ID");
            }
            else if (analytics_G != null)
            {
                LogSessionFinished(secondsElapsedDuringSession);
            }
        }
        
        
        // the default property setting on Mixpanel is "Set", where it will accept
        // any value regardless of it already existing for this user (and if so, update it).
        // the "customSetOperation" string selects which action is required:
        // 
        // key:          |  Mixpanel
        // --------------+--------------------------------------
        // "" or "Set"   |  "Set"
        // "SetOnce"     |  "SetOnce"
        // "Add"         |  "Add"
        // 
        // (additional ops: "unset", "append", "union". "Append" and "Union" work
        // on an existing array property and "unset" removes it altogether)
        private void  PerformSetUserProperty(string propertyName, string propertyVal, string customSetOperation)
        {
            // Only Mixpanel has profile updates; for any other translator, or none, the call is
            // ignored.
            ZenvoroAnalyticTranslator_Mixpanel transMP = analytics as ZenvoroAnalyticTranslator_Mixpanel;
            if (transMP != null) {
                MixpanelUpdateOperation op;
                // The match ignores case, so 'setonce', 'SetOnce' and 'SETONCE' all select
                // SetOnce. A null operation is treated as empty and so as Set.
                switch (customSetOperation != null ? customSetOperation.ToUpper() : string.Empty)
                {
                    case "":         op = MixpanelUpdateOperation.Set; break;
                    case "SET":      op = MixpanelUpdateOperation.Set; break;
                    case "SETONCE":  op = MixpanelUpdateOperation.SetOnce; break;
                    case "UNSET":    op = MixpanelUpdateOperation.Unset; break;
                    case "ADD":      op = MixpanelUpdateOperation.Add; break;
                    case "APPEND":   op = MixpanelUpdateOperation.Append; break;
                    case "UNION":    op = MixpanelUpdateOperation.Union; break;
                    // Any other string, for example 'increment', becomes Unknown and is dropped by
                    // the check below.
                    default:         op = MixpanelUpdateOperation.Unknown; break;
                }
                
                // Nothing is sent for an unknown operation or for a null or empty property name.
                if(op != MixpanelUpdateOperation.Unknown && !string.IsNullOrEmpty(propertyName)) {
                    
                    object finalPropertyVal = propertyVal;
                    bool addOp = false;
                    if (op == MixpanelUpdateOperation.Add) {
                        addOp = true;
                    }
                    // For Add the string must parse as a number. '3' becomes int 3; a value the
                    // int parse rejects but the float parse accepts becomes a float. Otherwise the
                    // value stays null and no update is sent.
                    if (addOp) {
                        // try and convert the propertyVal to an int (or float) and use as appropriate 
                        finalPropertyVal = null;
                        int iVal;
                        if (finalPropertyVal == null && StringConverter.TryImportInt(propertyVal, out iVal)) {
                            finalPropertyVal = iVal;
                        }
                        float fVal;
                        if (finalPropertyVal == null && StringConverter.TryImportFloat(propertyVal, out fVal)) {
                            finalPropertyVal = fVal;
                        }
                    }
                    
                    // For the non-Add operations a null propertyVal also stops here, so Unset with
                    // a null value sends nothing.
                    if (finalPropertyVal != null) {
                        MixpanelUpdateInstructions instr = new MixpanelUpdateInstructions();
                        instr.Operation = op;
                        
                        // Six reserved names, matched case-insensitively, go into typed fields as
                        // strings. Any other name is used as given as a key and keeps the int or
                        // float produced for Add.
                        switch (propertyName.ToLower()) {
                            case "firstname"  : { instr.FirstName = finalPropertyVal.ToString(); break; }
                            case "lastname"   : { instr.LastName = finalPropertyVal.ToString(); break; }
                            case "name"       : { instr.Name = finalPropertyVal.ToString(); break; }
                            case "username"   : { instr.UserName = finalPropertyVal.ToString(); break; }
                            case "phone"      : { instr.Phone = finalPropertyVal.ToString(); break; }
                            case "email"      : { instr.Email = finalPropertyVal.ToString(); break; }
                            default : { instr[propertyName] = finalPropertyVal; break; }
                        }
                        
                        transMP.LogProfileUpdate(instr);
                    }
                }
            }
        }
        
        #endregion
        
        
        #region public-private gap
        
        
        // this function performs the single function of creating an appropriate Log object
        // for various types of analytic logging. its parameter settings all look very
        // similar (variations on ID/More info...), but there are optional field names for
        // some settings to make some values more appropriate to different things.
        // for example, on Mixpanel, all additional parameters are arbitrary, so if we don't
        // specify what our custom parameter should be called, our data will be ambiguous.
        // on Google, custom names are ignored and the regular fields are used instead.
        // 
        // also, if time discrepancies should arise on the logging device, we want to store the
        // timestamp of the log when it happened as accurately as possible, so the time is
        // set on the logging event itself. give 0 for timestamp to remove any optional value.
        public Log  CreateLog(
            string ID = null,
            string EventName = null,
            string Message = null,
            string CustomMessageName = null,
            int? Value = null,
            DateTime? TimeStamp = null,
            TimeSpan? Duration = null,
            string Label = null,
            string CustomLabelName = null,
            Dictionary<string, string> Params = null
        )
        {
            // Null means now in UTC. A DateTime with zero ticks, such as default(DateTime), means
            // the log carries no timestamp at all.
            if (TimeStamp == null) {
                TimeStamp = DateTime.UtcNow;
            } else if (TimeStamp.Value.Ticks == 0) {
                TimeStamp = null;
            }
            
            Log log = Log.Create(Params: Params);
            log.ID = ID;
            log.EventName = EventName;
            
            log.Value = Value;
            log.TimeStamp = TimeStamp;
            // With a custom message name on a non-Google backend, the message is stored only under
            // that key and log.Message stays unset. For example, Message 'abc' with the name
            // 'Unlock Code' on Mixpanel goes to log['Unlock Code'].
            if (!string.IsNullOrEmpty(CustomMessageName)) {
                if (analytics_G != null) {
                    log.Message = Message;   // Google has no CustomX properties, instead using rigid names, so if a CustomName is used we store the value using the regular name here
                } else {
                    log[CustomMessageName] = Message;
                }
            } else {
                log.Message = Message;
            }
            // On Google the duration is folded into Value as whole seconds, but only when no Value
            // was given. A duration of 42.9 seconds gives Value 42, while an explicit Value of 7
            // is kept and the duration is lost. Other backends keep the TimeSpan in log.Duration.
            if (Duration != null) {
                if (analytics_G != null) {
                    if (log.Value == null) {
                        log.Value = (int)Duration.Value.TotalSeconds;
                    }
                } else {
                    log.Duration = Duration;
                }
            }
            // A null label adds nothing, but an empty string is still written. The key is 'l'
            // unless a custom label name is given on a non-Google backend; the event methods here
            // never pass a custom label name, so their labels always use 'l'.
            if (Label != null) {
                string keyName;
                if (!string.IsNullOrEmpty(CustomLabelName)) {
                    if (analytics_G != null) {
                        keyName = "l";
                    } else {
                        keyName = CustomLabelName;
                    }
                } else {
                    keyName = "l";
                }
                log[keyName] = Label;
            }
            
            return log;
        }
        
        
        /// <summary>
        /// Works the reverse way from the tick arithmetic in ExtraSessionStoppedLogic: 90 becomes
        /// 900,000,000 ticks, a 90-second TimeSpan. Null stays null, so events without a duration
        /// leave Duration unset.
        /// </summary>
        private TimeSpan?  TimespanForSeconds(int? seconds)
        {
            if (seconds == null) {
                return null;
            }
            return (new TimeSpan(10000000L * seconds.Value));
        }
        
        
        private string  DefaultEventNameConverter(string evName)
        {
            return evName;   // for now, no conversion
        }
        
        
        private string  GoogleEventNameConverter(string evName)
        {
            // Throws on a null name; every caller in this class passes a non-null literal. For
            // example, 'Group Loaded' would become 'Group_Loaded'.
            return evName.Replace(' ', '_');   // replace any spaces with an underscore
        }
        
        
        private string  MixpanelEventNameConverter(string evName)
        {
            // Matches are exact and case-sensitive, and any name not listed, including one cased
            // differently, is returned unchanged. Each entry spaces out the words, the sync
            // entries also gain a 'Sync: ' prefix, and 'MarkerRecognised' is renamed to 'Trigger
            // Recognised'.
            switch (evName) {
                case "SessionStarted"            : { return "Session Started"; }
                case "SessionFinished"           : { return "Session Finished"; }
                
                // # SYNC
                case "GroupListRequestStarted"   : { return "Sync: Group List Request Started"; }
                case "GroupListRequestFinished"  : { return "Sync: Group List Request Finished"; }
                case "GroupListRequestFailed"    : { return "Sync: Group List Request Failed"; }
                
                case "GroupDownloadStarted"      : { return "Sync: Group Download Started"; }
                case "GroupDownloaded"           : { return "Sync: Group Downloaded"; }
                case "GroupDownloadFailed"       : { return "Sync: Group Download Failed"; }
                
                case "SceneDownloadStarted"      : { return "Sync: Scene Download Started"; }
                case "SceneDownloaded"           : { return "Sync: Scene Downloaded"; }
                case "SceneDownloadFailed"       : { return "Sync: Scene Download Failed"; }
                
                case "GroupSyncSeqStarted"       : { return "Sync: Group Sync Seq Started"; }
                case "GroupSyncSeqFinished"      : { return "Sync: Group Sync Seq Finished"; }
                case "GroupSyncSeqFailed"        : { return "Sync: Group Sync Seq Failed"; }
                
                // # GROUPS
                case "GroupLoadStarted"          : { return "Group Load Started"; }
                case "GroupLoaded"               : { return "Group Loaded"; }
                case "GroupLoadFailed"           : { return "Group Load Failed"; }
                
                case "GroupUnloadStarted"        : { return "Group Unload Started"; }
                case "GroupUnloaded"             : { return "Group Unloaded"; }
                case "GroupUnloadFailed"         : { return "Group Unload Failed"; }
                
                // # SCENES
                case "SceneLoadStarted"          : { return "Scene Load Started"; }
                case "SceneLoaded"               : { return "Scene Loaded"; }
                case "SceneLoadFailed"           : { return "Scene Load Failed"; }
                
                case "SceneUnloadStarted"        : { return "Scene Unload Started"; }
                case "SceneUnloaded"             : { return "Scene Unloaded"; }
                case "SceneUnloadFailed"         : { return "Scene Unload Failed"; }
                
                case "SceneStarted"              : { return "Scene Started"; }
                case "SceneFinished"             : { return "Scene Finished"; }
                
                case "GroupStarted"              : { return "Group Started"; }
                case "GroupFinished"             : { return "Group Finished"; }
                
                // # CONTENT
                case "URLLaunched"               : { return "URL Launched"; }
                
                case "VideoStarted"              : { return "Video Started"; }
                case "VideoWatched"              : { return "Video Watched"; }
                
                case "PanoOpened"                : { return "Pano Opened"; }
                case "PanoViewed"                : { return "Pano Viewed"; }
                
                case "AnimStarted"               : { return "Anim Started"; }
                case "AnimFinished"              : { return "Anim Finished"; }
                
                // # STATE
                case "AppStarted"                : { return "App Started"; }
                case "AppPaused"                 : { return "App Paused"; }
                case "AppResumed"                : { return "App Resumed"; }
                
                // # CLOUD/LOCALISATION
                case "LandingPageRequestStarted"     :  { return "Sync: Landing Page Request Started"; }
                case "LandingPageRequestFinished"    :  { return "Sync: Landing Page Request Finished"; }
                case "LandingPageRequestFailed"      :  { return "Sync: Landing Page Request Failed"; }
                
                case "LandingPageSyncSeqStarted"     :  { return "Sync: Landing Page Sync Seq Started"; }
                case "LandingPageSyncSeqFinished"    :  { return "Sync: Landing Page Sync Seq Finished"; }
                case "LandingPageSyncSeqFailed"      :  { return "Sync: Landing Page Sync Seq Failed"; }
                
                case "LandingPageDownloadStarted"    :  { return "Sync: Landing Page Download Started"; }
                case "LandingPageDownloaded"         :  { return "Sync: Landing Page Downloaded"; }
                case "LandingPageDownloadFailed"     :  { return "Sync: Landing Page Download Failed"; }
                
                case "LoadingPageDownloadStarted"    :  { return "Sync: Loading Page Download Started"; }
                case "LoadingPageDownloaded"         :  { return "Sync: Loading Page Downloaded"; }
                case "LoadingPageDownloadFailed"     :  { return "Sync: Loading Page Download Failed"; }
                
                case "LandingPageLaunched"           :  { return "Landing Page Launched"; }
                case "LoadingPageLaunched"           :  { return "Loading Page Launched"; }
                case "ViewerLaunched"                :  { return "Viewer Launched"; }
                
                case "MarkerRecognised"              :  { return "Trigger Recognised"; }
                
                case "PhotoCaptured"                 :  { return "Photo Captured"; }
                case "PhotoSavedToCameraRoll"        :  { return "Photo Saved To Camera Roll"; }
                case "PhotoSavedToGallery"           :  { return "Photo Saved To Gallery"; }
                case "PhotoWatermarked"              :  { return "Photo Watermarked"; }
                
                case "GalleryItemDeleted"            :  { return "Gallery Item Deleted"; }
                case "GalleryCleared"                :  { return "Gallery Cleared"; }
                
                case "SharePhotoRequested"           :  { return "Share Photo Requested"; }
                case "ShareMessageRequested"         :  { return "Share Message Requested"; }
                case "ShareURLRequested"             :  { return "Share URL Requested"; }
                
                default                          : { return evName; }   // no conversion needed
            }
        }
        #endregion

        
        // basic session-start/stop logs
        private void  LogSessionStarted()
        {
            // The start and finish events pass through the same converter and DoLog gate as every
            // other event, so they are dropped whenever the translator does not report a started
            // session.
            string evName = evNameConverter("SessionStarted");
            DoLog(CreateLog(null, evName));
        }
        private void  LogSessionFinished(int? seconds)
        {
            string evName = evNameConverter("SessionFinished");
            // Positional call in which the seventh argument is the Duration built from the elapsed
            // seconds; a null seconds value leaves the event without one.
            DoLog(CreateLog(null, evName, null, null, null, null, TimespanForSeconds(seconds), null, null, null));
        }
        
        // # SYNC
        public void  GroupListRequestStarted(string unlockCode)
        {
            string evName = evNameConverter("GroupListRequestStarted");
            // The unlock code is the message under the custom name 'Unlock Code': a property of
            // that name on Mixpanel, the plain Message field on Google.
            DoLog(CreateLog(null, evName, unlockCode, "Unlock Code"));
        }
        public void  GroupListRequestFinished(string unlockCode, int? seconds)
        {
            string evName = evNameConverter("GroupListRequestFinished");
            // Same payload as the start event plus a duration; on Google a non-null seconds value
            // ends up in Value.
            DoLog(CreateLog(null, evName, unlockCode, "Unlock Code", null, null, TimespanForSeconds(seconds)));
        }
        public void  GroupListRequestFailed(string unlockCode)
        {
            string evName = evNameConverter("GroupListRequestFailed");
            DoLog(CreateLog(null, evName, unlockCode, "Unlock Code"));
        }
        
        // group vs scene version
        public void  GroupDownloadStarted(string ID)
        {
            string evName = evNameConverter("GroupDownloadStarted");
            // The ID is the message under 'Group ID', the pattern shared by every group event
            // below.
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        public void  GroupDownloaded(string ID, string dlStatus, int? seconds)
        {
            string evName = evNameConverter("GroupDownloaded");
            TimeSpan? tDur = TimespanForSeconds(seconds);
            // dlStatus is the eighth argument, the Label, so it is stored under key 'l' on every
            // backend.
            DoLog(CreateLog(null, evName, ID, "Group ID", null, null, tDur, dlStatus));
        }
        public void  GroupDownloadFailed(string ID)
        {
            string evName = evNameConverter("GroupDownloadFailed");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        
        public void  SceneDownloadStarted(string ID)
        {
            string evName = evNameConverter("SceneDownloadStarted");
            // The scene variants mirror the group ones, with the ID under 'Scene ID' instead.
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        public void  SceneDownloaded(string ID, string dlStatus, int? seconds)
        {
            string evName = evNameConverter("SceneDownloaded");
            TimeSpan? tDur = TimespanForSeconds(seconds);
            DoLog(CreateLog(null, evName, ID, "Scene ID", null, null, tDur, dlStatus));
        }
        public void  SceneDownloadFailed(string ID)
        {
            string evName = evNameConverter("SceneDownloadFailed");
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        
        public void  GroupSyncSeqStarted(string ID)
        {
            string evName = evNameConverter("GroupSyncSeqStarted");
            // The sync-sequence events carry the group ID the same way, and only the finished one
            // carries a duration.
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        public void  GroupSyncSeqFinished(string ID, int? seconds)
        {
            string evName = evNameConverter("GroupSyncSeqFinished");
            DoLog(CreateLog(null, evName, ID, "Group ID", null, null, TimespanForSeconds(seconds)));
        }
        public void  GroupSyncSeqFailed(string ID)
        {
            string evName = evNameConverter("GroupSyncSeqFailed");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        
        
        // # GROUPS
        public void  GroupLoadStarted(string ID)
        {
            string evName = evNameConverter("GroupLoadStarted");
            // Load and unload events follow the same pattern: the ID on every event and a duration
            // only on the completed one.
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        public void  GroupLoaded(string ID, int? seconds)
        {
            string evName = evNameConverter("GroupLoaded");
            DoLog(CreateLog(null, evName, ID, "Group ID", null, null, TimespanForSeconds(seconds)));
        }
        public void  GroupLoadFailed(string ID)
        {
            string evName = evNameConverter("GroupLoadFailed");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        
        public void  GroupUnloadStarted(string ID)
        {
            string evName = evNameConverter("GroupUnloadStarted");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        public void  GroupUnloaded(string ID, int? seconds)
        {
            string evName = evNameConverter("GroupUnloaded");
            DoLog(CreateLog(null, evName, ID, "Group ID", null, null, TimespanForSeconds(seconds)));
        }
        public void  GroupUnloadFailed(string ID)
        {
            string evName = evNameConverter("GroupUnloadFailed");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        
        
        // # SCENES
        public void  SceneLoadStarted(string ID)
        {
            string evName = evNameConverter("SceneLoadStarted");
            // On Mixpanel this goes out as 'Scene Load Started' with a 'Scene ID' property; on
            // Google the name is unchanged and the ID is the Message.
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        public void  SceneLoaded(string ID, int? seconds)
        {
            string evName = evNameConverter("SceneLoaded");
            DoLog(CreateLog(null, evName, ID, "Scene ID", null, null, TimespanForSeconds(seconds)));
        }
        public void  SceneLoadFailed(string ID)
        {
            string evName = evNameConverter("SceneLoadFailed");
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        
        public void  SceneUnloadStarted(string ID)
        {
            string evName = evNameConverter("SceneUnloadStarted");
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        public void  SceneUnloaded(string ID, int? seconds)
        {
            string evName = evNameConverter("SceneUnloaded");
            DoLog(CreateLog(null, evName, ID, "Scene ID", null, null, TimespanForSeconds(seconds)));
        }
        public void  SceneUnloadFailed(string ID)
        {
            string evName = evNameConverter("SceneUnloadFailed");
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        
        public void  SceneStarted(string ID)
        {
            string evName = evNameConverter("SceneStarted");
            // Start events carry only the ID; the matching finished event adds the duration when
            // the caller supplies one.
            DoLog(CreateLog(null, evName, ID, "Scene ID"));
        }
        public void  SceneFinished(string ID, int? seconds)
        {
            string evName = evNameConverter("SceneFinished");
            DoLog(CreateLog(null, evName, ID, "Scene ID", null, null, TimespanForSeconds(seconds)));
        }
        
        public void  GroupStarted(string ID)
        {
            string evName = evNameConverter("GroupStarted");
            DoLog(CreateLog(null, evName, ID, "Group ID"));
        }
        public void  GroupFinished(string ID, int? seconds)
        {
            string evName = evNameConverter("GroupFinished");
            DoLog(CreateLog(null, evName, ID, "Group ID", null, null, TimespanForSeconds(seconds)));
        }
        
        
        // # CONTENT
        public void  URLLaunched(string url)
        {
            string evName = evNameConverter("URLLaunched");
            // The URL is the message under 'URL'.
            DoLog(CreateLog(null, evName, url, "URL"));
        }
        
        public void  VideoStarted(string name)
        {
            string evName = evNameConverter("VideoStarted");
            // The video name is the message under 'Video Name', and VideoWatched adds the viewing
            // time as the duration.
            DoLog(CreateLog(null, evName, name, "Video Name"));
        }
        public void  VideoWatched(string name, int? seconds)
        {
            string evName = evNameConverter("VideoWatched");
            DoLog(CreateLog(null, evName, name, "Video Name", null, null, TimespanForSeconds(seconds)));
        }
        
        public void  PanoOpened(string name)
        {
            string evName = evNameConverter("PanoOpened");
            // The pano events follow the video pattern, with the name under 'Pano Name'.
            DoLog(CreateLog(null, evName, name, "Pano Name"));
        }
        public void  PanoViewed(string name, int? seconds)
        {
            string evName = evNameConverter("PanoViewed");
            DoLog(CreateLog(null, evName, name, "Pano Name", null, null, TimespanForSeconds(seconds)));
        }
        
        public void  AnimStarted(string name, string animName)
        {
            string evName = evNameConverter("AnimStarted");
            // name is the message under 'Anim Name' and animName is the label under 'l'; neither
            // animation event carries a duration.
            DoLog(CreateLog(null, evName, name, "Anim Name", null, null, null, animName));
        }
        public void  AnimFinished(string name, string animName)
        {
            string evName = evNameConverter("AnimFinished");
            DoLog(CreateLog(null, evName, name, "Anim Name", null, null, null, animName));
        }
        
        
        // # STATE
        public void  AppPaused()
        {
            string evName = evNameConverter("AppPaused");
            // No payload: only the converted event name and the current UTC timestamp from
            // CreateLog.
            DoLog(CreateLog(null, evName));
        }
        public void  AppResumed()
        {
            string evName = evNameConverter("AppResumed");
            DoLog(CreateLog(null, evName));
        }
        
        // # CLOUD/LOCALISATION
        public void  LandingPageDownloadStarted(string version)
        {
            string evName = evNameConverter("LandingPageDownloadStarted");
            // The version is the message under 'Version' for all the landing-page and loading-page
            // download events.
            DoLog(CreateLog(null, evName, version, "Version"));
        }
        public void  LandingPageDownloaded(string version, string dlStatus, int? seconds)
        {
            string evName = evNameConverter("LandingPageDownloaded");
            TimeSpan? tDur = TimespanForSeconds(seconds);
            // Same shape as GroupDownloaded: dlStatus becomes the 'l' label, and the seconds
            // become a duration, or the Value on Google.
            DoLog(CreateLog(null, evName, version, "Version", null, null, tDur, dlStatus));
        }
        public void  LandingPageDownloadFailed(string version)
        {
            string evName = evNameConverter("LandingPageDownloadFailed");
            DoLog(CreateLog(null, evName, version, "Version"));
        }
        
        public void  LoadingPageDownloadStarted(string version)
        {
            string evName = evNameConverter("LoadingPageDownloadStarted");
            DoLog(CreateLog(null, evName, version, "Version"));
        }
        public void  LoadingPageDownloaded(string version, string dlStatus, int? seconds)
        {
            string evName = evNameConverter("LoadingPageDownloaded");
            TimeSpan? tDur = TimespanForSeconds(seconds);
            DoLog(CreateLog(null, evName, version, "Version", null, null, tDur, dlStatus));
        }
        public void  LoadingPageDownloadFailed(string version)
        {
            string evName = evNameConverter("LoadingPageDownloadFailed");
            DoLog(CreateLog(null, evName, version, "Version"));
        }
        
        // logged after a marker was detected
        public void  MarkerRecognised(string name)
        {
            string evName = evNameConverter("MarkerRecognised");
            // Sent to Mixpanel as 'Trigger Recognised' with the name under 'Trigger Name'.
            DoLog(CreateLog(null, evName, name, "Trigger Name"));
        }
        
        public void  PhotoCaptured()
        {
            string evName = evNameConverter("PhotoCaptured");
            // The photo, gallery and share events without parameters send only their converted
            // name and a timestamp.
            DoLog(CreateLog(null, evName));
        }
        public void  PhotoSavedToCameraRoll()
        {
            string evName = evNameConverter("PhotoSavedToCameraRoll");
            DoLog(CreateLog(null, evName));
        }
        public void  PhotoSavedToGallery()
        {
            string evName = evNameConverter("PhotoSavedToGallery");
            DoLog(CreateLog(null, evName));
        }
        
        public void  GalleryItemDeleted()
        {
            string evName = evNameConverter("GalleryItemDeleted");
            DoLog(CreateLog(null, evName));
        }
        
        public void  SharePhotoRequested()
        {
            string evName = evNameConverter("SharePhotoRequested");
            DoLog(CreateLog(null, evName));
        }
        public void  ShareMessageRequested()
        {
            string evName = evNameConverter("ShareMessageRequested");
            DoLog(CreateLog(null, evName));
        }
        public void  ShareURLRequested(string url)
        {
            string evName = evNameConverter("ShareURLRequested");
            // The shared URL is the message under 'URL', like URLLaunched.
            DoLog(CreateLog(null, evName, url, "URL"));
        }
        
        
        // # OTHER GENERIC METHODS
        
        
        public void  CustomLog(string eventName, string message)
        {
            // The event name is used as given, skipping evNameConverter, and no custom message
            // name is passed, so the message always goes to log.Message.
            DoLog(CreateLog(null, eventName, message));
        }
        
        public void  CustomLog(ILog log)
        {
            // A log built by the caller is sent unchanged, without name conversion or CreateLog's
            // timestamp default; DoLog drops it if it is null or no session is started.
            DoLog(log);
        }
    }
}
