/*
 * Creates scene viewers by view type, using a type map built once in the static constructor by
 * SceneViewerFactoryAttribute, the attribute that tags viewer classes such as SceneViewer_Vuforia.
 */
namespace Zenvoro.Content.ARP
{
	using System.Collections.Generic;
	
	using UnityEngine;
	
	public class SceneViewerFactory
	{
		private static Dictionary<ViewType, System.Type> typeMap;
		
		static SceneViewerFactory()
		{
			typeMap = SceneViewerFactoryAttribute.GenerateTypeMap();
		}
		
		public static SceneViewer ViewerForMap(IViewConfig map)
		{
			if(map == null)
			{
				return null;
			}
			
			SceneViewer viewer = ViewerForType(map.Type);
			if(viewer != null)
			{
				viewer.SetViewConfig(map);
			}
			
			return viewer;
		}
		
		/// <summary>
		/// Unknown types give null; if adding the component throws or yields no SceneViewer, the
		/// new Viewer object is destroyed and null is returned.
		/// </summary>
		public static SceneViewer ViewerForType(ViewType viewType)
		{
			SceneViewer sceneViewer = null;
						
			if(typeMap.ContainsKey(viewType))
			{
				GameObject go = null;
				Component comp = null;
				
				try
				{
					go = new GameObject("Viewer");
					comp = go.AddComponent(typeMap[viewType]);
				}
				catch {}
				
				if(comp != null)
				{
					sceneViewer = comp as SceneViewer;
				}
				
				if(sceneViewer == null && go != null)
				{
					GameObject.DestroyImmediate(go);
				}
			}
			
			return sceneViewer;
		}
	}
}
