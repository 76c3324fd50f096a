/*
 * Returns the folder or archive that Coherent UI resources load from on the current platform.
 */
using UnityEngine;
using System.IO;

namespace Zenvoro.Coherent
{
	public class ZenvoroCoherentUtils 
	{
	    public static string UIResourcesPath
	    {
	        get
			{
	            // In the editor, the path comes from a player preference, read relative to the
	            // Assets folder. If the preference is unset, a warning is logged and an empty
	            // string is returned. Platforms other than iOS and Android throw.
	            if (Application.isEditor)
	            {
	                string path = PlayerPrefs.GetString("CoherentUIResources");
	                if (!string.IsNullOrEmpty(path))
	                {
	                    return Path.GetFullPath(Path.Combine(Application.dataPath, path));
	                }
	                else
	                {
	                    Debug.LogWarning("Couldn't find: 'CoherentUIResources' folder");
	                }
	            }
 				else if (Application.platform == RuntimePlatform.IPhonePlayer)
				{
					return Path.GetFullPath(Path.Combine(Application.streamingAssetsPath, "../uiresources"));
				}
		        else if(Application.platform == RuntimePlatform.Android)
		        {
					return Application.streamingAssetsPath + "/uiresources.zip";
		        }
				else
				{
					throw new System.NotImplementedException("We need to work out where coherent stores it's data on: " + Application.platform);
				}
	            return string.Empty;
	        }
	    }
	}
}
