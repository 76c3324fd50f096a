/*
 * Reads scene manifests into content and view configs and checks the typed results: an unpacked
 * scene folder with one config per content type plus a Vuforia viewer, a folder with no manifest,
 * and inline XML holding a camera viewer and an empty viewer.
 */
using System.Linq;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

// A scene's manifest.xml read through ARPUnpackOp into the configs the player and viewers load.
[QnDTestFixture]
public class ManifestTests
{
	[QnDTest]
	public void UnpackedSceneGivesOneConfigPerTypeAndItsVuforiaViewer()
	{
		var dir = Application.dataPath + "/Tests/Zenvoro/Data/I/ARP/stones";
		var appInfo = new ARPAppInfo();
		appInfo.SetPrimaryPlatform(ContentPlatform.Android);
		var op = ARPUnpackOp.ParseOpForUnpackedARP(appInfo, dir);
		while (op.MoveNext()) ;
		Assert.Null(op.Error);

		var manifest = op.UnpackedManifest;
		Assert.That(manifest.VersionInfo.Platform, Is.EqualTo(ContentPlatform.Android));
		var configs = manifest.GetAllContentConfigs();
		// Configs come back in manifest order, compared here as Name:Type pairs.
		Assert.That(configs.Select(c => c.Name + ":" + c.Type), Is.EqualTo(new[] { "bundle:AssetBundle", "site:WebPage", "clip:Video",
			"wind:Audio", "view:Panorama", "rock:Obj", "targets:QCARDataset" }));
		Assert.That(configs[0].Instructions.MaxNum, Is.EqualTo(1));
		Assert.That(configs[1].Url, Is.EqualTo("http://127.0.0.1/stones"));
		var clip = (IContentConfig_Video)configs[2];
		// File paths in the configs are resolved against the scene folder dir.
		Assert.That(clip.FullKeyFrameTexPath, Is.EqualTo(dir + "/video/key.png"));
		var mat = new Material(Shader.Find("Unlit/Texture"));
		clip.MaterialConfigs[0].Apply(mat);
		// The expected colour is built from bytes, so 0x0D becomes 13/255 in the Color the
		// material holds.
		Assert.That(mat.GetColor("_ClipColor"), Is.EqualTo((Color)new Color32(0x0D, 0xFF, 0x36, 0xFF)));
		var wind = (IContentConfig_Audio)configs[3];
		Assert.That(new[] { wind.ThreeDSound, wind.Loop, wind.AutoPlay }, Is.EqualTo(new[] { true, true, false }));
		var www = new WWW(wind.Url);
		// The audio URL must really load; the engine is stepped until the request is done, with a
		// limit of 5.
		Engine.StepUntil(() => www.isDone, 5);
		Assert.That(www.error, Is.Null, wind.Url);
		Assert.That(((IContentConfig_Pano)configs[4]).PanoType, Is.EqualTo(PanoType.Sphere));
		Assert.That(((IContentConfig_Obj)configs[5]).TransformConfig.Position, Is.EqualTo(new Vector3(0, 1, 0)));

		var viewer = (IViewConfig_Vuforia)manifest.GetAllViewConfigs().Single();
		Assert.That(viewer.XMLFilepaths, Is.EqualTo(new[] { dir + "/targets/Stones.xml" }));
		Assert.That(viewer.DatFilepaths, Is.EqualTo(new[] { dir + "/targets/Stones.dat" }));
		Assert.That(viewer.OverlayURL, Does.StartWith("file://").And.EndWith("/overlay/index.html"));
		var marker = viewer.DataSetConfigs[0].MarkerConfigs.Single();
		Assert.That(new[] { marker.MarkerName, marker.RelevantARPName }, Is.EqualTo(new[] { "stones", "stones" }));
		Assert.False(marker.DeactivateOnTrackingLost);
	}

	[QnDTest]
	public void MissingManifestEndsTheOpWithAnErrorAndNoManifest()
	{
		// The folder named none has no manifest, so parsing fails and no manifest is produced.
		var op = ARPUnpackOp.ParseOpForUnpackedARP(ARPAppInfo.SupportAll, Application.dataPath + "/Tests/Zenvoro/Data/I/ARP/none");
		while (op.MoveNext()) ;
		Assert.NotNull(op.Error);
		Assert.Null(op.UnpackedManifest);
	}

	[QnDTest]
	public void CameraViewerGetsItsComponentsAndOtherTypesADummy()
	{
		// One StandardCamera view with three component elements, read in order as camera, gyro and
		// webcam, and one Empty view.
		var manifest = ARPManifestParser.ManifestFromText("<Document><ViewConfigs>" +
			"<ViewConfig Name=\"gyro\" Type=\"StandardCamera\"><CameraConfig FOV=\"40\"/><GyroConfig BearingOnly=\"1\"/><WebCamConfig/></ViewConfig>" +
			"<ViewConfig Name=\"none\" Type=\"Empty\"/></ViewConfigs></Document>", ARPAppInfo.SupportAll);
		var views = manifest.GetAllViewConfigs();
		var camera = (IViewConfig_StandardCamera)views[0];
		Assert.True(camera.ShouldGenerateCamera);
		Assert.That(camera.ComponentConfigs.Length, Is.EqualTo(3));
		Assert.That(((ICameraConfig)camera.ComponentConfigs[0]).FOV, Is.EqualTo(40f));
		// NearClip is absent from the XML, so it stays null instead of taking a default value.
		Assert.That(((ICameraConfig)camera.ComponentConfigs[0]).NearClip, Is.Null);
		// The attribute value 1 is read as true.
		Assert.That(((IGyroConfig)camera.ComponentConfigs[1]).BearingOnly, Is.True);
		Assert.That(views[1].Type, Is.EqualTo(ViewType.Empty));
	}
}
