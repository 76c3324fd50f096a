using UnityEngine;


namespace Zenvoro.AR
{
	/// <summary>
	/// A basic Unity module to use with the module manager.
	/// </summary>
	public class ARModule_Basic : MonoARModule
	{
		
		/// <summary>
		/// List of game objects that are recognized "relevant trackables" for this module.
		/// </summary>
		///
		/// <example>
		/// tracking image target objects, etc.
		/// </example>
		public GameObject[] RelevantTrackables;
		
		/// <summary>
		/// List of trackable names that are recognized "relevant trackables" for thus module.
		/// </summary>
		///
		/// <example>
		/// name of tracking image target, IARTrackable, etc.
		/// </example>
		public string[] RelevantTrackableNames;
			
		/// <summary>
		/// The prefab which content (game object hierarchy) gets instantiated when the module loads.
		/// </summary>
		public GameObject PrefabToInstantiate;
		
		/// <summary>
		/// The resource path to the prefab to instantiate,
		/// which content (game object hierarchy) gets instantiated when the module load.
		/// Used only when no PrefabToInstantiate is set.
		/// </summary>
		public string ResourcePathToInstantiate;
		
		
		
		/// <summary>
		/// makes this module viable for replacing or being replaced by other modules
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool ModuleCanBeReplacedByOtherModule = true;
		
		/// <summary>
		/// Specifies whether this module should disable itself when tracking is lost.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		public bool ModuleShouldDeactivateOnTrackingLost = true;
			
		
		/// <summary>
		/// Specifies whether to match the position of the game object associated with the tracking data.
		/// </summary>
		public bool MatchTrackablePosition = true;
		
		/// <summary>
		/// Specifies whether to match the rotation of the game object associated with the tracking data.
		/// </summary>
		public bool MatchTrackableRotation = true;
		
		/// <summary>
		/// Specifies whether to match the scale of the game object associated with the tracking data.
		/// </summary>
		public bool MatchTrackableScale = true;
			
		
		
