/*
 * Holds a Vuforia view's name, an ordered list of dataset configs and one optional web-page
 * overlay config. The interface accessors return copies of the datasets and project their XML and
 * dat file paths in list order, so the two path arrays line up index by index.
 * ARPManifest.SetBaseDirectory reads DataSetConfigs and OverlayConfig through this interface.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using Zenvoro.Exceptions;
using Zenvoro.Utility;
using Ionic.Zlib;

namespace Zenvoro.Content
{
	public class ViewConfig_Vuforia : IViewConfig, IViewConfig_Vuforia
	{
		#region Content

		private List<IContentConfig_QCARDataset>			datasetConfigs 		= new List<IContentConfig_QCARDataset>();

		private IContentConfig_WebPage						overlayConfig;

		#endregion

		#region Constructors

		public ViewConfig_Vuforia()
		{
		} // End of ViewConfig_Vuforia.ViewConfig_Vuforia

		#endregion

		#region IViewConfig_Vuforia

		#region Accessors

		IContentConfig_QCARDataset[] IViewConfig_Vuforia.DataSetConfigs
		{
			get { return datasetConfigs.ToArray(); }
		} // End of IViewConfig_Vuforia.DataSetConfigs

		IContentConfig_WebPage IViewConfig_Vuforia.OverlayConfig
		{
			get { return overlayConfig; }
		} // End of IViewConfig_Vuforia.OverlayConfig

		string[] IViewConfig_Vuforia.XMLFilepaths
		{
			get { return datasetConfigs.Select((c) => c.XMLFilepath).ToArray(); }
		} // End of IViewConfig_Vuforia.XMLFilepaths

		string[] IViewConfig_Vuforia.DatFilepaths
		{
			get { return datasetConfigs.Select((c) => c.DatFilepath).ToArray(); }
		} // End of IViewConfig_Vuforia.DatFilepaths

		string IViewConfig_Vuforia.OverlayURL {
			// Gives null when no overlay is set instead of throwing.
			get { return overlayConfig == null ? null : overlayConfig.Url; }
		} // End of IViewConfig_Vuforia.OverlayURL

		#endregion

		#region Methods

		public void AddConfig(IContentConfig_QCARDataset config)
		{
			if (config == null) return;
			// Duplicates are rejected through Equals, so each dataset appears once and the path
			// arrays stay parallel to DataSetConfigs.
			if (datasetConfigs.Contains(config)) return;

			datasetConfigs.Add(config);
		} // End of ViewConfig_Vuforia.AddConfig

		public void RemoveConfig(IContentConfig_QCARDataset config)
		{
			// Removing a config that is absent, or null, only makes List.Remove return false.
			datasetConfigs.Remove(config);
		} // End of ViewConfig_Vuforia.RemoveConfig

		public void SetOverlayConfig(IContentConfig_WebPage config)
		{
			// Passing null clears the overlay.
			overlayConfig = config;
		} // End of ViewConfig_Vuforia.SetOverlayConfig

		#endregion

		#endregion

		#region IViewConfig

		#region Accessors

		public ViewType Type
		{
			get { return ViewType.Vuforia; }
		} // End of IViewConfig.Type

		public string Name { get; set; }

		#endregion

		#endregion
	} // End of ViewConfig_Vuforia
} // End of namespace Zenvoro.Content
