using UnityEngine;

namespace Zenvoro.AR.QCAR {

	/// <summary>
	/// A component that loads the modules/scenes specified in the array InitialModules
	/// to the ARModuleManager
	/// </summary>
	public class ARModuleManagerInitialiser : MonoBehaviour
	{
		public MonoARModule[] InitialModules;
		
		void Start()
    	{	
        	// Only a manager on the same game object is used. Without one, no modules are added,
        	// and this component still removes itself after its single run. AddModule skips null
        	// and duplicate entries.
        	ARModuleManager moduleManager =(ARModuleManager)GetComponent( typeof(ARModuleManager) );
        	if (moduleManager != null)
			{
				foreach (MonoARModule module in InitialModules )
				{
            		moduleManager.AddModule( module );
				}
			}
			GameObject.Destroy(this);
		}
	}
}
