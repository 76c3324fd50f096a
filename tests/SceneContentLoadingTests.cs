/*
 * Checks that scene content loads through SceneContentLoadOp, answers interaction requests with
 * events, and unloads. Setup gives each test a fresh event list. Load runs the load op to
 * completion, asserts there was no error, and records every ContentInteractionEvent as a "category
 * name [first param]" string. Request sends one interaction to that single content by its name and
 * asserts it was handled. The tests then check the recorded strings and their order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using eldalio.Misc.Obj;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content;
using Zenvoro.Content.ARP;

[QnDTestFixture]
public class SceneContentLoadingTests
{
	private List<string> events;

	[QnDSetup]
	public void Setup()
	{
		this.events = new List<string>();
	}

	private SceneContent Load(IContentConfig config)
	{
		IContentLoadOp op = new SceneContentLoadOp(config);
		// MoveNext returning false marks the op finished, and the wait is capped at 10 seconds.
		Assert.True(Engine.StepUntil(() => !op.MoveNext(), 10f));
		Assert.Null(op.Error);
		SceneContent content = (SceneContent)op.LoadedContent;
		// Only ps[0] is kept, so a "spin" parameter gives "Anim Finished spin", while an empty ps
		// gives just "Video Started".
		content.ContentInteractionEvent += (c, category, name, ps) => this.events.Add(category + " " + name + (ps.Length > 0 ? " " + ps[0] : string.Empty));
		return content;
	}

	private static ContentConfig Config(string name, string path)
	{
		ContentConfig config = new ContentConfig(name, path);
		// Relative paths such as "model.obj" resolve under this test data directory.
		config.SetBaseDirectory(Application.dataPath + "/Tests/ARP/Data/I/Scene");
		return config;
	}

	private static void Request(SceneContent content, string category, string method, params object[] ps)
	{
		Assert.True(SceneContent.PerformContentInteractionRequests(new ISceneContent[] { content }, content.Name, true, null, category, method, ps));
	}

	[QnDTest]
	public void TestObjModelPlaysTheAnimsOfItsManifest()
	{
		SceneContent_GameObject model = (SceneContent_GameObject)this.Load(new ContentConfig_Obj(Config("model", "model.obj")));
		Assert.That(model.GameObject.name, Is.EqualTo("model"));
		Assert.That(model.GameObject.GetComponentInChildren<MeshRenderer>().material.name, Is.EqualTo("screen"));
		// Tr 0.25 must come back as Dissolve 0.75, that is 1 - 0.25.
		Assert.That(ObjParser.ParseMtl("newmtl glass\nTr 0.25\n").Single().Dissolve, Is.EqualTo(0.75f));

		Request(model, "Anim", "Play", "spin");
		Assert.True(Engine.StepUntil(() => this.events.Contains("Anim Finished spin"), 5f));
		// The first recorded event must be the start, so it comes before the finish.
		Assert.That(this.events[0], Is.EqualTo("Anim Started spin"));

		IContentUnloadOp unload = model.GetUnloadOp();
		while (unload.MoveNext()) { }
		Assert.True(model.GameObject == null);
	}

	[QnDTest]
	public void TestVideoAndPanoRaiseTheirEvents()
	{
		ContentConfig_Video videoConfig = new ContentConfig_Video(Config("clip", "clip.mp4"));
		videoConfig.ThreeDVideo = true;
		SceneContent video = this.Load(videoConfig);
		Request(video, "Video", "Play");
		Assert.True(Engine.StepUntil(() => this.events.Contains("Video Started"), 5f));
		Request(video, "Video", "Stop");
		Assert.That(this.events, Has.Member("Video Stopped"));
		Assert.False(video.GetFirstSceneContentInteraction<ISceneContentInteraction_Video>().IsFullScreenVideo);

		ContentConfig_Pano panoConfig = new ContentConfig_Pano(Config("pano", "pano.png"));
		panoConfig.PrimaryTexPath = "pano.png";
		SceneContent pano = this.Load(panoConfig);
		Request(pano, "Pano", "Show");
		IContentUnloadOp unload = pano.GetUnloadOp();
		while (unload.MoveNext()) { }
		// Unloading the pano must raise "Pano Hidden", and the exact list shows that no other
		// events fired for either content.
		CollectionAssert.AreEqual(new[] { "Video Started", "Video Stopped", "Pano Shown", "Pano Hidden" }, this.events);
	}

	[QnDTest]
	public void TestLoadFailures()
	{
		// An unsupported config type fails in the constructor, before any stepping.
		Assert.Throws<NotSupportedException>(() => new SceneContentLoadOp(new ContentConfig_QCARDataset(Config("set", "set.xml"))));

		// A missing file does not throw: the op ends with Error set and no LoadedContent.
		IContentLoadOp op = new SceneContentLoadOp(new ContentConfig_Obj(Config("missing", "missing.obj")));
		while (op.MoveNext()) { }
		Assert.NotNull(op.Error);
		Assert.Null(op.LoadedContent);
	}
}
