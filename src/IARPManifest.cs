/*
 * Collects a content package's content and view configs, each added once, plus its version info,
 * which supplies ContentName. SetBaseDirectory walks every content config, the dataset and overlay
 * configs of each Vuforia view, and all their child configs recursively. It gathers the configs
 * that are IContentConfigModifier without repeats and then sets the base directory on each.
 * SetVersionInfo must run before ContentName or SetContentName, because both dereference
 * versionInfo.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
	public class ARPManifest : IContentManifest, IARPManifest
	{
		#region Content

		private IARPManifestInfo versionInfo;

		private List<IContentConfig> contentConfigs		= new List<IContentConfig>();
		private List<IViewConfig> viewConfigs			= new List<IViewConfig>();

		#endregion

		#region IContentManifest

		#region Accessors

		public string ContentName
		{
			get { return versionInfo.Name; }
		} // End of ARPManifest.ContentName

		#endregion

		#region Methods

		public IContentConfig[] GetAllContentConfigs()
		{
			return contentConfigs.ToArray();
		} // End of ARPManifest.GetAllContentConfigs()

		public IContentConfig[] GetAllContentConfigs(ContentType ofType)
		{
			return contentConfigs.Where((cfg) => cfg.Type == ofType).ToArray();
		} // End of ARPManifest.GetAllContentConfigs(ContentType)

		public IViewConfig[] GetAllViewConfigs()
		{
			return viewConfigs.ToArray();
		} // End of ARPManifest.GetAllViewConfigs()

		#endregion

		#endregion

		#region IARPManifest

		#region Accessors

		public IARPManifestInfo VersionInfo { get { return versionInfo; } }

		#endregion

		#region Methods

		public void SetBaseDirectory(string toDir)
		{
			// Gathering first and applying afterwards means a config reached by several paths,
			// such as a dataset shared by two views, gets SetBaseDirectory only once.
			List<IContentConfigModifier> modifierConfigs = new List<IContentConfigModifier>();
			for (int i = 0; i < contentConfigs.Count; i++)
			{
				AddConfigModifiers(ref modifierConfigs, contentConfigs[i]);
			}

			for (int i = 0; i < viewConfigs.Count; i++)
			{
				var viewCfg = viewConfigs[i];

				// Views of any other type are skipped, so their configs never receive the base
				// directory.
				if (viewCfg is IViewConfig_Vuforia)
				{
					var datasetConfigs = ((IViewConfig_Vuforia)viewCfg).DataSetConfigs;

					foreach (var datasetConfig in datasetConfigs)
					{
						AddConfigModifiers(ref modifierConfigs, datasetConfig);
					}

					// The overlay may be null, and AddConfigModifiers skips null entries.
					AddConfigModifiers(
						ref modifierConfigs,
						((IViewConfig_Vuforia)viewCfg).OverlayConfig
					);
				}
			}

			for (int i = 0; i < modifierConfigs.Count; i++)
			{
				var cfg = modifierConfigs[i];
				cfg.SetBaseDirectory(toDir);
			} // End of for
		} // End of ARPManifest.SetBaseDirectory

		public void SetContentName(string contentName)
		{
			versionInfo.SetName(contentName);
		}

		public void AddContentConfig(IContentConfig cfg)
		{
			if (cfg == null) return;

			// Contains uses the config's Equals, so adding an equal config a second time does
			// nothing.
			if (!contentConfigs.Contains(cfg))
			{
				contentConfigs.Add(cfg);
			}
		} // End of ARPManifest.AddContentConfig

		public void AddViewConfig(IViewConfig cfg)
		{
			if (cfg == null) return;

			if (!viewConfigs.Contains(cfg))
			{
				viewConfigs.Add(cfg);
			}
		} // End of ARPManifest.AddViewConfig

		public void SetVersionInfo(IARPManifestInfo toInfo)
		{
			versionInfo = toInfo;
		} // End of ARPManifest.SetVersionInfo

		private void AddConfigModifiers(
			ref List<IContentConfigModifier> toCollection, 
			params IContentConfig[] configs
		)
		{
			if (toCollection == null || configs == null) return;

			for (int i = 0; i < configs.Length; i++)
			{
				if (configs[i] == null) continue;

				var asMod = configs[i] as IContentConfigModifier;
				if (asMod != null && !toCollection.Contains(asMod))
				{
					toCollection.Add(asMod);
				}

				// Recurses into the children whether or not the parent is a modifier; a null
				// ChildConfigs array is caught by the check at the top.
				AddConfigModifiers(ref toCollection, configs[i].ChildConfigs);
			} // End of for
		} // End of ARPManifest.AddConfigModifiers

		#endregion

		#endregion
	} // End of ARPManifest
} // End of namespace Zenvoro.Content.ARP
