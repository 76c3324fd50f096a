/*
 * Tests the file cache behaviour's asynchronous caching, its complete, failed and cancelled events
 * and the effect of a cancel, then the PlayerPrefs-backed key store's save, remove, rollback and
 * separation by group name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using eldalio.Tests;
using NUnit.Framework;
using UnityEngine;
using Zenvoro.Content.Cache;

[QnDTestFixture]
public class CacheTests
{
	[QnDTest]
	public void FileCacheManager_PumpsAsyncEntriesAndRaisesEvents()
	{
		FileCacheManagerBehaviour fc = new GameObject("FileCacher").AddComponent<FileCacheManagerBehaviour>();
		fc.SetStorageDir(Application.temporaryCachePath + "/Cache");
		List<string> events = new List<string>();
		fc.CacheCompleteEvent += (e, m) => events.Add("complete " + e.Key);
		fc.CacheFailedEvent += (e, m) => events.Add("failed " + e.Key);
		fc.CacheCancelledEvent += (e, m) => events.Add("cancelled " + e.Key);
		DateTime time = new DateTime(2015, 1, 2, 3, 4, 5, DateTimeKind.Utc);

		// Entry "a" caches bytes held in memory, while "b" reads from a path that is never
		// created, so "b" ends in the failed event and leaves no entry.
		IFileCacheEntry ok = fc.CacheAsync("a", time, new byte[] { 1, 2, 3 });
		IFileCacheEntry bad = fc.CacheAsync("b", time, Application.temporaryCachePath + "/none.bin", true);
		Assert.True(fc.IsCurrentlyCaching("a"));
		// Steps the engine until both entries report done, with 5 seconds as the bound; the assert
		// fails if they are still pending then.
		Assert.True(Engine.StepUntil(() => ok.IsDone && bad.IsDone, 5f));
		CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, File.ReadAllBytes(fc.GetElementFilePath("a")));
		Assert.That(fc.GetEntryCacheTime("a"), Is.EqualTo(time));
		Assert.False(fc.HasEntry("b"));

		// A newer cache of "a" that is cancelled before it completes leaves the stored cache time
		// at the first value and raises only the cancelled event, so the events total one of each
		// kind.
		fc.CacheAsync("a", time.AddDays(1), new byte[] { 4 });
		Assert.True(fc.CancelCache("a"));
		Assert.That(fc.GetEntryCacheTime("a"), Is.EqualTo(time));
		CollectionAssert.AreEquivalent(new[] { "complete a", "failed b", "cancelled a" }, events);
	}

	[QnDTest]
	public void PlayerPrefsBridge_SavesRollsBackAndDropsRemovedKeys()
	{
		PlayerPrefsBridge prefs = new PlayerPrefsBridge("g");
		prefs.SetValue("x", "1");
		prefs.SetValue("y", "2");
		prefs.Save();
		prefs.RemoveKey("y");
		prefs.Save();
		prefs.SetValue("z", "3");
		// Rollback drops the unsaved "z"; the saved removal of "y" stays, so a new bridge on group
		// "g" sees only "x", and group "h" sees none of it.
		prefs.Rollback();

		PlayerPrefsBridge again = new PlayerPrefsBridge("g");
		CollectionAssert.AreEqual(new[] { "x" }, again.GetAllKeys());
		Assert.That(again.GetValue("x"), Is.EqualTo("1"));
		Assert.False(prefs.HasValue("z"));
		Assert.False(new PlayerPrefsBridge("h").HasValue("x"));
	}
}
