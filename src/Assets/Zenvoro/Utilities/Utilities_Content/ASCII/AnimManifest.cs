/*
 * Parses a plain-text animation manifest into clip frame ranges and key-frame events, and exposes
 * both through read-only interface views. ManifestFromText hands the text to the V0 parser. The
 * parser reads line by line, collapses runs of spaces, and dispatches on a two-character command
 * prefix: "a " lines become AnimInfo ranges, "e " lines become AnimEventData, "c " lines are
 * accepted and ignored, and anything else is logged. After every line is read, each event without
 * an animation name is bound to the first range that contains its key frame. Events that match no
 * range are dropped with a warning.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Zenvoro.Content
{
    public class AnimManifest : IAnimManifest
    {
        #region Variables

        private const int ManifestVersionImplementation = 0;

        private int manVersion;
        /// <summary>
        /// Only the parser fills these lists, and both keep file order; that order decides which
        /// range wins when ranges overlap.
        /// </summary>
        private List<AnimInfo> animInfos = new List<AnimInfo>();
        private List<AnimEventData> eventInfos = new List<AnimEventData>();

        #endregion


        #region Data Structures

        /// <summary>
        /// The parser creates an empty instance through this constructor and then fills its private
        /// lists directly.
        /// </summary>
        public AnimManifest() { } // don't delete.

        #endregion


        #region Properties

        public int ManifestVersion 
        { get { return manVersion; } }
        /// <summary>
        /// Select wraps the live list lazily, so each enumeration sees the list's current contents
        /// as interface views rather than a snapshot.
        /// </summary>
        public IEnumerable<IAnimInfo> AnimInfos
        { get { return animInfos.Select(i => (IAnimInfo)i); } }
        public IEnumerable<IAnimEventData> AnimEventInfos
        { get { return eventInfos.Select(i => (IAnimEventData)i); } }

        #endregion


        #region Public Interface

        /// <summary>
        /// Every call goes to the V0 parser whatever the text holds; a "c " version line is read
        /// but does not change which parser runs.
        /// </summary>
        public static AnimManifest ManifestFromText(string manifestTxt)
        {
            return ManifestFromText_V0(manifestTxt);
        }

        #endregion


        #region Versions

        private static AnimManifest ManifestFromText_V0(string manifestTxt)
        {
            AnimManifest _manInstance = new AnimManifest();

            const string TokenSeparator = " ";
            TextReader reader = new StringReader(manifestTxt);
            string[] splitAt = new string[] { TokenSeparator };
            // Peek returns -1 only at the end of the text, so every line is read, blank ones
            // included; the length check below then skips those.
            while (reader.Peek() != -1)
            {
                string rawLine = reader.ReadLine();

                // Lines shorter than two characters are dropped before the comment check, so an
                // empty line or a lone "#" never reaches the command switch.
                if(rawLine.Length < 2)
                    continue;
                // skip comments
                if (rawLine[0] == '#')
                    continue;

                // cut out the unnecessary whitespace
                string lineTxt = RemoveExcessWhiteSpace(rawLine);
                // Only spaces are collapsed, not tabs, and a leading space survives as a single
                // space. A line such as " a 0 24 Walk" therefore yields the command " a" and is
                // logged as unhandled.
                if (lineTxt.Length < 2)
                    continue;
                // commands are identified with two letters. I.E. "a","e", ...
                string cmd = lineTxt.Substring(0, 2);
                // the data is after the command;
                string dataStr = lineTxt.Substring(2);
                // Strips any spaces left between the two-character command and its data.
                while (dataStr.Length > 0 && dataStr[0] == ' ')
                    dataStr = dataStr.Substring(1);

                switch (cmd)
                {
                    // anim                    (a 0 0 once animNameHere)
                    case "a "/*anim*/:
                        // Tokens are read by position: start frame, end frame, clip name, then an
                        // optional wrap keyword. For "a 0 24 Walk loop" this gives Walk over
                        // frames 0 to 24 with WrapMode.Loop.
                        string[] tokens_Anim = dataStr.Split(splitAt, StringSplitOptions.RemoveEmptyEntries);
                        // At least three tokens are required; shorter lines are dropped without a
                        // log entry.
                        if (tokens_Anim.Length > 2)
                        {
                            string animName = tokens_Anim[2];
                            string wrapStr = tokens_Anim.Length > 3 ? tokens_Anim[3] : string.Empty;
                            WrapMode wrapType;
                            switch (wrapStr)
                            {
                                case "once": wrapType = WrapMode.Once; break;
                                case "loop": wrapType = WrapMode.Loop; break;
                                case "pingpong": wrapType = WrapMode.PingPong; break;
                                // A missing or unrecognised wrap keyword falls back to
                                // WrapMode.Default. Because the match is case-sensitive, "Loop"
                                // also falls back.
                                default: wrapType = WrapMode.Default; break;
                            }
                            int startFrame = 0;
                            int endFrame = 0;
                            // Both frame numbers must parse as integers, otherwise the whole line
                            // is discarded silently.
                            if (int.TryParse(tokens_Anim[0], out startFrame) && int.TryParse(tokens_Anim[1], out endFrame))
                            {
                                AnimInfo info = new AnimInfo(
                                    AnimName: animName,
                                    StartKeyFrame: startFrame,
                                    EndKeyFrame: endFrame,
                                   WrapType: wrapType);
                                _manInstance.animInfos.Add(info);
                            }
                        }
                        break;
                    // event                  (e fraKey function {an} {ip} {fp} {sp})
                    case "e "/*event*/:
                        // Event data is the key frame, then the function name, then optional
                        // key=value tokens in any order. For "e 12 Footstep ip=2 fp=0.5" the event
                        // gets frame 12, function Footstep, int 2 and float 0.5, and no animation
                        // name until the binding pass below.
                        string[] tokens_Event = dataStr.Split(splitAt, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens_Event.Length > 1)
                        {
                            string keyFrame_str = tokens_Event[0];
                            string function = tokens_Event[1];

                            string animName_str = null;
                            string intParam_str = null;
                            string floatParam_str = null;
                            string stringParam_str = null;
                            // Unknown tokens are ignored, and a repeated key keeps its last value.
                            // Because the data was split on spaces, an sp= value cannot contain a
                            // space.
                            for (int i = 2; i < tokens_Event.Length; i++)
                            {
                                string tok = tokens_Event[i];
                                if (tok.StartsWith("an="))
                                    animName_str = tok.Substring(3);
                                else if (tok.StartsWith("ip="))
                                    intParam_str = tok.Substring(3);
                                else if (tok.StartsWith("fp="))
                                    floatParam_str = tok.Substring(3);
                                else if (tok.StartsWith("sp="))
                                    stringParam_str = tok.Substring(3);
                            }

                            AnimEventData tmp_data = new AnimEventData();
                            tmp_data.SetAnimName(animName_str);
                            tmp_data.SetFunctionName(function);

                            // If the key frame fails to parse, the event keeps frame 0 and is
                            // still added, so it can bind to a range that starts at 0.
                            if (!string.IsNullOrEmpty(keyFrame_str))
                            {
                                int keyFrame;
                                if (int.TryParse(keyFrame_str, out keyFrame))
                                    tmp_data.SetKeyFrame(keyFrame);
                            }

                            if (!string.IsNullOrEmpty(intParam_str))
                            {
                                int intParam;
                                if (int.TryParse(intParam_str, out intParam))
                                    tmp_data.SetIntParam(intParam);
                            }
                            if (!string.IsNullOrEmpty(floatParam_str))
                            {
                                float floatParam;
                                // Invariant culture makes "0.5" parse the same way on machines
                                // whose locale uses a comma as the decimal mark.
                                if (float.TryParse(floatParam_str, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out floatParam))
                                    tmp_data.SetFloatParam(floatParam);
                            }
                            if (!string.IsNullOrEmpty(stringParam_str))
                            {
                                tmp_data.SetStringParam(stringParam_str);
                            }

                            _manInstance.eventInfos.Add(tmp_data);
                        }
                        break;

                    // Version lines are recognised so they are not logged, but their data is not
                    // read.
                    case "c " /* content manifest version */:
                        break;
                    default:
                        Debug.Log("Cannot handle: " + rawLine);
                        break;
                }
                continue;
            } // loop: next line

            // Binding pass. Events that named their animation with an= are kept as given. The rest
            // take the name of the first AnimInfo, in file order, whose inclusive range holds
            // their key frame. With ranges Walk 0–24 and Run 25–40, an event at 30 becomes Run and
            // an event at 50 is removed.
            for(int i = 0; i < _manInstance.eventInfos.Count; i++)
            {
                AnimEventData eventInfo = _manInstance.eventInfos[i];
                if(!string.IsNullOrEmpty(eventInfo.AnimName))
                    continue;

                int keyFra = eventInfo.KeyFrame;
                for (int j = 0; j < _manInstance.animInfos.Count; j++)
                {
                    int animStartFra = _manInstance.animInfos[j].StartKeyFrame;
                    int animEndFra = _manInstance.animInfos[j].EndKeyFrame;
                    if (keyFra >= animStartFra && keyFra <= animEndFra)
                    {
                        eventInfo.SetAnimName(_manInstance.animInfos[j].AnimName);
                        break;
                    }
                }

                if(string.IsNullOrEmpty(eventInfo.AnimName))
                {
                    Debug.LogWarning("Failed to find anim for event at: " + eventInfo.KeyFrame + ", function:" + eventInfo.FunctionName);
                    // Decrementing i after RemoveAt makes the next iteration look at the element
                    // that shifted into this slot.
                    _manInstance.eventInfos.RemoveAt(i--);
                }
            }
            return _manInstance;
        }

        #endregion


        #region Utility Functions

        /// <summary>
        /// Replaces double spaces again and again until none remain, so any run of spaces becomes
        /// one. For example, "a   0  24" becomes "a 0 24".
        /// </summary>
        private static string RemoveExcessWhiteSpace(string fromStr)
        {
            while (fromStr.LastIndexOf("  ") != -1)
            {
                fromStr = fromStr.Replace("  ", " ");
            }
            return fromStr;
        }

        #endregion
    }

    /// <summary>
    /// Public fields let Unity's serializer store the range, and the explicit interface properties
    /// give IAnimInfo users a read-only view of the same fields.
    /// </summary>
    [Serializable]
    public class AnimInfo : IAnimInfo
    {
        public string AnimName;
        public int StartKeyFrame;
        public int EndKeyFrame;
        public WrapMode WrapType;

        /// <summary>
        /// The three-argument form fills in WrapMode.Default as the wrap type.
        /// </summary>
        public AnimInfo(string AnimName,
            int StartKeyFrame,
            int EndKeyFrame)
            : this(AnimName, StartKeyFrame, EndKeyFrame, WrapMode.Default) { }
        public AnimInfo(string AnimName,
            int StartKeyFrame,
            int EndKeyFrame,
            WrapMode WrapType)
        {
            SetData(AnimName, StartKeyFrame, EndKeyFrame, WrapType);
        }

        #region Properties

        string IAnimInfo.AnimName
        {
            get { return AnimName; }
        }
        int IAnimInfo.StartKeyFrame
        {
            get { return StartKeyFrame; }
        }
        int IAnimInfo.EndKeyFrame
        {
            get { return EndKeyFrame; }
        }
        WrapMode IAnimInfo.WrapType
        {
            get { return WrapType; }
        }

        #endregion


        #region Public Interface

        /// <summary>
        /// Overwrites all four fields at once; both constructors set their values through here.
        /// </summary>
        public void SetData(string AnimName,
            int StartKeyFrame,
            int EndKeyFrame, WrapMode WrapType)
        {
            this.AnimName = AnimName;
            this.StartKeyFrame = StartKeyFrame;
            this.EndKeyFrame = EndKeyFrame;
            this.WrapType = WrapType;
        }

        #endregion
    }

    /// <summary>
    /// Holds one animation event: its key frame, target animation, function name, and up to four
    /// optional parameters of different types.
    /// </summary>
    public class AnimEventData : IAnimEventData
    {
        private int KeyFrameVal;
        private string AnimNameVal;
        private string FunctionNameVal;

        /// <summary>
        /// Nullable backing fields record whether each parameter was set, so a value set to 0 can
        /// be told apart from no value.
        /// </summary>
        private int? IntVal;
        private float? FloatVal;
        private string StringVal;
        private UnityEngine.Object ObjectVal;

        public AnimEventData() { }

        #region Properties

        public int KeyFrame { get { return KeyFrameVal; } }
        public string AnimName { get { return AnimNameVal; } }
        public string FunctionName { get { return FunctionNameVal; } }

        public bool HasIntParam { get { return (IntVal != null); } }
        public bool HasFloatParam { get { return (FloatVal != null); } }
        public bool HasStringParam { get { return (StringVal != null); } }
        public bool HasObjectParam { get { return (ObjectVal != null); } }

        /// <summary>
        /// Unset int and float parameters read as 0, so callers need HasIntParam or HasFloatParam
        /// to tell an unset value from a real zero.
        /// </summary>
        public int IntParam { get { return IntVal ?? 0; } }
        public float FloatParam { get { return FloatVal ?? 0f; } }
        public string StringParam { get { return StringVal; } }
        public UnityEngine.Object ObjectParam { get { return ObjectVal; } }

        /// <summary>
        /// Clears only the four optional parameters; the key frame, animation name and function
        /// name stay as they were.
        /// </summary>
        public void ResetData()
        {
            IntVal = null;
            FloatVal = null;
            StringVal = null;
            ObjectVal = null;
        }

        public void SetKeyFrame(int toVal)
        {
            KeyFrameVal = toVal;
        }
        public void SetAnimName(string toVal)
        {
            AnimNameVal = toVal;
        }
        public void SetFunctionName(string toVal)
        {
            FunctionNameVal = toVal;
        }

        public void SetIntParam(int toVal)
        {
            IntVal = toVal;
        }
        public void SetFloatParam(float toVal)
        {
            FloatVal = toVal;
        }
        public void SetStringParam(string toVal)
        {
            StringVal = toVal;
        }
        public void SetObjectParam(UnityEngine.Object toVal)
        {
            ObjectVal = toVal;
        }

        public void ResetIntParam()
        {
            IntVal = null;
        }
        public void ResetFloatParam()
        {
            FloatVal = null;
        }
        public void ResetStringParam()
        {
            StringVal = null;
        }
        public void ResetObjectParam()
        {
            ObjectVal = null;
        }

        /// <summary>
        /// Counts how many of the four optional parameters are set, from 0 to 4. The text parser
        /// never sets the object parameter, so parsed events count at most 3.
        /// </summary>
        public int ParamCount
        {
            get
            {
                int paramCount = 0;
                if (HasIntParam)
                    paramCount++;
                if (HasFloatParam)
                    paramCount++;
                if (HasStringParam)
                    paramCount++;
                if (HasObjectParam)
                    paramCount++;
                return paramCount;
            }
        }

        #endregion
    }
}