		/// <summary>
		/// Checks whether the given IARTrackable is relevant for this module.
		/// </summary>
		///
		/// <param name="trackable">
		/// A <see cref="IARTrackable"/>
		/// the IARTrackable to check
		///	</param>
		///
		/// <returns>
		/// A <see cref="System.Boolean"/>
		/// </returns>
		///
		/// <inheritdoc cref="MonoARModule::CanHandleTrackable()"/>
		///
		/// <seealso cref="RelevantTrackables"/>
		/// <seealso cref="RelevantTrackableNames"/>
		protected override bool CanHandleTrackable(IARTrackable trackable)
		{
			// The trackable is dereferenced without a null check, and ARModuleManager passes only
			// non-null trackables here. A match by game object or by name is enough.
			if (RelevantTrackables!=null)
			{
				for(int i=0;i<RelevantTrackables.Length;i++)
				{
					if(RelevantTrackables[i]==trackable.GameObject)
					{
						return true;
					}
				}
			}
			if (RelevantTrackableNames!=null)
			{
				for(int i=0;i<RelevantTrackableNames.Length;i++)
				{
					// String == compares ordinally and is case-sensitive.
					if(RelevantTrackableNames[i]==trackable.Name)
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Indicates whether this module can be replaced by other modules.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <inheritdoc cref="MonoARModule::CanBeReplacedByOtherModule"/>
		///
		/// <seealso cref="ModuleCanBeReplacedByOtherModule"/>
		protected override bool CanBeReplacedByOtherModule
		{
			get{ return ModuleCanBeReplacedByOtherModule; }
		}
		
		/// <summary>
		/// Indicates whether this module should activate itself when tracking is found again.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <inheritdoc cref="MonoARModule::ShouldActivateOnTrackingFound"/>
		///
		/// <seealso cref="ModuleShouldDeactivateOnTrackingLost"/>
		protected override bool ShouldActivateOnTrackingFound
		{
			// Always true. ModuleShouldDeactivateOnTrackingLost has no influence on activation.
			get{ return true; }
		}
		
		/// <summary>
		/// Indicates whether this module should deactivate itself when tracking is lost.
		/// </summary>
		/// <value>
		/// A <see cref="System.Boolean"/>
		/// </value>
		///
		/// <inheritdoc cref="MonoARModule::ShouldDeactivateOnTrackingLost"/>
		///
		/// <seealso cref="ModuleShouldDeactivateOnTrackingLost"/>
		protected override bool ShouldDeactivateOnTrackingLost
		{
			get{ return ModuleShouldDeactivateOnTrackingLost; }
		}


		
		
		//*************** MonoARModule implementations ***************//
		
		/// <summary>
		/// instantiates the module content
		/// </summary>
		protected override void StartModule()
		{
			// Content exists only between StartModule and EndModule. This class has no load or
			// unload operation, so both complete in the same call that begins them.
			InstantiateContent();
		}
		
		/// <summary>
		/// destroys the module content
		/// </summary>
		protected override void EndModule()
		{
			DestroyModuleContent();
		}
		
		
		/// <summary>
		/// Check and matches the module's transform with the trackable's game object in case MatchTrackable... is checked.
		/// </summary>
		///
		/// <inheritdoc cref="MonoARModule::TrackingFound()"/>
		///
		/// <seealso cref="MatchTrackablePosition"/>
		/// <seealso cref="MatchTrackableRotation"/>
		/// <seealso cref="MatchTrackableScale"/>
		protected override void TrackingFound(IARTrackable trackable)
		{
			GameObject trackableGO = (trackable==null ? null : trackable.GameObject);
			if (trackableGO!=null)
			{
				if (MatchTrackablePosition)
				{
					// Copied once per found call, so later movement of the trackable is not
					// followed by this code. Position and rotation are world values, but scale is
					// copied local to local and only matches when both parents have the same
					// scale.
					transform.position = trackableGO.transform.position;
				}
				if (MatchTrackableRotation)
				{
					transform.rotation = trackableGO.transform.rotation;
				}
				if (MatchTrackableScale)
				{
					transform.localScale = trackableGO.transform.localScale;	
				}
			}
		}
		
		
		/// <summary>
		/// Instantiates the module content (prefab).
		/// </summary>
		private void InstantiateContent()
		{
			// Removes content from an earlier start, so a second StartModule does not leave two
			// copies.
			DestroyModuleContent();
			
			GameObject prefab;
			if (PrefabToInstantiate != null)
			{
				// The prefab reference takes priority; the resource path is read only when it is
				// null.
				prefab = PrefabToInstantiate;
			}
			else
			if (!string.IsNullOrEmpty(ResourcePathToInstantiate))
			{
				// Resources.Load gives null for a missing path, and the as-cast gives null for a
				// non-GameObject asset. Either way no content is created and nothing is logged.
				prefab = Resources.Load(ResourcePathToInstantiate) as GameObject;
			}
			else
			{
				prefab = null;
			}
			
			if (prefab!=null)
			{
				instantiatedContent = Instantiate(prefab) as GameObject;
				// Assigning parent keeps the world transform, so the local values are reset
				// afterwards. This puts the content exactly on the module, which TrackingFound
				// aligns with the trackable.
				instantiatedContent.transform.parent = transform;
				instantiatedContent.transform.localPosition = Vector3.zero;
				instantiatedContent.transform.localRotation = Quaternion.identity;
				instantiatedContent.transform.localScale = Vector3.one;
			}

		}
		
		/// <summary>
		/// Destroys the module content.
		/// </summary>
		private void DestroyModuleContent()
		{
			if (instantiatedContent!=null)
			{
				// Destroy takes effect at the end of the frame. Clearing the reference at once
				// stops later calls from destroying it twice, though content created in the same
				// frame briefly coexists with it.
				Destroy(instantiatedContent);
				instantiatedContent = null;
			}
		}
		
		
		
		private GameObject instantiatedContent;

	}
}
