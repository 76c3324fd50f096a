using UnityEngine;

namespace eldalio.Misc.Obj
{
    /// <summary>
    /// A simple behaviour that can load obj with the load calls provided
    /// </summary>
    ///
    /// It can either load from a text asset or by its filename
    ///
    ///NOTES:
    ///	- Either TEXT ASSET or FILENAME can be provided. If both are provided then the filename with be ignored
    ///	- In the case of using a TEXT ASSET but no mtl data, it will try to generate a very simple material
    ///	- In the case of using the FILENAME, base, object and mtl paths, and NOT providing the mtl data, it will try and search for an mtl file if allowed
    public class OBJLoadBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The text asset containing obj info
        /// </summary>
        ///
        /// If left blank will load from file. Will override Filename fields
        public TextAsset ObjFile;
        /// <summary>
        /// The text asset containing mtl info
        /// </summary>
        ///
        /// Will be ignored when obj file isnt provided. Can be left blank to try generating a simple mat
        public TextAsset MtlFile;

        /// <summary>
        /// The base path to the file
        /// </summary>
        ///
        public string ObjBaseDir;
        /// <summary>
        /// The relative path to the obj
        /// </summary>
        ///
        /// This should be the same path to the actual .obj file
        public string ObjRelPath;
        /// <summary>
        /// The relative path to the mtl
        /// </summary>
        ///
        /// If this is left blank, it will try and search the directory for the calling object's name + ".mtl"
        public string MtlRelPath;

        /// <summary>
        /// If a mtl is not provided, will search a directory for the same name
        /// </summary>
        ///
        /// This will search for a file named the same as ObjRelPath, but with the searching paths prefix. ONLY in the case of no mtl being provided
        public bool NotProvidedMtlShouldSearch = true;

        /// <summary>
        /// The default material to be used
        /// </summary>
        ///
        /// WILL be used, ONLY when the submesh uses materials not provided. Or there is not a matching submesh and materials are provided
        public Material DefaultMat;

        /// <summary>
        /// When false, nothing loads until StartLoad is called.
        /// </summary>
        public bool StartLoadOnStart = true;

        /// <summary>
        /// Use LHS space files?
        /// </summary>
        public bool LHS = ObjParser.LHSIsDefault;
        /// <summary>
        /// How many lines of the obj should be processed per frame?
        /// </summary>
        ///
        /// Until it reaches the end of the obj. 1000 is the recommended amount
        public int StepsPerFrame = 1000;

        /// <summary>
        /// Non-null only while a load started here is pending. It is cleared on finish, on disable
        /// and on restart.
        /// </summary>
        private ObjLoader objLoader;

        /// <summary>
        /// Null and empty are deliberately different values handed to the loader, chosen by
        /// NotProvidedMtlShouldSearch. Don't collapse them.
        /// </summary>
        private string MtlEmptyString { get { return NotProvidedMtlShouldSearch ? null : string.Empty; } }

        void Start()
        {
            if (StartLoadOnStart)
            {
                StartLoad();
            }
        }

        void OnLoadFinished(IObjLoader completedOp)
        {
            // Cleared before the error check, so a failed load doesn't make the next StartLoad
            // warn about an overlap.
            objLoader = null;

            if (!string.IsNullOrEmpty(completedOp.Error))
            {
                Debug.LogError(name + " failed to load obj: " + completedOp.Error,this);
                return;
            }

            Debug.LogError("FINISHED: " + (Time.realtimeSinceStartup - objLoadStartTime));

            foreach (var obj in completedOp.LoadedObjs)
            {
                // Reparenting keeps the world position, so local position and scale are reset
                // afterwards. Rotation is left as it is.
                obj.GameObject.transform.parent = transform;
                obj.GameObject.transform.localPosition = Vector3.zero;
                obj.GameObject.transform.localScale = Vector3.one;
            }
        }

        void OnDisable()
        {
            // Unity stops coroutines when the GameObject is deactivated, not when only this
            // component is disabled. So the cancel message is logged only in that case.
            if (objLoader != null && !gameObject.activeInHierarchy)
            {
                Debug.LogError(name + "'s load coroutine was cancelled", this);
            }
            objLoader = null;
        }

        /// <summary>
        /// Starts a loading coroutine if nothing else is loading
        /// </summary>
        public void StartLoad()
        {
            if (objLoader != null)
            {
                Debug.LogWarning("Already loading something... Current load will not be finished");
                objLoader = null;
            }

            // The text asset wins; MtlRelPath is never read in this branch.
            if (ObjFile != null)
            {
                string objContents = ObjFile.text;
                string mtlContents = MtlFile != null ? MtlFile.text : MtlEmptyString;
                // An empty base dir falls back to streamingAssetsPath. For example, "models/a.obj"
                // becomes streamingAssetsPath + "/models/a.obj". An empty ObjRelPath yields an
                // empty path, not the bare directory.
                string bDir = !string.IsNullOrEmpty(ObjBaseDir) ? ObjBaseDir : Application.streamingAssetsPath;
                string sRelPath = !string.IsNullOrEmpty(ObjRelPath) ? bDir + "/" + ObjRelPath : string.Empty;

                objLoader = ObjLoader.LoaderForText(objContents, mtlContents, sRelPath, DefaultMat);
            }
            else
            {
                string bDir = !string.IsNullOrEmpty(ObjBaseDir) ? ObjBaseDir : Application.streamingAssetsPath;
                string sRelPath = !string.IsNullOrEmpty(ObjRelPath) ? bDir + "/" + ObjRelPath : string.Empty;

                string mRelPath = !string.IsNullOrEmpty(MtlRelPath) ? bDir + "/" + MtlRelPath : MtlEmptyString;

                objLoader = ObjLoader.LoaderForFilepath(sRelPath, mRelPath, DefaultMat);
            }

            // Settings must be applied before StartCoroutine, or the first frame runs with the
            // loader's defaults.
            objLoader.LinesPerFrame = StepsPerFrame;
            objLoader.LHS = LHS;

            objLoader.OperationFinishedEvent += OnLoadFinished;
            objLoadStartTime = Time.realtimeSinceStartup;

            StartCoroutine(objLoader);
        }

        float objLoadStartTime;
    }
}
