/*
 * Turns manifest XML text into an ARPManifest: ManifestFromText reads the root's VersionInfo, then
 * hands ContentConfigs to ParseContentConfigs and each ViewConfig element to ParseViewConfig,
 * adding the results in document order. ParseContentConfig and ParseContentConfigs call each
 * other, so nested ContentConfig and AudioContentConfig elements become child configs, and a
 * dropped config takes its whole subtree with it. Missing elements and attributes are tolerated
 * throughout: Elements yields nothing for a null parent and Attr gives null, so absent values fall
 * back to the defaults passed to StringConverter, or to null in the N-helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;
using Zenvoro.Misc;


namespace Zenvoro.Content.ARP
{
	/* Reads a scene's manifest.xml (the format is in README.md) into an ARPManifest for the running app:
	   configs that are disabled or for a platform the app cannot handle are left out, and the
	   OverrideConditions that hold for the app are applied in document order */
	public static class ARPManifestParser
	{
		/// <summary>
		/// Prefixes are tried in this order, two-character ones first, so that "&gt;=" is matched
		/// whole rather than as "&gt;"; index i pairs with Operators[i].
		/// </summary>
		private static readonly string[] OperatorTexts = { "!=", ">=", "<=", ">", "<", "=" };
		/// <summary>
		/// Must stay parallel to OperatorTexts, because ConditionHolds takes the operator at the
		/// same index as the matched text.
		/// </summary>
		private static readonly ComparisonOperator[] Operators = { ComparisonOperator.NotEqualTo, ComparisonOperator.GreaterThanOrEqualTo,
			ComparisonOperator.LessThanOrEqualTo, ComparisonOperator.GreaterThan, ComparisonOperator.LessThan, ComparisonOperator.EqualTo };


		/// <summary>
		/// VersionInfo is optional; without it the info keeps its defaults, and a Platform text
		/// that is absent or not an enum name gives Unknown.
		/// </summary>
		public static IARPManifest ManifestFromText( string text, IARPAppInfo appInfo )
		{
			var doc = new XmlDocument();
			doc.LoadXml( text );
			var root = doc.DocumentElement;

			var info = new ARPManifestInfo();
			var versionInfo = root[ "VersionInfo" ];
			if ( versionInfo != null )
			{
				info.Version = StringConverter.GetInt( Attr( versionInfo[ "ManifestVersion" ], "VersionNumber" ) );
				info.Platform = ParseEnum( Attr( versionInfo[ "PlatformVersion" ], "VersionString" ), ContentPlatform.Unknown );
			}

			var manifest = new ARPManifest();
			manifest.SetVersionInfo( info );
			// Only the configs that ParseContentConfigs kept (the non-null ones) reach the
			// manifest.
			foreach ( var cfg in ParseContentConfigs( root[ "ContentConfigs" ], appInfo ) )
			{
				manifest.AddContentConfig( cfg );
			}
			// Unlike content configs, every ViewConfig element yields a config, since unknown
			// types become a DummyViewConfig.
			foreach ( var el in Elements( root[ "ViewConfigs" ], "ViewConfig" ) )
			{
				manifest.AddViewConfig( ParseViewConfig( el, appInfo ) );
			}
			return manifest;
		}


		/// <summary>
		/// Takes only direct ContentConfig and AudioContentConfig children of parent, and a null
		/// parent gives an empty array. ofType is null here, so each child's type comes from its
		/// own element name and ContentType attribute.
		/// </summary>
		private static IContentConfig[] ParseContentConfigs( XmlElement parent, IARPAppInfo appInfo )
		{
			return Elements( parent, "ContentConfig", "AudioContentConfig" )
				.Select( el => ParseContentConfig( el, appInfo, null ) )
				.Where( cfg => cfg != null ).ToArray();
		}

		/// <summary>
		/// ofType forces the content type when given (ParseViewConfig uses it for DataSetConfig and
		/// OverlayConfig); otherwise the type is derived from the element. Returns null when the
		/// merged attributes disable the config or name a platform the app cannot handle.
		/// </summary>
		private static IContentConfig ParseContentConfig( XmlElement el, IARPAppInfo appInfo, ContentType? ofType )
		{
			// The element's own attributes are the base, and later writes replace earlier ones, so
			// the attributes act as a flat override map keyed by name.
			var attrs = new Dictionary<string, string>();
			foreach ( XmlAttribute attr in el.Attributes )
			{
				attrs[ attr.Name ] = attr.Value;
			}
			// Each holding OverrideCondition copies the attributes of all its ContentMod children
			// over the map in document order, so the last matching mod wins: with Path="a" and two
			// holding conditions setting Path="b" and then Path="c", the config gets "c". Mods can
			// also switch Enable off or change Platform, because both are read after this merge.
			foreach ( var condition in Elements( el, "OverrideCondition" ) )
			{
				if ( !ConditionHolds( condition, appInfo ) )
				{
					continue;
				}
				foreach ( var mod in Elements( condition, "ContentMod" ) )
				{
					foreach ( XmlAttribute attr in mod.Attributes )
					{
						attrs[ attr.Name ] = attr.Value;
					}
				}
			}
			// A key that is absent reads as null, which the StringConverter calls and the
			// N-helpers receive as their input.
			Func<string, string> get = key => { string val; return attrs.TryGetValue( key, out val ) ? val : null; };

			// Enable defaults to true, so a config without the attribute is kept.
			if ( !StringConverter.GetBool( get( "Enable" ), true ) )
			{
				return null;
			}
			var platform = ParseEnum( get( "Platform" ), ContentPlatform.Unknown );
			// An Unknown platform (absent or unrecognised) is kept for every app; a named platform
			// is kept only when appInfo can handle it.
			if ( platform != ContentPlatform.Unknown && !appInfo.CanHandlePlatform( platform ) )
			{
				return null;
			}

			var cfg = new ContentConfig( get( "Name" ), null );
			var path = get( "Path" );
			if ( path != null && path.Contains( "://" ) )
			{
				cfg.SetUrl( path );
			}
			else
			{
				cfg.SetRelativeFilePath( path );
			}
			cfg.SetPlatform( platform );
			cfg.SetContentLevel( StringConverter.GetInt( get( "ContentLevel" ) ) );
			// Load instructions are created only when at least one of the three attributes is
			// present, and any of the three that is absent or unparsable stays null rather than
			// taking a default.
			if ( get( "AutoLoad" ) != null || get( "ActivateAfterLoad" ) != null || get( "MaxNum" ) != null )
			{
				cfg.SetInstructions( new ContentConfigLoadInstructions {
					AutoLoad = NBool( get( "AutoLoad" ) ), ActivateAfterLoad = NBool( get( "ActivateAfterLoad" ) ), MaxNum = NInt( get( "MaxNum" ) ) } );
			}
			// Nested content configs become children under the same Enable, Platform and override
			// rules before the typed wrapper is built around cfg.
			cfg.SetChildConfigs( ParseContentConfigs( el, appInfo ) );

			// Unless ofType is given, an AudioContentConfig element is Audio, the text "Pano" is
			// accepted as Panorama, and any other unrecognised or absent ContentType becomes
			// Unknown and goes to the default branch.
			var type = ofType ?? ( el.Name == "AudioContentConfig" ? ContentType.Audio
				: get( "ContentType" ) == "Pano" ? ContentType.Panorama : ParseEnum( get( "ContentType" ), ContentType.Unknown ) );
			switch ( type )
			{
				case ContentType.AssetBundle:
					return new ContentConfig_AssetBundle( cfg );
				case ContentType.WebPage:
					return new ContentConfig_WebPage( cfg );
				case ContentType.Audio:
					// Audio defaults are MinDistance 1, MaxDistance 500 and Volume 1; ThreeD,
					// AutoPlay and Loop use GetBool's own default when absent.
					return new ContentConfig_Audio( cfg, StringConverter.GetBool( get( "ThreeD" ) ), StringConverter.GetFloat( get( "MinDistance" ), 1.0f ),
						StringConverter.GetFloat( get( "MaxDistance" ), 500.0f ), StringConverter.GetBool( get( "AutoPlay" ) ),
						StringConverter.GetBool( get( "Loop" ) ), StringConverter.GetFloat( get( "Volume" ), 1.0f ) );
				case ContentType.Video:
					// ApplyKeyFrameTex defaults to whether KeyFrameTex was given. MaterialNames is
					// a comma list trimmed per entry, so "Screen, Frame" gives ["Screen",
					// "Frame"], and an absent value gives an empty array. MaterialConfig children
					// are read from the element, not from the override map, so ContentMods cannot
					// change them.
					return new ContentConfig_Video( cfg ) {
						ThreeDVideo = StringConverter.GetBool( get( "ThreeD" ) ),
						Loop = StringConverter.GetBool( get( "Loop" ) ),
						KeyFrameTexPath = get( "KeyFrameTex" ),
						ApplyKeyFrameTex = StringConverter.GetBool( get( "ApplyKeyFrameTex" ), get( "KeyFrameTex" ) != null ),
						MaterialConfigs = Elements( el, "MaterialConfig" ).Select( m => (IMaterialConfig)new MaterialConfig( Attr( m, "Name" ),
							Elements( m, "MaterialPropertyConfig" ).Select( p => (IMaterialProperty)new MaterialProperty( Attr( p, "Name" ),
								ParseEnum( Attr( p, "Type" ), MaterialPropertyType.Unknown ), Attr( p, "Value" ) ) ).ToArray() ) ).ToArray(),
						MaterialNames = get( "MaterialNames" ) == null ? new string[ 0 ] : get( "MaterialNames" ).Split( ',' ).Select( n => n.Trim() ).ToArray()
					};
				case ContentType.Panorama:
					// Pano defaults are a full 360 horizontal degrees, VerticalRatio 1 and a
					// Cylinder PanoType; bearing and pivot use GetFloat's own default.
					return new ContentConfig_Pano( cfg ) {
						PrimaryTexPath = get( "PrimaryTex" ),
						HorizontalDegrees = StringConverter.GetFloat( get( "HorizontalDegrees" ), 360.0f ),
						ImageNorthBearing = StringConverter.GetFloat( get( "ImageNorthBearing" ) ),
						VerticalRatio = StringConverter.GetFloat( get( "VerticalRatio" ), 1.0f ),
						ImagePivot = StringConverter.GetFloat( get( "ImagePivot" ) ),
						UseCompass = StringConverter.GetBool( get( "UseCompass" ) ),
						ClampMovement = StringConverter.GetBool( get( "ClampMovement" ) ),
						AutoPlay = StringConverter.GetBool( get( "AutoPlay" ) ),
						PanoType = ParseEnum( get( "PanoType" ), PanoType.Cylinder )
					};
				case ContentType.Obj:
					// These Obj settings stay null when absent, so an unset value differs from
					// zero or false. The TransformConfig child goes through ParseComponentConfig,
					// which builds a TransformConfig for that element name.
					return new ContentConfig_Obj( cfg ) {
						LinesPerFrame = NInt( get( "LinesPerFrame" ) ),
						MaxFrames = NInt( get( "MaxFrames" ) ),
						LHS = NBool( get( "LHS" ) ),
						FallbackIllum = NInt( get( "FallbackIllum" ) ),
						ForceIllum = NInt( get( "ForceIllum" ) ),
						TransformConfig = el[ "TransformConfig" ] == null ? null : (ITransformConfig)ParseComponentConfig( el[ "TransformConfig" ] )
					};
				case ContentType.QCARDataset:
					// Without a DataSetName the name is the path's file name without its
					// extension, so "data/Targets.xml" gives "Targets".
					return new ContentConfig_QCARDataset( cfg ) {
						DataSetName = get( "DataSetName" ) ?? System.IO.Path.GetFileNameWithoutExtension( path ),
						MarkerConfigs = Elements( el, "MarkerConfig" ).Select( m => (IMarkerConfig)ParseMarkerConfig( m ) ).ToArray()
					};
				default:
					// Unknown and other types keep the plain config, tagged with the derived type.
					return new ContentConfig( cfg, type );
			}
		}

		/// <summary>
		/// Every attribute of the condition must hold. Any attribute name other than build,
		/// UnityVersion or ARPVersion fails the whole condition, and a condition with no attributes
		/// holds.
		/// </summary>
		private static bool ConditionHolds( XmlElement condition, IARPAppInfo appInfo )
		{
			foreach ( XmlAttribute attr in condition.Attributes )
			{
				IMajMinBuildInfo have;
				switch ( attr.Name )
				{
					case "build":
						// The integer build number is wrapped so that it compares the same way as
						// the two version values.
						have = new MajMinBuildInfo( appInfo.GetARPBuildNumber() );
						break;
					case "UnityVersion":
						have = appInfo.GetUnityVersion();
						break;
					case "ARPVersion":
						have = appInfo.GetPrimaryARPVersion();
						break;
					default:
						return false;
				}

				// A value without a leading operator means equality, so "4.5" reads as "=4.5";
				// whitespace after the operator is allowed, as in ">= 4.5".
				var text = attr.Value.Trim();
				var op = ComparisonOperator.EqualTo;
				for ( int i = 0; i < OperatorTexts.Length; i++ )
				{
					if ( text.StartsWith( OperatorTexts[ i ] ) )
					{
						op = Operators[ i ];
						text = text.Substring( OperatorTexts[ i ].Length ).Trim();
						break;
					}
				}

				// "4" holds for every 4.x, "4.5" only for 4.5
				MajMinBuildInfo want;
				// A version text that does not parse makes the condition fail instead of throwing.
				if ( !MajMinBuildInfo.TryParse( text, out want )
					|| !( want.MinorNumber.HasValue ? have.Compare( want, op ) : have.LooseCompare( want, op ) ) )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Only Vuforia and StandardCamera get typed configs; any other or missing Type becomes a
		/// DummyViewConfig that keeps the name and type.
		/// </summary>
		private static IViewConfig ParseViewConfig( XmlElement el, IARPAppInfo appInfo )
		{
			var name = Attr( el, "Name" );
			var type = ParseEnum( Attr( el, "Type" ), ViewType.Unknown );
			switch ( type )
			{
				case ViewType.Vuforia:
					var vuforia = new ViewConfig_Vuforia { Name = name };
					foreach ( var dataSet in Elements( el, "DataSetConfig" ) )
					{
						// Each DataSetConfig is parsed as a content config forced to QCARDataset,
						// so it goes through the same override, Enable and Platform rules as other
						// content.
						vuforia.AddConfig( ParseContentConfig( dataSet, appInfo, ContentType.QCARDataset ) as IContentConfig_QCARDataset );
					}
					if ( el[ "OverlayConfig" ] != null )
					{
						vuforia.SetOverlayConfig( ParseContentConfig( el[ "OverlayConfig" ], appInfo, ContentType.WebPage ) as IContentConfig_WebPage );
					}
					return vuforia;
				case ViewType.StandardCamera:
					// GenerateCamera defaults to true. Every child element is offered to
					// ParseComponentConfig, which returns null for element names it does not know.
					var camera = new ViewConfig_StandardCamera { Name = name, ShouldGenerateCamera = StringConverter.GetBool( Attr( el, "GenerateCamera" ), true ) };
					foreach ( var component in Elements( el ) )
					{
						camera.AddConfig( ParseComponentConfig( component ) );
					}
					return camera;
				default:
					return new DummyViewConfig( name, type );
			}
		}

		/// <summary>
		/// Maps an element name to its component config. Each setting is nullable and stays null
		/// when its attribute is absent or unparsable, so an unset value differs from zero or
		/// false. Unknown names give null.
		/// </summary>
		private static IComponentConfig ParseComponentConfig( XmlElement el )
		{
			switch ( el.Name )
			{
				case "TransformConfig":
					return new TransformConfig { Position = NVector3( Attr( el, "Position" ) ), Rotation = NQuaternion( Attr( el, "Rotation" ) ) };
				case "CameraConfig":
					return new CameraConfig {
						Orthographic = NBool( Attr( el, "Orthographic" ) ), OrthographicSize = NFloat( Attr( el, "OrthographicSize" ) ),
						FOV = NFloat( Attr( el, "FOV" ) ), NearClip = NFloat( Attr( el, "NearClip" ) ), FarClip = NFloat( Attr( el, "FarClip" ) ),
						BgColor = NColor( Attr( el, "BgColor" ) ) };
				case "GyroConfig":
					return new GyroConfig {
						WorldRotation = NBool( Attr( el, "WorldRotation" ) ), BearingOnly = NBool( Attr( el, "BearingOnly" ) ),
						Rate = NFloat( Attr( el, "Rate" ) ), RateIsDegrees = NBool( Attr( el, "RateIsDegrees" ) ),
						RespectInitialRotation = NBool( Attr( el, "RespectInitialRotation" ) ) };
				case "CompassConfig":
					return new CompassConfig {
						RotationAxis = NVector3( Attr( el, "RotationAxis" ) ), UseTrueHeading = NBool( Attr( el, "UseTrueHeading" ) ),
						UseMagneticHeading = NBool( Attr( el, "UseMagneticHeading" ) ), UseGravityVector = NBool( Attr( el, "UseGravityVector" ) ),
						UpdateStep = NFloat( Attr( el, "UpdateStep" ) ), Rate = NFloat( Attr( el, "Rate" ) ),
						OffsetJumpAngle = NFloat( Attr( el, "OffsetJumpAngle" ) ) };
				case "GyroCompassConfig":
					return new GyroCompassConfig {
						WaitForIdle = NBool( Attr( el, "WaitForIdle" ) ), CalculateOffsetDuration = NFloat( Attr( el, "CalculateOffsetDuration" ) ),
						OffsetRate = NFloat( Attr( el, "OffsetRate" ) ), OffsetJumpAngle = NFloat( Attr( el, "OffsetJumpAngle" ) ),
						IdleAngleThreshold = NFloat( Attr( el, "IdleAngleThreshold" ) ) };
				case "WebCamConfig":
					return new WebCamConfig { AutoEnable = NBool( Attr( el, "AutoEnable" ) ), FlipX = NBool( Attr( el, "FlipX" ) ), FlipY = NBool( Attr( el, "FlipY" ) ) };
				default:
					return null;
			}
		}

		/// <summary>
		/// Unlike component configs, markers get concrete defaults: both flags are true when
		/// absent, and the pivot point and rotation come from StringConverter's non-nullable
		/// getters.
		/// </summary>
		private static MarkerConfig ParseMarkerConfig( XmlElement el )
		{
			var marker = new MarkerConfig();
			marker.MarkerName = Attr( el, "MarkerName" );
			marker.DisplayName = Attr( el, "DisplayName" );
			marker.RelevantARPName = Attr( el, "RelevantARPName" );
			marker.CanBeReplacedByOtherModule = StringConverter.GetBool( Attr( el, "CanBeReplacedByOtherModule" ), true );
			marker.DeactivateOnTrackingLost = StringConverter.GetBool( Attr( el, "DeactivateOnTrackingLost" ), true );
			marker.SetPivotPoint( StringConverter.GetVector3( Attr( el, "PivotPoint" ) ) );
			marker.SetPivotRotation( StringConverter.GetQuaternion( Attr( el, "PivotRotation" ) ) );
			return marker;
		}


		/// <summary>
		/// Returns direct children only, filtered by element name, and every child element when no
		/// names are given. OfType skips text, comment and other non-element nodes.
		/// </summary>
		private static IEnumerable<XmlElement> Elements( XmlElement parent, params string[] names )
		{
			if ( parent == null )
			{
				return new XmlElement[ 0 ];
			}
			return parent.ChildNodes.OfType<XmlElement>().Where( el => names.Length == 0 || names.Contains( el.Name ) );
		}

		/// <summary>
		/// Returns null for a missing element or attribute, so callers can tell an absent attribute
		/// from an empty one.
		/// </summary>
		private static string Attr( XmlElement el, string name )
		{
			return el != null && el.HasAttribute( name ) ? el.GetAttribute( name ) : null;
		}

		/// <summary>
		/// Falls back to defaultVal whenever TryImportEnum does not succeed.
		/// </summary>
		private static T ParseEnum<T>( string text, T defaultVal ) where T : struct, IConvertible
		{
			T val;
			return StringConverter.TryImportEnum( text, true, out val ) ? val : defaultVal;
		}

		/// <summary>
		/// Each nullable parser returns null when its StringConverter import fails, so absent
		/// values stay distinguishable from real ones.
		/// </summary>
		private static bool? NBool( string text ) { bool val; return StringConverter.TryImportBool( text, out val ) ? val : (bool?)null; }
		private static int? NInt( string text ) { int val; return StringConverter.TryImportInt( text, out val ) ? val : (int?)null; }
		private static float? NFloat( string text ) { float val; return StringConverter.TryImportFloat( text, out val ) ? val : (float?)null; }
		private static Vector3? NVector3( string text ) { Vector3 val; return StringConverter.TryImportVector3( text, out val ) ? val : (Vector3?)null; }
		private static Quaternion? NQuaternion( string text ) { Quaternion val; return StringConverter.TryImportQuaternion( text, out val ) ? val : (Quaternion?)null; }
		private static Color? NColor( string text ) { Color val; return StringConverter.TryImportColor( text, out val ) ? val : (Color?)null; }
	}
}
