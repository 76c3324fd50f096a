/*
 * Records the name and runtime type of each asset in a bundle, plus a build version, a manifest
 * version and a platform, and converts all of this to and from a small XML text. Code builds a
 * manifest with AddObject, SetMainObject and the setters, then serializes it through
 * GenerateManifest, which ToString and AsScriptableObject also use. ManifestFromFile parses that
 * text back and rebuilds each type by looking its name up in the assembly that defines
 * UnityEngine.Object. The main asset is kept apart from the entry list but is normally also in it,
 * and parsing collapses entries that repeat a name and type.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Asset bundle manifest.
	/// 
	/// <para>Keeps track of all the assets in a particular asset bundle.</para>
	/// 
	/// <para>Also tracks the overall version and build version of the files that are considered part of one release.</para>
	/// </summary>
	public class AssetBundleManifest : IAssetBundleManifest
	{
		#region Data

		private const int ManifestVersionImplementation = 0;
		private class NameTypeMap
		{
			public string Name; public Type Type;
			public NameTypeMap (string name, Type type) {Name = name; Type = type;}
			
			/// <summary>
			/// Matches the stored type itself or any subclass of it. An entry whose type is null
			/// never matches, so it is left out of every name query.
			/// </summary>
			public bool IsOfType(Type type)
			{
				if (Type == null)
				{
					return false;
				}
				
				if (Type == type)
				{	
					return true;
				}
				
				if (Type.IsSubclassOf(type))
				{
					return true;
				}
				
				return false;
			}
		}
		/// <summary>
		/// Entries in insertion order. AddObject allows repeated names, so this list can hold
		/// duplicates.
		/// </summary>
		private List<NameTypeMap> data = new List<NameTypeMap>();
		private NameTypeMap mainAsset;
		/// <summary>
		/// Only assigned when parsing, so a manifest built in code writes 0 here.
		/// </summary>
		private int manVersion;
		private string buildVersion = string.Empty;
		private RuntimePlatform platform;
		
		#endregion



		#region Construction

		public AssetBundleManifest()
		{

		}
		
		public static AssetBundleManifest ManifestFromFile(string manifestTxt)
		{
			return ManifestFromFile_V0(manifestTxt);
		}

		#endregion
		
		#region Interface Implementation (IAssetBundleManifest)
		
		public int ManifestVersion { get { return manVersion; } }
		
		public string BuildVersion { get { return buildVersion; } }

		public RuntimePlatform Platform { get { return platform; } }

		/// <summary>
		/// Filters by type and keeps subclasses. For example, a Texture2D entry is returned for
		/// UnityEngine.Object but not for GameObject.
		/// </summary>
		public string[] GetAllObjectNames<T>() where T : UnityEngine.Object
		{
			Type relevantType = typeof(T);
            return data.Where(d => d.IsOfType(relevantType)).Select(d => d.Name).ToArray();
		}

		public string[] GetAllObjectNames()
		{
            return GetAllObjectNames<UnityEngine.Object>();
		}

		public string[] GetAllGameObjectNames()
		{
            return GetAllObjectNames<GameObject>();
		}

		public string MainAssetName { get { return (mainAsset == null) ? null : mainAsset.Name; } }
		public System.Type MainAssetType { get { return (mainAsset == null) ? null : mainAsset.Type; } }
		
		#endregion
		
		#region Interface

		public override string ToString ()
		{
			return GenerateManifest();
		}

		public string GenerateManifest()
		{
			return GenerateManifest_V0();
		}

		/// <summary>
		/// Null objects are ignored. A repeated name only logs a warning and the entry is still
		/// appended, so the name arrays can contain duplicates.
		/// </summary>
		public void AddObject(UnityEngine.Object obj)
		{
			if (obj != null)
			{
				NameTypeMap toAdd = new NameTypeMap (obj.name, obj.GetType());
				if (HasAssetOfName(toAdd.Name))
				{
					Debug.LogWarning("Already have an asset named: " + toAdd.Name);
				}
				data.Add(toAdd);
			}
		}
		
		/// <summary>
		/// Null clears only the main asset reference and leaves the entry list alone. Otherwise the
		/// object is appended only when no entry already has the same name and type, which is a
		/// stricter check than the name-only one in AddObject.
		/// </summary>
		public void SetMainObject(UnityEngine.Object obj)
		{
			if (obj == null)
			{
				mainAsset = null;
				return;
			}
			
			mainAsset = new NameTypeMap(obj.name, obj.GetType());
			
			if (!HasAsset(obj))
			{
				AddObject(obj);
			}
		}

		public void SetBuildVersion(string toVersion)
		{
			buildVersion = toVersion;	
		}

		public void SetBuildPlatform(RuntimePlatform toPlatform)
		{
			platform = toPlatform;
		}

		/// <summary>
		/// Every access creates a new ScriptableObject holding a snapshot of the XML, so changes
		/// made to the manifest afterwards are not reflected in it.
		/// </summary>
		public AssetBundleManifestScriptableObject AsScriptableObject
		{
			get 
			{
				AssetBundleManifestScriptableObject toReturn = ScriptableObject.CreateInstance<AssetBundleManifestScriptableObject>();
				toReturn.Data = this.GenerateManifest();
				return toReturn;
			}
		}
		#endregion
		
		#region Private
		
		/// <summary>
		/// Layout: a Document root, then VersionInfo with three children that each carry a
		/// VersionNumber attribute, then BundleObjects with one BundleObject per entry and an
		/// optional MainAsset. The whitespace writes only add line breaks and tabs.
		/// </summary>
		private string GenerateManifest_V0() 
		{
			StringWriter wt = new StringWriter();
			
			System.Xml.XmlWriter writer = new System.Xml.XmlTextWriter(wt);
			
			writer.WriteStartDocument();
			writer.WriteWhitespace("\n");
			
			writer.WriteStartElement("Document");
			
			writer.WriteWhitespace("\n");
			writer.WriteStartElement("VersionInfo");
			
			writer.WriteWhitespace("\n\t");
			writer.WriteStartElement("BuildVersion");
			writer.WriteAttributeString("VersionNumber", buildVersion);
			writer.WriteEndElement();
			
			writer.WriteWhitespace("\n\t");
			writer.WriteStartElement("ManifestVersion");
			writer.WriteAttributeString("VersionNumber", manVersion.ToString());
			writer.WriteEndElement();
			
			writer.WriteWhitespace("\n\t");
			writer.WriteStartElement("PlatformVersion");
			writer.WriteAttributeString("VersionNumber", ((int)platform).ToString());
			// The platform is written both as its integer value and as its name, but the parser
			// reads only the integer.
			writer.WriteAttributeString("VersionString", platform.ToString());
			writer.WriteEndElement();
			
			writer.WriteWhitespace("\n");
			writer.WriteEndElement();
			writer.WriteWhitespace("\n");
			
			writer.WriteStartElement("BundleObjects");
			for (int i = 0 ; i < data.Count ; i++)
			{
				WriteXmlElement(writer, data[i], "BundleObject");
			}
			
			// MainAsset is written inside BundleObjects, after the list. It usually duplicates an
			// entry already in the list, which the parser removes.
			if (mainAsset != null)
			{
				WriteXmlElement(writer, mainAsset, "MainAsset");
			}
			writer.WriteWhitespace("\n");
			writer.WriteEndElement();
			
			writer.WriteWhitespace("\n");
			writer.WriteEndElement();
			
			writer.WriteEndDocument();
			
			// The text is taken from the StringWriter before the writers are closed.
			string toReturn = wt.ToString();
			
			writer.Close();
			wt.Close();
			
			return toReturn;
		}
		
		/// <summary>
		/// Handles every start element wherever it is nested. Version elements that appear more
		/// than once keep the last value. A missing VersionNumber attribute reads as null, so
		/// buildVersion can end up null.
		/// </summary>
		private static AssetBundleManifest ManifestFromFile_V0(string manifestTxt)
		{
			AssetBundleManifest newMan = new AssetBundleManifest();
			
			StringReader sr = new StringReader(manifestTxt);
			System.Xml.XmlReader myReader = new System.Xml.XmlTextReader(sr);

			while (myReader.Read())
			{
				if (myReader.IsStartElement())
				{
					switch (myReader.Name)
					{
						case "MainAsset":
							NameTypeMap mainAssetMapping = newMan.MapFromReader(myReader);
							if (mainAssetMapping != null)
							{
								newMan.mainAsset = mainAssetMapping;
								// A main asset that already appeared as a BundleObject is not
								// added again; mainAsset then points to a separate instance with
								// the same name and type.
								if (!newMan.HasAsset(mainAssetMapping.Name, mainAssetMapping.Type))
								{
									newMan.data.Add(mainAssetMapping);
								}
							}
							break;
						case "BundleObject":
							NameTypeMap assetMapping = newMan.MapFromReader(myReader);
							// Entries that failed to map, or that duplicate an existing name and
							// type, are dropped, so duplicates written after AddObject collapse on
							// load.
							if (assetMapping != null && !newMan.HasAsset(assetMapping.Name, assetMapping.Type))
							{
								newMan.data.Add(assetMapping);
							}
							break;
						case "BuildVersion":
							string bV = myReader["VersionNumber"];
							newMan.buildVersion = bV;
							break;
						case "ManifestVersion":
							string mV = myReader["VersionNumber"];
							int toI;
							// An unparseable number leaves the previous value, which is 0 for a
							// new manifest.
							if (int.TryParse(mV, out toI))
							{
								newMan.manVersion = toI;
							}
							break;
						case "PlatformVersion":
							string pVS = myReader["VersionNumber"];
							int toIPV;
							if (int.TryParse(pVS, out toIPV))
							{
								newMan.platform = (RuntimePlatform)toIPV;
							}
							break;
					}
				}
			}
			
			return newMan;
		}
		
		private bool HasAssetOfName(string name)
		{
			return data.Any(d => d.Name == name);
		}
		
		private bool HasAsset(UnityEngine.Object obj)
		{
			return HasAsset(obj.name, obj.GetType());
		}
		
		private bool HasAsset(string wName, Type ofType)
		{
			return data.Any(d => d.Name == wName && d.Type == ofType);
		}

		/// <summary>
		/// Entries with a null name or type are skipped without notice. The type is written through
		/// Type.ToString, which gives the full type name that MapFromReader looks up again.
		/// </summary>
		private void WriteXmlElement(System.Xml.XmlWriter writer, NameTypeMap element, string elementName)
		{
			if (element == null)
			{
				return;
			}
			
			if (element.Name == null)
			{
				return;
			}
			
			if (element.Type == null)
			{
				return;
			}
			
			writer.WriteWhitespace("\n\t");
			
			writer.WriteStartElement(elementName);
			writer.WriteAttributeString("Name", element.Name);
			writer.WriteAttributeString("Type", element.Type.ToString());
			writer.WriteEndElement();

		}
		
		/// <summary>
		/// Returns null when either attribute is missing or empty, when the type is
		/// UnityEditor.MonoScript, or when GetType with throwOnError set to true cannot find the
		/// name in UnityEngine.Object's assembly. That last case throws, and the exception is
		/// caught and logged. For example, "UnityEngine.Texture2D" resolves, while a type from
		/// another assembly fails.
		/// </summary>
		private NameTypeMap MapFromReader(System.Xml.XmlReader reader)
		{
			NameTypeMap toReturn = null;
			string name = reader["Name"];
			string type = reader["Type"];
			if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(type))
			{
				
			}
			else
			{
				bool throwAwayMode = type == "UnityEditor.MonoScript";

				if (!throwAwayMode)
				{
					try
					{						
						toReturn = new NameTypeMap(name, typeof(UnityEngine.Object).Assembly.GetType(type, true));
					}
					catch (Exception e)
					{
						
						Debug.LogError("AssetBundleManifest failed to load object " + name + " of type: " + type + "\n" + e.Message);
					}
				}
			}
			
			return toReturn;
		}
		#endregion
	}

	/// <summary>
	/// Stores the manifest XML in the serialized Data field. Manifest parses that text again on
	/// every access.
	/// </summary>
	[Serializable]
	public class AssetBundleManifestScriptableObject : ScriptableObject
	{
		public string Data;

		public IAssetBundleManifest Manifest
		{
			get
			{
				return AssetBundleManifest.ManifestFromFile(Data);											
			}
		}
	}
}
