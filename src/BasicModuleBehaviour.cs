/*
 * Abstract MonoBehaviour base that leaves IBasicModule's activation flag and activate/deactivate
 * calls to subclasses.
 */
using UnityEngine;

namespace eldalio.Modules
{
    public abstract class BasicModuleBehaviour : MonoBehaviour, IBasicModule
    {
        public abstract bool    ModuleIsActive { get; }

        public abstract void    ActivateModule();
        public abstract void    DeactivateModule();
    }
}
