/*
 * Holds build and version settings as static values and exposes them through read-only static
 * properties, along with helpers for scene lists, platform names and a per-install id.
 * GenerateInformationString uses reflection over the public static properties and fields and skips
 * members marked Ignore, building an "&"-joined name=value string. GenerateEEDBSyncAppendString
 * instead formats a fixed set of device and version keys. Both read the statics at call time, so
 * changes to the public fields show up in later output.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenvoro
{
/// <summary>
/// Generates version string information about the project
/// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - 
/// Version numbers from properties begin with capitals, whilst members begin with lowercase 'v'
/// - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - - -
/// </summary>
public class ZenvoroVersion {
	
//	============================================================ 	//
//	Attribs
//	============================================================ 	//

	public class VersionAttribute : Attribute {
		/// <summary>
		/// Ignore is the only named value, and a member that carries it is left out of
		/// GenerateInformationString.
		/// </summary>
		public enum VersionAttributeType { Ignore = 1 }

		private VersionAttributeType attType;

		public VersionAttribute(VersionAttributeType asType) {
			attType 		= asType;
		}

		public VersionAttributeType AttributeType {
			get { return attType; }
		}
	}
	
//	============================================================ 	//
//	Vars
//	============================================================ 	//

	private static string buildName 		= "SELRELOR";
	/// <summary>
	/// This field and the three public fields below carry no VersionAttribute, so they are the
	/// members GenerateInformationString actually emits, under their field names.
	/// </summary>
	public static string productname		= "SelreLor";
	public static string v					= "1.4";
	public static int vb					= 6024;
	public static int dbv					= 1;
	private static bool prodBuild			= false;

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	private static string bundleid			= "au.com.belroro.selrelor";
	
	private static string keystorePass		= "KEYSTORE_PASSWORD";
	private static string keystoreName		= "Assets/whitelabel_playstore.keystore";
	private static string keyaliasPass		= "KEYALIAS_PASSWORD";
	private static string keyaliasName		= "mykey";

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	private static string[] scenes_iOS 		= {"Assets/belmevel-Internal/Scenes/Setup.unity", "Assets/belmevel-Internal/Scenes/Main.unity"};

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	private static string[] scenes_and 		= {
		"Assets/belmevel-Internal/Scenes/Setup.unity",
		"Assets/belmevel-Internal/Scenes/Main.unity"
	};

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	private static string[] scenes_win		= { "Main" };

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	private static string[] scenes_mac		= { "Main" };
	
//	============================================================ 	//
//	Properties
//	============================================================ 	//

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string[] IncludedScenes {
		// Always returns the Android scene list, whatever platform is running.
		get { 
			return GetScenesForPlatform(RuntimePlatform.Android);
		}		
	}

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string[] IncludedScenesParsed {
		get { 
			return ParseSceneStrings(IncludedScenes);
		}		
	}

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static string VersionProductName {
        get { return productname; }
    }

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static string VersionMarketingString {
        get { return v; }
    }

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static int VersionBuildNumber {
        get { return vb; }
    }

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static int VersionDatabaseNumber {
        get { return dbv; }
    }

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static string VersionBundleIdentifier {
        get { return bundleid; }
    }

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
    public static string BuildName {
        get { return buildName; }
    }
	
	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static bool ProductionBuild {
		get { return prodBuild; }
	}

	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string KeyStorePassword {
		get { return keystorePass; }
	}
	
	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string KeyStoreName {
		get { return keystoreName; }
	}
	
	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string KeyAliasPassword {
		get { return keyaliasPass; }
	}
	
	[VersionAttribute(VersionAttribute.VersionAttributeType.Ignore)]
	public static string KeyAliasName {
		get { return keyaliasName; }
	}

//	============================================================ 	//
//	Funcs
//	============================================================ 	//

	public override string ToString () {
		return GenerateInformationString();
	}

	/// <summary>
	/// Example output is "productname=…&amp;v=1.4&amp;vb=6024&amp;dbv=1", though reflection does
	/// not promise member order. Every public static property here carries Ignore, so only the
	/// public fields appear. An included member of array type throws NotImplementedException, so
	/// any new public array must carry the attribute.
	/// </summary>
	public static string GenerateInformationString() {
		string info = string.Empty;
		
		BindingFlags pubPropertyFlags 	= BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
		
		PropertyInfo[] props 			= typeof(ZenvoroVersion).GetProperties(pubPropertyFlags);
		FieldInfo[] fields 				= typeof(ZenvoroVersion).GetFields(pubPropertyFlags);
		Type t_versionAttributeType 	= typeof(VersionAttribute);
		
		//
		// Properties
		foreach (PropertyInfo p_info in props) {
			bool pIncl 					= true;
			// If a member has several VersionAttributes, the last one seen decides; passing
			// inherit=false looks only at the member's own declaration.
			object[] objArr 			= p_info.GetCustomAttributes(t_versionAttributeType, false);
			if (objArr != null && objArr.Length > 0) {
				foreach (object obj in objArr) {
					if (t_versionAttributeType.IsInstanceOfType(obj))	
						pIncl 			= (((VersionAttribute)obj).AttributeType != VersionAttribute.VersionAttributeType.Ignore);					
				}
			}
			
			if (pIncl) {
				if (p_info.GetIndexParameters().Length > 0) {
					throw new NotImplementedException("Can Not Currently handle indexed properties - " + p_info.Name);
				}
				if (p_info.PropertyType.IsSubclassOf(typeof(Array))) {
					throw new NotImplementedException("Can Not Currently handle array properties - " + p_info.Name);
				}
				
				// Each included property adds "&name=value" using the value's ToString form;
				// GetValue(null, null) works because the property is static and takes no index.
				info += "&" + p_info.Name + "=" + p_info.GetValue(null, null);
			}
		}
		
		//
		// Fields
		foreach (FieldInfo f_info in fields) {
			bool fIncl 					= true;
			object[] objArr 			= f_info.GetCustomAttributes(t_versionAttributeType, false);
			if (objArr != null && objArr.Length > 0) {
				foreach (object obj in objArr) {
					if (t_versionAttributeType.IsInstanceOfType(obj))	
						fIncl 			= (((VersionAttribute)obj).AttributeType != VersionAttribute.VersionAttributeType.Ignore);					
				}
			}
			
			if (fIncl) {
				if (f_info.FieldType.IsSubclassOf(typeof(Array))) {
					throw new NotImplementedException("Can Not Currently handle array fields - " + f_info.Name);
				}
				
				info += "&" + f_info.Name + "=" + f_info.GetValue(null);
			}
		}
		
		if (info.Length > 0) {
			// Drops the leading '&' added by the first member; when nothing is included, the
			// result stays empty.
			info 						= info.Remove(0, 1);
		}

		return info;
	}
	
	/// <summary>
	/// Produces keys di (the install GUID), dp (platform), dm (device model), dg (always empty) and
	/// do (operating system), followed by v, vb and dbv from the public fields.
	/// </summary>
	public static string GenerateEEDBSyncAppendString() {
		string uuid 					= GetUniqueInstallGUID();
		string plat 					= Application.platform.ToString();
		string dev 						= SystemInfo.deviceModel;
		string gen 						= "";
		string os 						= SystemInfo.operatingSystem;
		string dData 					= string.Format("di={0}&dp={1}&dm={2}&dg={3}&do={4}", uuid, plat, dev, gen, os);
		dData 							+= string.Format("&v={0}&vb={1}&dbv={2}", v, vb, dbv);
		return dData;
	}

	public static string GetUniqueInstallGUID() {
	    string prefKey 					= "ZenvoroVersion.InstallGUID";
	    string instGUID 				= PlayerPrefs.GetString(prefKey);
	    // PlayerPrefs gives an empty string for a missing key, which differs in length from the
	    // 36-character Guid.Empty text, so a new GUID is made and saved at once for later
	    // launches. Only the length is checked, so any stored 36-character string is reused as is.
	    if (Guid.Empty.ToString().Length != instGUID.Length ) {
		    instGUID 					= Guid.NewGuid().ToString();
		    PlayerPrefs.SetString(prefKey, instGUID);
		    PlayerPrefs.Save();
	    }
	    return instGUID;
	}
	
	public static string[] GetScenesForPlatform(RuntimePlatform forPlat) {
		// Returns the stored static array itself, so a caller that edits it changes the list for
		// every later call; platforms not listed return null.
		switch (forPlat) {
			case RuntimePlatform.IPhonePlayer:
				return scenes_iOS;
			case RuntimePlatform.OSXPlayer:
				return scenes_mac;
			case RuntimePlatform.Android:
				return scenes_and;
			case RuntimePlatform.WindowsPlayer:
				return scenes_win;
		}
		return null;
	}

	/// <summary>
	/// scenes must not be null. Example: "Assets/Scenes/Main.unity" loses everything up to the last
	/// '/' and then everything from the last ".unity", giving "Main". Null or empty entries are
	/// dropped, so the result can be shorter than the input.
	/// </summary>
	public static string[] ParseSceneStrings(string[] scenes, bool clipPath = true, bool clipExtension = true) {
		List<string> parsed 			= new List<string>();
		
		for (int i = 0; i < scenes.Length; i++) {
			string scene				= scenes[i];
			if (!string.IsNullOrEmpty(scene)) {

				// Clip Path / Directory
				if (clipPath) {
					int indexOf 		= scene.LastIndexOf("/");
					if (indexOf >= 0) {
						scene 			= scene.Substring(indexOf + 1);
					}
				}
				
				// Clip Extensions
				if (clipExtension) {
					int indexOf 		= scene.LastIndexOf(".unity");
					if (indexOf >= 0) {
						scene 			= scene.Substring(0, indexOf);
					}
				}

				parsed.Add(scene);
			}
		}
		
		return parsed.ToArray();
	}

	public static string GetCurrentPlatformName() {
		// Returns a lower-case name for each listed player; any other platform, including the
		// editor, returns an empty string.
		switch (Application.platform) {
			case RuntimePlatform.IPhonePlayer:
				return "ios";
			case RuntimePlatform.OSXPlayer:
				return "mac";
			case RuntimePlatform.Android:
				return "android";
			case RuntimePlatform.WindowsPlayer:
				return "windows";
			case RuntimePlatform.WP8Player:
				return "windowsphone";
		}
		return string.Empty;
	}
}
}
