/*
 * Holds a standard-camera view's name, a flag for generating a camera, and a list of component
 * configs that is kept null whenever it is empty. The transform, camera and gyro accessors each
 * scan that list and return the first config of the requested interface type, or null. AddConfig
 * creates the list lazily and ignores nulls and duplicates.
 */
using System;
using System.Collections.Generic;
using Zenvoro.Utility.Coherent;
using UnityEngine;

namespace Zenvoro.Content
{
	public class ViewConfig_StandardCamera : IViewConfig, IViewConfig_StandardCamera
	{
		#region Content

		private List<IComponentConfig> configs;

		#endregion

		#region IViewConfig_StandardCamera

		#region Accessors

		public bool ShouldGenerateCamera { get; set; }

		public ITransformConfig TransformConfig { get { return FindRelConfig<ITransformConfig>(); } }
		public ICameraConfig CameraConfig { get { return FindRelConfig<ICameraConfig>(); } }
		public IGyroConfig GyroConfig { get { return FindRelConfig<IGyroConfig>(); } }

		public IComponentConfig[] ComponentConfigs
		{ 
			// Returns a new array on each call, and an empty one when the list is null.
			get { return configs != null ? configs.ToArray() : new IComponentConfig[0]; }
			set
			{
				if (value == null || value.Length == 0)
				{
					configs = null;
				}
				else
				{
					// The setter clears the list and rebuilds it through AddConfig, which drops
					// nulls and duplicates; if nothing is left, as with an array holding only
					// nulls, the list is reset to null.
					if (configs != null)
					{
						configs.Clear();
					}

					for (int i = 0; i < value.Length; i++)
					{
						AddConfig(value[i]);
					}

					if (configs != null && configs.Count == 0)
					{
						configs = null;
					}
				} // End of if/else
			} // End of set
		} // End of ViewConfig_StandardCamera.ComponentConfigs

		#endregion

		#region Methods

		public void AddConfig(IComponentConfig config)
		{
			if (config == null) return;
			
			if (configs == null)
			{
				configs = new List<IComponentConfig>();
			}
			else if (configs.Contains(config))
			{
				return;
			}

			configs.Add(config);
		} // End of ViewConfig_StandardCamera.AddConfig

		private T FindRelConfig<T>() where T : IComponentConfig
		{
			if (configs == null || configs.Count == 0) return default(T);
			for (int i = 0; i < configs.Count; i++)
			{
				// The first match in insertion order wins, so a second ICameraConfig added later
				// is never returned.
				if (configs[i] is T)
				{
					return (T)configs[i];
				}
			} // End of for

			return default(T);
		} // End of ViewConfig_StandardCamera.FindRelConfig

		#endregion

		#endregion

		#region IViewConfig

		#region Accessors

		public ViewType 		Type 		{ get { return ViewType.StandardCamera; } }
		public string 			Name 		{ get; set; }

		#endregion

		#endregion
	} // End of ViewConfig_StandardCamera
} // End of namespace Zenvoro.Content
