/*
 * Pairs a loaded GameObject with its parsed obj data and material data, and exposes all three
 * read-only through explicit iLoadedObjContainer members while the public fields stay writable.
 */
using UnityEngine;

namespace eldalio.Misc.Obj
{
    public struct LoadedObjInfo : iLoadedObjContainer
    {
        public GameObject GO;
        public IObj Info;
        public IObjMtl[] MtlInfos;

        public LoadedObjInfo(GameObject wGO, IObj wInfo, IObjMtl[] wMtlInfos)
        {
            Info = wInfo;
            MtlInfos = wMtlInfos;
            GO = wGO;
        }

        GameObject iLoadedObjContainer.GameObject
        {
            get { return GO; }
        }

        IObj iLoadedObjContainer.ObjInfo
        {
            get { return Info; }
        }

        IObjMtl[] iLoadedObjContainer.MtlInfos
        {
            get { return MtlInfos; }
        }
    }
}
