using System.Collections.Generic;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Analytics;

[QnDTestFixture]
public class AnalyticsTests
{
	[QnDTest]
	public void UploadBehaviour_RotatesPastTheTenthFile()
	{
		AnalyticUploadBehaviour bridge = new GameObject("rotate").AddComponent<AnalyticUploadBehaviour>();
		bridge.UploadingEnabled = false;
		bridge.MaxLoggerLogCount = 1;
		for (int i = 0; i < 12; i++)
		{
			bridge.Log(new Log("l" + i, "ev"));
		}
		Assert.True(File.Exists(bridge.RootDirectory + "/log11.log"));
		Assert.That(Directory.GetFiles(bridge.RootDirectory).Length, Is.EqualTo(12));
	}

	[QnDTest]
	public void OlderHub_DebugSubscriberPrintsSessionAndEvents()
	{
		StringWriter output = new StringWriter();
		TextWriter old = Debug.Output;
		Debug.Output = output;
		try
		{
			GameObject go = new GameObject("analytics");
			ZenvoroAnalyticSubscriber_Debug sub = go.AddComponent<ZenvoroAnalyticSubscriber_Debug>();
			sub.APIKey = "key";
			Engine.Step();
			ZenvoroAnalytics.StartSession();
			ZenvoroAnalytics.LogEvent("Tapped", "button", new Dictionary<string, string> { { "x", "1" } });
			Object.Destroy(go);
			Engine.Step();
			ZenvoroAnalytics.LogEvent("Unheard");
		}
		finally
		{
			Debug.Output = old;
		}
		string text = output.ToString();
		StringAssert.Contains("StartSession: '***'", text);
		StringAssert.Contains("Logging Event: event: Tapped msg: button 1 parameters\nx\t1", text);
		StringAssert.DoesNotContain("Unheard", text);
	}
}
