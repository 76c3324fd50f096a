/*
 * Tests a download cache manager by driving real and mocked downloads through it and asserting on
 * the cache entries it hands back. The manager is built on first use on a throwaway GameObject,
 * and a coroutine on that object calls PumpOperations once per frame. Each test yields in a loop
 * until its entry reports IsDone, and only then inspects Error, Progress, FullFilePath and
 * CacheTime. Setup and teardown both call ResetState, which deletes entries, destroys that
 * GameObject and restores the web bridge resolver, so each test starts from an empty cache. The
 * 304 tests install a resolver for MockWWWBridge, whose static fields the test sets directly to
 * script server responses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using System.IO;

using eldalio;
using eldalio.Modules;
using eldalio.Operations;

using eldalio.Tests;

using NUnit;
using NUnit.Framework;

namespace Zenvoro.Content.Cache
{
    /// <summary>
    /// Fixture run by the QnD test attributes; the coroutine tests rely on that runner resuming an
    /// IEnumerator after each yield until it ends.
    /// </summary>
    [QnDTestFixture]
    public class DownloadCacherTests
    {
        #region Constants

        private const string k_DataPath = "Tests/Zenvoro/Data/I/DL";
        /// <summary>
        /// Appended to Application.temporaryCachePath to give the cache its storage directory, so
        /// downloaded copies land outside the data folder.
        /// </summary>
        private const string k_ExportPath = "Tests/Cache/DL";
        /// <summary>
        /// Prefix that turns an absolute path into a URL; URLValidity strips it again to check the
        /// same paths on disk.
        /// </summary>
        private const string k_FileURLPath = "file://";
        /// <summary>
        /// Carries a trailing space, and the mock's STATUS format adds another separator after it.
        /// </summary>
        private const string k_ResponseHeaderProtocol = "HTTP/1.1 ";
        private const string k_304Reason = "Not Modified";
        /// <summary>
        /// The header name CalculateStatusCode looks up in the request headers; the lookup is an
        /// exact, case-sensitive key match, so custom headers must use this spelling.
        /// </summary>
        private const string k_LMSName = "If-Modified-Since";
        private const int k_200Status_OK = 200;
        private const int k_304Status_NotModified = 304;

        #endregion // Constants
        #region Member Variables

        /// <summary>
        /// The MonoBehaviour that owns the cached files and hosts the pump coroutine; ResetState
        /// uses it to clear entries and destroy the object.
        /// </summary>
        private FileCacheManagerBehaviour fileCacher;
        /// <summary>
        /// Null until first use after each ResetState, which is what makes TestDownloadManager
        /// rebuild a fresh manager per test.
        /// </summary>
        private IDownloadCacheManager cachedDownloadManager;

        #endregion // Member Variables

        #region Constructor

        public DownloadCacherTests()
        {
        }

        /// <summary>
        /// Lazily creates the whole cache stack on first access: a new GameObject with a
        /// FileCacheManagerBehaviour storing into ExportDirectory, a manager wrapping it, and the
        /// pump coroutine.
        /// </summary>
        private IDownloadCacheManager TestDownloadManager
        {
            get
            {
                // Only the null check guards construction, so ResetState must null the field for
                // the next access to build a new GameObject instead of reusing a destroyed one.
                if(cachedDownloadManager == null)
                {
                    var fileCacherObj = new GameObject("DLFileCacher");
                    fileCacher = fileCacherObj.AddComponent<FileCacheManagerBehaviour>();
                    // The storage directory is set before the manager is constructed around the
                    // file cacher.
                    fileCacher.SetStorageDir(ExportDirectory);

                    cachedDownloadManager = new DownloadCacheManagerImpl(fileCacher);
                    // The coroutine is hosted on the file cacher, so destroying its GameObject in
                    // ResetState also stops the pumping.
                    fileCacher.StartCoroutine(PumpDownloadManager());
                }

                return cachedDownloadManager;
            }
        }

        /// <summary>
        /// Absolute folder holding the test assets, for example dataPath followed by
        /// /Tests/Zenvoro/Data/I/DL.
        /// </summary>
        private string DataFileDirectory
        {
            get { return string.Format("{0}/{1}", Application.dataPath, k_DataPath); }
        }

        /// <summary>
        /// Cache storage folder under the platform's temporary cache path.
        /// </summary>
        private string ExportDirectory
        {
            get { return string.Format("{0}/{1}", Application.temporaryCachePath, k_ExportPath); }
        }

        private string DlURL_1_Good
        {
            get { return k_FileURLPath + DataFileDirectory + "/Barn.zip"; }
        }

        private string DlURL_2_Bad
        {
            // Appends "x" to the good URL, so the path ends in Barn.zipx, which does not exist on
            // disk; URLValidity checks that assumption.
            get { return DlURL_1_Good + "x"; }
        }

        private string DlURL_3_Good
        {
            get { return k_FileURLPath + DataFileDirectory + "/Barn2.zip"; }
        }

        /// <summary>
        /// Plain file path the 304 test writes "1" or "2" into; ResetState deletes it so the data
        /// folder does not keep it.
        /// </summary>
        private string Path_304Test
        {
            get { return string.Format("{0}/{1}", DataFileDirectory, "304.txt"); }
        }

        private string DlURL_304Test
        {
            get { return k_FileURLPath + Path_304Test; }
        }

        #endregion // Constructor
        #region Tests

        /// <summary>
        /// Resetting before each test clears entries and files left by an earlier test that failed
        /// midway.
        /// </summary>
        [QnDSetup]
        public void InitTester()
        {
            ResetState();
            RegisterListeners();
        }

        /// <summary>
        /// The same reset runs after each test, which also removes the 304 scratch file and the
        /// mock resolver.
        /// </summary>
        [QnDTearDown]
        public void WindUpTester()
        {
            ResetState();
            UnregisterListeners();
        }

        /// <summary>
        /// Guards the other tests' assumptions: the good asset must exist and the bad URL must not
        /// resolve to a file.
        /// </summary>
        [QnDTest]
        public void DownloadCacherTests_URLValidity()
        {
            var testMessage = "0: Valid Filepaths";
            Assert.That(File.Exists(DlURL_1_Good.Replace(k_FileURLPath, string.Empty)), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "a"));
            Assert.That(File.Exists(DlURL_2_Bad.Replace(k_FileURLPath, string.Empty)), Is.EqualTo(false), string.Format("Test:{0}: {1}", testMessage, "b"));
        }

        /// <summary>
        /// Walks one URL through a full lifecycle: absent, in flight, finished, looked up, forced
        /// re-download, deleted and downloaded again.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_DLTests()
        {
            string testMessage;
            IDownloadCacheEntry dlEntry = null;

            // Initially, there shouldn't be an entry ...
            testMessage = "1: Basic Download functionality";
            // With a fresh manager and the URL deleted in ResetState, no entry should exist yet.
            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "a"));

            // .. but after we download the url
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_1_Good);
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
            // No pump has run yet because the test has not yielded, so the new entry cannot be
            // finished.
            Assert.That(dlEntry.IsDone, Is.Not.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "c"));

            // ... there should be ...
            Assert.That(TestDownloadManager.LookupUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "d"));

            // ... multiple times without issue
            Assert.That(TestDownloadManager.DownloadUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "e"));
            // While a download is in flight, both DownloadUrl and DownloadUrlIfNotCached are
            // expected to return that same entry rather than start a second one.
            Assert.That(TestDownloadManager.DownloadUrlIfNotCached(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "f"));

            // Finish off the download
            while(dlEntry.IsDone == false)
            {
                // Yielding gives the pump coroutine frames to advance the entry; nothing else
                // moves it forward.
                yield return false;
            }

            // There still shouldn't be an error state
            testMessage = "2: Basic post download functionality";
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "a"));
            Assert.That(dlEntry.Error, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
            Assert.That(dlEntry.Progress, Is.EqualTo(1), string.Format("Test:{0}: {1}", testMessage, "c"));
            Assert.That(File.Exists(dlEntry.FullFilePath), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "d"));

            // But looking up an existing url should work ...'
            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            // A finished download stays in the cache, so lookup returns a completed entry with its
            // file on disk.
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "d"));
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "e"));
            Assert.That(dlEntry.Progress, Is.EqualTo(1), string.Format("Test:{0}: {1}", testMessage, "f"));
            Assert.That(File.Exists(dlEntry.FullFilePath), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "g"));

            // ... and redownloading should work just fine (but dl-ing should be a NOP)
            dlEntry = TestDownloadManager.DownloadUrlIfNotCached(DlURL_1_Good);
            // On an already cached URL, DownloadUrlIfNotCached is expected to hand back the
            // finished entry without starting anything, so IsDone is already true.
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "h"));
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "i"));
            Assert.That(dlEntry.Progress, Is.EqualTo(1), string.Format("Test:{0}: {1}", testMessage, "j"));
            Assert.That(File.Exists(dlEntry.FullFilePath), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "k"));

            // Do it again! Just to ensure we're cool
            testMessage = "3: Reattempt download functionality";
            // Unlike DownloadUrlIfNotCached, DownloadUrl on a cached URL is expected to start a
            // fresh download, so IsDone reads false right after the call.
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_1_Good);
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "a"));
            Assert.That(dlEntry.IsDone, Is.Not.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "b"));

            // ... there should be ...
            Assert.That(TestDownloadManager.LookupUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "c"));

            // ... multiple times without issue
            Assert.That(TestDownloadManager.DownloadUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "d"));
            Assert.That(TestDownloadManager.DownloadUrlIfNotCached(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "e"));

            // Finish off the download
            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "f"));
            Assert.That(dlEntry.Progress, Is.EqualTo(1), string.Format("Test:{0}: {1}", testMessage, "g"));
            Assert.That(dlEntry.Error, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "h"));

            // Test deleting functionality while we're at it
            testMessage = "4: Delete functionality";
            // Deleting between two downloads checks that the manager forgets the entry entirely
            // rather than leaving a finished one behind.
            TestDownloadManager.DeleteCachedUrl(DlURL_1_Good);

            // we should no longer have an entry now
            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "a"));

            // Which means re-downloading it again should be as if nothing happened ...
            dlEntry = TestDownloadManager.DownloadUrlIfNotCached(DlURL_1_Good);
            // After deletion, DownloadUrlIfNotCached must start a real download, so the entry
            // begins unfinished.
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
            Assert.That(dlEntry.IsDone, Is.Not.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "c"));

            // ... there should be ...
            Assert.That(TestDownloadManager.LookupUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "d"));

            // ... multiple times without issue
            Assert.That(TestDownloadManager.DownloadUrl(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "e"));
            Assert.That(TestDownloadManager.DownloadUrlIfNotCached(DlURL_1_Good), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "f"));

            // Waiting for completion keeps the download from still running when teardown deletes
            // the cache.
            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
        }

        /// <summary>
        /// Checks that DeleteCachedUrl removes both the lookup entry and the file it pointed to.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_DeleteFunctionality()
        {
            string testMessage;
            IDownloadCacheEntry dlEntry = null;

            string prevFilePath = string.Empty;

            // Normal delete
            testMessage = "1: Start downloading";
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_1_Good);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "a"));
            Assert.That(dlEntry.Error, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
            Assert.That(File.Exists(dlEntry.FullFilePath), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "c"));

            testMessage = "2: Delete";
            // The path is saved before deletion because the entry is gone afterwards and cannot be
            // asked for it.
            prevFilePath = dlEntry.FullFilePath;
            TestDownloadManager.DeleteCachedUrl(DlURL_1_Good);

            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "a"));
            // The file check proves deletion reaches the disk, not just the lookup table.
            Assert.That(File.Exists(prevFilePath), Is.EqualTo(false), string.Format("Test:{0}: {1}", testMessage, "b"));
        }

        /// <summary>
        /// Downloads two different URLs concurrently, then checks that DeleteAllCachedUrls removes
        /// both entries and both files.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_DeleteAllFunctionality()
        {
            IDownloadCacheEntry dlEntry1 = null;
            IDownloadCacheEntry dlEntry2 = null;

            string dlFilepath1 = null;
            string dlFilepath2 = null;

            // Download a bunch of stuff
            dlEntry1 = TestDownloadManager.DownloadUrl(DlURL_1_Good);
            // Both downloads are started before any yield, so they are in flight together; the
            // waits afterwards can run in either order.
            dlEntry2 = TestDownloadManager.DownloadUrl(DlURL_3_Good);

            while(dlEntry1.IsDone == false)
            {
                yield return false;
            }

            while(dlEntry2.IsDone == false)
            {
                yield return false;
            }

            // Entries are looked up again after completion so the assertions check what the
            // manager holds, not just the handles returned earlier.
            dlEntry1 = TestDownloadManager.LookupUrl(DlURL_1_Good);
            dlEntry2 = TestDownloadManager.LookupUrl(DlURL_3_Good);
            dlFilepath1 = dlEntry1.FullFilePath;
            dlFilepath2 = dlEntry2.FullFilePath;

            // Ensure we downloaded ok: no errors, files are there
            Assert.True(dlEntry1.IsDone, "Should have completed the 1st initial download");
            Assert.True(dlEntry2.IsDone, "Should have completed the 2nd initial download");
            Assert.True(string.IsNullOrEmpty(dlEntry1.Error), "Should not have an error for the 1st initial download: " + dlEntry1.Error);
            Assert.True(string.IsNullOrEmpty(dlEntry2.Error), "Should not have an error for the 2nd initial download: " + dlEntry2.Error);
            Assert.True(File.Exists(dlFilepath1), "Should have a file for the 1st initial download");
            Assert.True(File.Exists(dlFilepath2), "Should have a file for the 2nd initial download");

            // Now, delete them ...
            TestDownloadManager.DeleteAllCachedUrls();
            // Lookups after DeleteAllCachedUrls should return null for every URL that was
            // downloaded.
            dlEntry1 = TestDownloadManager.LookupUrl(DlURL_1_Good);
            dlEntry2 = TestDownloadManager.LookupUrl(DlURL_3_Good);

            // ... and make sure there is no trace
            Assert.True(dlEntry1 == null, "Should not have an entry for the 1st initial download");
            Assert.True(dlEntry2 == null, "Should not have an entry for the 2nd initial download");
            Assert.False(File.Exists(dlFilepath1), "Should not have a file anymore for the 1st download");
            Assert.False(File.Exists(dlFilepath2), "Should not have a file anymore for the 2nd download");
        }

        /// <summary>
        /// Downloads a URL whose file does not exist and checks that the entry ends with an error
        /// and is then dropped from the cache.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_BadDLTests()
        {
            string testMessage;
            IDownloadCacheEntry dlEntry = null;

            testMessage = "1: Start downloading";
            // A failing URL still yields an entry that is unfinished at first; the failure only
            // shows once the pump runs.
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_2_Bad);
            Assert.That(dlEntry, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
            Assert.That(dlEntry.IsDone, Is.Not.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "c"));

            // ... there should be ...
            Assert.That(TestDownloadManager.LookupUrl(DlURL_2_Bad), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "c"));

            // ... multiple times without issue
            Assert.That(TestDownloadManager.DownloadUrl(DlURL_2_Bad), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "d"));
            Assert.That(TestDownloadManager.DownloadUrlIfNotCached(DlURL_2_Bad), Is.EqualTo(dlEntry), string.Format("Test:{0}: {1}", testMessage, "e"));

            // Finish off the download
            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            // Now there should be an error state
            testMessage = "2: Post failed download functionality";
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "a"));
            // The failure surfaces through Error on the finished entry, not as an exception from
            // DownloadUrl.
            Assert.That(dlEntry.Error, Is.Not.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));

            // But looking it up again should be null
            dlEntry = TestDownloadManager.LookupUrl(DlURL_2_Bad);
            // Failed downloads are not kept, so a later lookup of the same URL finds nothing.
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "c"));
        }

        /// <summary>
        /// Removes the cached file behind the manager's back and expects lookup to notice the file
        /// is gone.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_DeletingAssets()
        {
            string testMessage;
            IDownloadCacheEntry dlEntry = null;

            // Download an asset
            testMessage = "1: Download";
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_1_Good);

            // Wait for it to finish
            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            // Assert that the asset still exists
            Assert.That(dlEntry.IsDone, Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "a"));
            Assert.That(File.Exists(dlEntry.FullFilePath), Is.EqualTo(true), string.Format("Test:{0}: {1}", testMessage, "b"));

            // Delete the asset
            testMessage = "2: Delete";
            // File.Delete works on the disk directly; DeleteCachedUrl is not called, so the
            // manager's entry still refers to the path.
            File.Delete(dlEntry.FullFilePath);

            // Assert the asset is not found on lookup
            dlEntry = TestDownloadManager.LookupUrl(DlURL_1_Good);
            // Lookup is expected to return null once the backing file is missing, even though the
            // entry was never deleted through the manager.
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("Test:{0}: {1}", testMessage, "b"));
        }

        #region 304 Handling

        /// <summary>
        /// Uses MockWWWBridge to script Last-Modified and status codes and checks when a download
        /// reuses the cached file and when it replaces it.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_304Functionality()
        {
            // From here on entries get their web bridge from this resolver, so requests go to the
            // mock instead of reading the file URL; ResetState puts the normal resolver back.
            DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.Resolver<MockWWWBridge>());

            var initialTime = new DateTime(2014, 1, 1);
            // All later times are offsets in days from this one UTC value, which keeps the
            // comparisons in CalculateStatusCode easy to follow.
            var cacheTime = initialTime.ToUniversalTime();
            MockWWWBridge.SetLastModifiedTime(cacheTime);

            // Returns the file text, or a failure message on any read error, so a missing file
            // fails the equality assertion instead of throwing out of the coroutine.
            Func<string, string> readTextCB = (atFilePath) =>
            {
                string fileTxt;
                try
                {
                    fileTxt = File.ReadAllText(atFilePath);
                }
                catch(Exception e)
                {
                    fileTxt = "Failed To Read: '" + atFilePath + "': " + e.Message;
                }

                return fileTxt;
            };

            IDownloadCacheEntry dlEntry = null;
            DownloadCacheInstructionMap dlMap = null;

            // We can't handle 304s until we have a cache entry
            dlEntry = TestDownloadManager.LookupUrl(DlURL_304Test);
            // The entry for this URL is removed by ResetState, so the first request has no cache
            // entry to compare against.
            Assert.That(dlEntry, Is.EqualTo(null), string.Format("We shouldn't have an initial entry"));

            // The mock hands back whatever bytes the test passes in, so the scratch file's content
            // marks which download produced the cached copy.
            File.WriteAllText(Path_304Test, "1");
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            // Marking the mock done before the first yield means the entry sees a finished
            // response with these bytes on its first pump.
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            // It must download the initial file fine
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("Should have downloaded the initial file without any errors: " + dlEntry.Error));
            Assert.That(readTextCB(dlEntry.FullFilePath), Is.EqualTo("1"), "The initial download should have the correct data");

            // Later, if we download the path and it hasn't changed then we shouldn't redownload it
            File.WriteAllText(Path_304Test, "2");
            // Reset clears the mock's response fields between requests; it does not clear the
            // request headers saved by Start.
            MockWWWBridge.Reset();
            // Last-Modified one day before the cached time: the mock answers 304 only when the
            // request carried an If-Modified-Since at or after this value, so the cached "1" is
            // expected to survive although the file now holds "2".
            MockWWWBridge.SetLastModifiedTime(cacheTime.AddDays(-1));
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("Should not have had any errors downloading the second file: " + dlEntry.Error));
            // Content still "1" shows the second request did not overwrite the cached file with
            // the new bytes.
            Assert.That(readTextCB(dlEntry.FullFilePath), Is.EqualTo("1"), "The second download should not have re-downloaded the file");

            // And it shouldn't redownload if it's exactly the same time
            MockWWWBridge.Reset();
            // Equal times also count as unmodified, because CalculateStatusCode only refuses a 304
            // when the request time is strictly earlier.
            MockWWWBridge.SetLastModifiedTime(cacheTime);
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("Should not have had any errors downloading the third file: " + dlEntry.Error));
            Assert.That(readTextCB(dlEntry.FullFilePath), Is.EqualTo("1"), "The third download should not have re-downloaded the file");

            // But it should redownload it if the timestamp changed
            MockWWWBridge.Reset();
            // Last-Modified one day after the cached time is later than the If-Modified-Since sent
            // for the cached copy, so the mock answers 200 and the new "2" bytes are stored.
            MockWWWBridge.SetLastModifiedTime(cacheTime.AddDays(1));
            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("Should not have had any errors downloading the fourth file: " + dlEntry.Error));
            // Reading "2" proves the fourth request replaced the cached file.
            Assert.That(readTextCB(dlEntry.FullFilePath), Is.EqualTo("2"), "The fourth download should have re-downloaded the file");

            // If the server reports a 304 but our cached file is gone we get an error
            File.Delete(dlEntry.FullFilePath);
            // The cached file was deleted just above, so a forced 304 leaves the entry with
            // nothing to fall back on.
            MockWWWBridge.Reset();
            MockWWWBridge.SetLastModifiedTime(cacheTime.AddDays(2));

            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));
            // Set after Reset and before the first yield, so the flag is in place when the pump
            // first reads the response.
            MockWWWBridge.ForceReport304 = true;

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            // The test expects a 304 with no cached file to end in an error instead of a finished
            // entry.
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("Should have had an error downloading the fifth file: " + dlEntry.Error));

            string testMessage;

            // Handle a 304 if the server reports a 304 and the cached version is valid
            testMessage = "Handle 304  with a custom 'If-Modified-Since' header with a cached file";
            // Restores a clean mock with Last-Modified equal to the original cached time before
            // the custom-header checks.
            MockWWWBridge.Reset();
            MockWWWBridge.SetLastModifiedTime(cacheTime);

            dlEntry = TestDownloadManager.DownloadUrl(DlURL_304Test);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should not have an error initially"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath initially"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "file should exist initially"));

            // Changes the mock without a Reset: the next request's Last-Modified is cacheTime plus
            // one day and the scripted bytes are supplied again.
            MockWWWBridge.SetLastModifiedTime(cacheTime.AddDays(1));
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            dlMap = new DownloadCacheInstructionMap(DlURL_304Test);
            // Request time cacheTime plus two days is not earlier than Last-Modified plus one day,
            // so CalculateStatusCode returns 304 without needing ForceReport304.
            dlMap.CustomHeaders = new Dictionary<string, string>() { { "If-Modified-Since", cacheTime.AddDays(2).ToString("r") } };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            // CalculateStatusCode is static and reads the headers saved by the last Start call, so
            // this reports the status for the request just finished.
            Assert.That(MockWWWBridge.CalculateStatusCode(), Is.EqualTo(k_304Status_NotModified), string.Format("{0}: {1}", testMessage, "MockWWWBridge have expected status code"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "file should exist"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // If we send a if modified since header and server reported a 304 but we have an invalid cache file, we expect an error

            testMessage = "Handle 304  with a custom 'If-Modified-Since' header - but no cached file";
            // Deleting first ensures the forced 304 below meets no cached copy.
            TestDownloadManager.DeleteCachedUrl(DlURL_304Test);
            Assert.Null(TestDownloadManager.LookupUrl(DlURL_304Test), string.Format("{0}: {1}", testMessage, "should not have an entry initially"));

            dlMap = new DownloadCacheInstructionMap(DlURL_304Test);
            // Request time cacheTime is earlier than Last-Modified cacheTime plus one day, so
            // CalculateStatusCode alone would answer 200; the flag set below is what produces 304.
            dlMap.CustomHeaders = new Dictionary<string, string>() { { "If-Modified-Since", cacheTime.ToString("r") } };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));
            // ForceReport304 was cleared by the Reset at the start of the previous case, so it is
            // set again here after the download is queued.
            MockWWWBridge.ForceReport304 = true;

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            // Confirms the 304 came through, so the error asserted next stems from the missing
            // cached file.
            Assert.That(MockWWWBridge.CalculateStatusCode(), Is.EqualTo(k_304Status_NotModified), string.Format("{0}: {1}", testMessage, "MockWWWBridge have expected status code"));
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // If MockWWWBridge's LastModifiedTime are the same, hit the cache and do not hit the wire
            testMessage = "Handle 304 with a virtual file entry";
            // Reset clears ForceReport304 from the previous case, so only the header comparison
            // decides the status again.
            MockWWWBridge.Reset();
            MockWWWBridge.SetLastModifiedTime(cacheTime);
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            dlMap = new DownloadCacheInstructionMap(DlURL_304Test);
            // A virtual entry timed one day before the server's Last-Modified: if that time is
            // sent as If-Modified-Since, it is earlier, so the mock answers 200.
            dlMap.VirtualEntry = FileCacheEntry.CreateFinishedEntry(DlURL_304Test, "VirtualEntryPath", cacheTime.AddDays(-1));
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            // A 200 here means the server copy counts as newer than the virtual entry, so a real
            // download took place.
            Assert.That(MockWWWBridge.CalculateStatusCode(), Is.EqualTo(k_200Status_OK), string.Format("{0}: {1}", testMessage, "MockWWWBridge have expected status code initially"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error initially"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath initially"));
            // After a 200 the entry is expected to point at a real cached file, not at the virtual
            // entry's path.
            Assert.That(dlEntry.FullFilePath, Is.Not.EqualTo("VirtualEntryPath"), string.Format("{0}: {1}", testMessage, "FullFilePath should match virtual entry's initially"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "file should exist initially initially"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime initially"));
            // After a fresh download the entry's CacheTime is expected to equal the mock's
            // Last-Modified, cacheTime.
            Assert.That(dlEntry.CacheTime, Is.EqualTo(cacheTime), string.Format("{0}: {1}", testMessage, "CacheTime should match server's initially"));

            // Last-Modified moves to plus one day while the next virtual entry is dated plus two
            // days, which makes the request time the later one.
            MockWWWBridge.SetLastModifiedTime(cacheTime.AddDays(1));
            MockWWWBridge.FinishWithBytes(File.ReadAllBytes(Path_304Test));

            dlMap = new DownloadCacheInstructionMap(DlURL_304Test);
            // Plus two days is at or after plus one day, so CalculateStatusCode yields 304 and the
            // virtual entry is expected to be used.
            dlMap.VirtualEntry = FileCacheEntry.CreateFinishedEntry(DlURL_304Test, "VirtualEntryPath", cacheTime.AddDays(2));
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }

            // Confirms the header comparison, not ForceReport304, produced the 304, since the
            // Reset above cleared the flag.
            Assert.That(MockWWWBridge.CalculateStatusCode(), Is.EqualTo(k_304Status_NotModified), string.Format("{0}: {1}", testMessage, "MockWWWBridge have expected status code"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.That(dlEntry.FullFilePath, Is.EqualTo("VirtualEntryPath"), string.Format("{0}: {1}", testMessage, "FullFilePath should match virtual entry's"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            // After a 304 with a virtual entry, both FullFilePath and CacheTime are expected to
            // come from that entry, not from the server.
            Assert.That(dlEntry.CacheTime, Is.EqualTo(cacheTime.AddDays(2)), string.Format("{0}: {1}", testMessage, "CacheTime should match virtual entry's"));
        }


        /// <summary>
        /// Scripted web bridge for the 304 tests; every instance reads and writes the same static
        /// fields, so the test can steer whichever instance the resolver creates.
        /// </summary>
        private class MockWWWBridge : IDownloadCacheWebBridge
        {
            /// <summary>
            /// These statics back the explicit interface properties one to one; the test writes
            /// them and the cache reads them through the interface.
            /// </summary>
            public static string Url;
            public static bool Started;
            public static bool IsDone;
            public static string Error;
            public static float Progress;
            public static float UploadProgress;
            public static int Size;
            public static int BytesDownloaded;
            public static string Text;
            public static byte[] Bytes = null;

            public static Dictionary<string, string> ResponseHeaders = null;

            /// <summary>
            /// When true, the status is 304 no matter what the request headers say; Reset sets it
            /// back to false.
            /// </summary>
            public static bool ForceReport304 = false;

            /// <summary>
            /// Source of the Last-Modified response header and the time If-Modified-Since is
            /// compared against; null turns both off.
            /// </summary>
            private static DateTime? lastModifiedTime = null;
            /// <summary>
            /// Headers from the most recent Start call; CalculateStatusCode reads them, and Reset
            /// does not clear them.
            /// </summary>
            private static Dictionary<string, string> inputHeaders = null;

            string IDownloadCacheWebBridge.Url
            {
                get { return Url; }
            }
            bool IDownloadCacheWebBridge.Started
            {
                get { return Started; }
            }
            bool IDownloadCacheWebBridge.IsDone
            {
                get { return IsDone; }
            }
            string IDownloadCacheWebBridge.Error
            {
                get { return Error; }
            }
            float IDownloadCacheWebBridge.Progress
            {
                get { return Progress; }
            }
            float IDownloadCacheWebBridge.UploadProgress
            {
                get { return UploadProgress; }
            }
            int IDownloadCacheWebBridge.Size
            {
                get { return Size; }
            }
            int IDownloadCacheWebBridge.BytesDownloaded
            {
                get { return BytesDownloaded; }
            }
            string IDownloadCacheWebBridge.Text
            {
                get { return Text; }
            }
            byte[] IDownloadCacheWebBridge.Bytes
            {
                get { return Bytes; }
            }

            /// <summary>
            /// Builds a fresh dictionary on each read: a STATUS line with the computed code, an RFC
            /// 1123 Last-Modified when a time is set, then any extra ResponseHeaders.
            /// </summary>
            Dictionary<string, string> IDownloadCacheWebBridge.ResponseHeaders
            {
                get
                {
                    var headers = new Dictionary<string, string>();

                    // Status codes are expected in this format: HTTP/1.1 StatusCode Reason
                    var wwwStatusCode = ((IDownloadCacheWebBridge)this).StatusCode;
                    // Only the 304 line carries a reason phrase; other codes get an empty reason,
                    // for example the protocol, then 200, then nothing.
                    if(wwwStatusCode == k_304Status_NotModified)
                    {
                        headers.Add("STATUS", string.Format("{0} {1} {2}", k_ResponseHeaderProtocol, wwwStatusCode.ToString(), k_304Reason));
                    }
                    else
                    {
                        headers.Add("STATUS", string.Format("{0} {1} {2}", k_ResponseHeaderProtocol, wwwStatusCode.ToString(), string.Empty));
                    }

                    // The "r" format writes the time as an RFC 1123 string, the same form the
                    // tests use for their If-Modified-Since values.
                    if(lastModifiedTime.HasValue)
                    {
                        headers.Add("Last-Modified", lastModifiedTime.Value.ToString("r"));
                    }

                    // Extras are added after the computed headers and skipped when the key already
                    // exists, so ResponseHeaders cannot override STATUS or Last-Modified.
                    if(ResponseHeaders != null)
                    {
                        foreach(var kvp in ResponseHeaders)
                        {
                            if(!headers.ContainsKey(kvp.Key))
                            {
                                headers.Add(kvp.Key, kvp.Value);
                            }
                        }
                    }

                    return headers;
                }
            }


            /// <summary>
            /// Computed on every read from the current static state rather than stored, so it
            /// follows later changes to ForceReport304 or Last-Modified.
            /// </summary>
            int IDownloadCacheWebBridge.StatusCode
            {
                get { return CalculateStatusCode(); }
            }

            void IDownloadCacheWebBridge.Start(string url)
            {
                ((IDownloadCacheWebBridge)this).Start(url, null, null);
            }

            /// <summary>
            /// Performs no transfer: it records that a request started and keeps its headers;
            /// completion comes only from FinishWithBytes.
            /// </summary>
            void IDownloadCacheWebBridge.Start(string url, byte[] postData, Dictionary<string, string> headers)
            {
                Started = true;
                // Keeping the request headers is what lets CalculateStatusCode compare the entry's
                // If-Modified-Since with the scripted Last-Modified.
                inputHeaders = headers;
            }


            /// <summary>
            /// Clears the scripted response between requests in the 304 test and in ResetState;
            /// inputHeaders stays until the next Start replaces it.
            /// </summary>
            public static void Reset()
            {
                Url = null;
                Started = false;
                IsDone = false;
                Error = null;
                Progress = 0f;
                UploadProgress = 0f;
                Size = 0;
                BytesDownloaded = 0;
                Text = null;
                Bytes = null;

                ResponseHeaders = null;
                lastModifiedTime = null;
                ForceReport304 = false;
            }

            public static void ResetLastModifiedTime()
            {
                SetLastModifiedTime(null);
            }

            /// <summary>
            /// Nullable so ResetLastModifiedTime can drop the Last-Modified header and disable the
            /// 304 comparison.
            /// </summary>
            public static void SetLastModifiedTime(DateTime? toTime)
            {
                lastModifiedTime = toTime;
            }

            /// <summary>
            /// Marks the response finished with these bytes; called before the test yields, so the
            /// entry finds it done on its first pump.
            /// </summary>
            public static void FinishWithBytes(byte[] bytes)
            {
                IsDone = true;
                Bytes = bytes;
            }


            /// <summary>
            /// Decides between 304 and 200. A 304 needs saved request headers, a Last-Modified time
            /// and a parseable If-Modified-Since no earlier than it, or ForceReport304.
            /// </summary>
            public static int CalculateStatusCode()
            {
                bool need304Status = false;

                // Without a recorded request there are no headers to compare, so only
                // ForceReport304 can produce a 304.
                if(inputHeaders != null)
                {
                    if(lastModifiedTime.HasValue)
                    {
                        DateTime incomingModDate;
                        var dtStyle = DateTimeStyles.AssumeUniversal;

                        // Starts true and each failed check below clears it, so the 304 survives
                        // only when all three conditions hold.
                        need304Status = true;
                        if(!inputHeaders.ContainsKey(k_LMSName))
                        {
                            need304Status = false;
                        }
                        else if(!DateTime.TryParse(inputHeaders[k_LMSName], null, dtStyle, out incomingModDate))
                        {
                            need304Status = false;
                        }
                        else if(incomingModDate.ToUniversalTime() < lastModifiedTime.Value.ToUniversalTime())
                        {
                            // Both sides are brought to UTC before comparing; for example a header
                            // at cacheTime plus two days against Last-Modified plus one day is not
                            // earlier, so 304 stands.
                            need304Status = false;
                        }
                    }
                }

                // Any other outcome falls back to 200, for example a missing header, an
                // unparseable date, or a request time one day before Last-Modified.
                if(!need304Status && !ForceReport304)
                {
                    return k_200Status_OK;
                }

                return k_304Status_NotModified;
            }

        }


        #endregion // 304 Handling

        /// <summary>
        /// Exercises DownloadCacheInstructionMap options step by step with one map that is reused,
        /// so flags set in one step stay set for the next unless changed.
        /// </summary>
        [QnDTest]
        public IEnumerator DownloadCacherTests_MapTests()
        {
            string testMessage = string.Empty;
            IDownloadCacheEntry dlEntry = null;
            DownloadCacheInstructionMap dlMap = null;

            int? result_PrepCalled = null;
            int? result_PostCBCalled = null;
            int? result_PostOpStartCount = null;
            int? result_PostOpFinishCount = null;

            // Counters stay null until a callback runs, so HasValue tells whether it was called at
            // all and Value how many times.
            Action ResetTrackers = () =>
            {
                result_PrepCalled = null;
                result_PostCBCalled = null;
                result_PostOpStartCount = null;
                result_PostOpFinishCount = null;
            };



            // If we pass no options we should at least get success
            dlMap = new DownloadCacheInstructionMap();
            // A map with only a URL set should behave like a plain DownloadUrl call.
            dlMap.URL = DlURL_1_Good;

            testMessage = "1: Basic Download";
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);
            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should have a downloaded file"));



            // If we pass removeFromCacheAfterComplete then it will be gone when it's done
            testMessage = "2: Complete download, RemoveFromCacheAfterComplete";
            // Cleared first so the lookup assertion below starts from no entry.
            TestDownloadManager.DeleteCachedUrl(dlMap.URL);
            Assert.Null(TestDownloadManager.LookupUrl(dlMap.URL), string.Format("{0}: {1}", testMessage, "pre download: should have an entry to start with"));

            // With this flag the entry is expected to finish without error yet with no file path
            // or cache time left.
            dlMap.RemoveFromCacheAfterComplete = true;
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            // An empty FullFilePath after a successful download shows the file was removed once
            // the download completed.
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, ""));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // If we pass a pre-download operation, that will complete, too
            dlMap.RemoveFromCacheAfterComplete = false;

            // RemoveFromCacheAfterComplete was set false just above, so downloads in this and
            // later steps are expected to keep their files.
            testMessage = "3: Check PrepareLogic Called";
            // Called once per download with the URL, post data and headers by reference, so it can
            // change the request before it is sent.
            dlMap.PrepareDownloadLogic = (ref string url, ref byte[] postData, ref Dictionary<string,string> headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should have a downloaded file"));



            // If we pass a pre-download operation, then we can modify whatever the url is 
            testMessage = "4: Make PrepareLogic change the url";
            ResetTrackers();
            // Replaces the URL sent on the wire with the bad one while the map and entry keep the
            // good URL.
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
                // Only the request changes; the map's URL is untouched, which the assertion on
                // dlEntry.Url relies on.
                cb_url = DlURL_2_Bad;
            };
            TestDownloadManager.DeleteCachedUrl(dlMap.URL);
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            // The entry keeps reporting the map's URL even though the request went to the bad one.
            Assert.That(dlEntry.Url, Is.EqualTo(dlMap.URL), string.Format("{0}: {1}", testMessage, "prepare logic shouldnt affect interface url"));
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // Exceptions in preparations will cause failures but will call it
            testMessage = "5: Make PrepareLogic throw an exception";
            ResetTrackers();
            // Throws inside preparation to check the exception ends up as an entry error after the
            // callback has run once.
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
                throw new Exception("You should catch me");
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            // The exception is expected to surface through Error, with no file or cache time left
            // behind.
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // If pass a post download op we should get back a file just fine
            testMessage = "6: Check PostDownloadCB Called";
            ResetTrackers();
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            // Called after the download with the entry and a progress delegate; it may return an
            // operation to run next or null for none.
            dlMap.PostDownloadCB = (IDownloadCacheEntry cb_forEntry, ProgressDelegate cb_progressCB) =>
            {
                result_PostCBCalled = (result_PostCBCalled ?? 0) + 1;
                // Returning null means no follow-up operation, and the download is still expected
                // to succeed with its file kept.
                return null;
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(result_PostCBCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB"));
            Assert.That(result_PostCBCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB the correct amount of times"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should have a downloaded file"));



            // If we pass a post download op, it should run the logic too
            testMessage = "7: Check PostDownloadCB Ran";
            ResetTrackers();
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            dlMap.PostDownloadCB = (IDownloadCacheEntry cb_forEntry, ProgressDelegate cb_progressCB) =>
            {
                result_PostCBCalled = (result_PostCBCalled ?? 0) + 1;

                // Captured by the loop condition below: counter-- > 0 is true for 5, 4, 3, 2 and
                // 1, so the operation yields five times and then finishes, leaving counter at -1.
                int counter = 5;
                // The start and finish callbacks count one each, proving the returned operation
                // ran to completion before the entry reported done.
                return new SimpleOperation(BasicRunEnumerator(() => result_PostOpStartCount = (result_PostOpStartCount ?? 0) + 1,
                                                              () => counter-- > 0,
                                                              () => result_PostOpFinishCount = (result_PostOpFinishCount ?? 0) + 1));
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(result_PostCBCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB"));
            Assert.That(result_PostCBCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB the correct amount of times"));
            Assert.True(result_PostOpStartCount.HasValue, string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount"));
            // Exactly one start and one finish show the operation ran once, neither skipped nor
            // restarted.
            Assert.That(result_PostOpStartCount.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount the correct amount of times"));
            Assert.True(result_PostOpFinishCount.HasValue, string.Format("{0}: {1}", testMessage, "should have finished the post op logic result_PostOpStartCount"));
            Assert.That(result_PostOpFinishCount.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have finished the post op logic result_PostOpStartCount the correct amount of times"));
            Assert.True(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should have a downloaded file"));



            // If the post download op fails, it should still call PostDownloadCB
            testMessage = "8: Check failed PostDownloadCB";
            ResetTrackers();
            TestDownloadManager.DeleteCachedUrl(dlMap.URL);
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            dlMap.PostDownloadCB = (IDownloadCacheEntry cb_forEntry, ProgressDelegate cb_progressCB) =>
            {
                result_PostCBCalled = (result_PostCBCalled ?? 0) + 1;

                // The loop condition throws on its first call, so the start callback runs but the
                // finish callback never does.
                return new SimpleOperation(BasicRunEnumerator(() => result_PostOpStartCount = (result_PostOpStartCount ?? 0) + 1,
                                                              () => { throw new Exception("Failing in the middle of an IEnumerator"); },
                                                              () => result_PostOpFinishCount = (result_PostOpFinishCount ?? 0) + 1));
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(result_PostCBCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB"));
            Assert.That(result_PostCBCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB the correct amount of times"));
            Assert.True(result_PostOpStartCount.HasValue, string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount"));
            Assert.That(result_PostOpStartCount.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount the correct amount of times"));
            // A null finish counter proves the operation stopped at the exception.
            Assert.False(result_PostOpFinishCount.HasValue, string.Format("{0}: {1}", testMessage, "should have finished the post op logic result_PostOpStartCount"));
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            // With RemoveFromCacheIfFail still false, the downloaded file is expected to stay even
            // though the entry reports an error.
            Assert.False(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.NotNull(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
            Assert.True(File.Exists(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should have a downloaded file"));



            // If we're removing on fail, remove the file
            testMessage = "9: Check failed PostDownloadCB file is removed";
            ResetTrackers();
            TestDownloadManager.DeleteCachedUrl(dlMap.URL);
            // With this flag a failure in the post-download operation is expected to remove the
            // file and clear the cache time.
            dlMap.RemoveFromCacheIfFail = true;
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            dlMap.PostDownloadCB = (IDownloadCacheEntry cb_forEntry, ProgressDelegate cb_progressCB) =>
            {
                result_PostCBCalled = (result_PostCBCalled ?? 0) + 1;

                return new SimpleOperation(BasicRunEnumerator(() => result_PostOpStartCount = (result_PostOpStartCount ?? 0) + 1,
                                                              () => { throw new Exception("Failing in the middle of an IEnumerator"); },
                                                              () => result_PostOpFinishCount = (result_PostOpFinishCount ?? 0) + 1));
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(result_PostCBCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB"));
            Assert.That(result_PostCBCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB the correct amount of times"));
            Assert.True(result_PostOpStartCount.HasValue, string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount"));
            Assert.That(result_PostOpStartCount.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have started the post op logic result_PostOpStartCount the correct amount of times"));
            Assert.False(result_PostOpFinishCount.HasValue, string.Format("{0}: {1}", testMessage, "should have finished the post op logic result_PostOpStartCount"));
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            // Compared with step 8, the only change is RemoveFromCacheIfFail, and the file path is
            // now expected to be empty.
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));



            // If the post download factory fails, remove the file
            testMessage = "10: Check failed PostDownloadCB file is removed";
            ResetTrackers();
            TestDownloadManager.DeleteCachedUrl(dlMap.URL);
            dlMap.RemoveFromCacheIfFail = true;
            dlMap.PrepareDownloadLogic = (ref string cb_url, ref byte[] cb_postData, ref Dictionary<string, string> cb_headers) =>
            {
                result_PrepCalled = (result_PrepCalled ?? 0) + 1;
            };
            // Throws from the callback itself, before any operation is returned, to check that
            // failure path separately from a failing operation.
            dlMap.PostDownloadCB = (IDownloadCacheEntry cb_forEntry, ProgressDelegate cb_progressCB) =>
            {
                result_PostCBCalled = (result_PostCBCalled ?? 0) + 1;
                // RemoveFromCacheIfFail is still true from step 9, so the file is expected to be
                // removed here as well.
                throw new Exception("Failing in the factory function");
            };
            dlEntry = TestDownloadManager.DownloadUrl(dlMap);

            while(dlEntry.IsDone == false)
            {
                yield return false;
            }
            Assert.True(result_PrepCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic"));
            Assert.That(result_PrepCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PrepareDownloadLogic the correct amount of times"));
            Assert.True(result_PostCBCalled.HasValue, string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB"));
            Assert.That(result_PostCBCalled.Value, Is.EqualTo(1), string.Format("{0}: {1}", testMessage, "should have called PostDownloadCB the correct amount of times"));
            Assert.False(string.IsNullOrEmpty(dlEntry.Error), string.Format("{0}: {1}", testMessage, "should have an error"));
            Assert.True(string.IsNullOrEmpty(dlEntry.FullFilePath), string.Format("{0}: {1}", testMessage, "should not have FullFilePath"));
            Assert.Null(dlEntry.CacheTime, string.Format("{0}: {1}", testMessage, "should have CacheTime"));
        }

        #endregion // Tests
        #region Logic

        /// <summary>
        /// Small coroutine body: runs startCB once, yields for as long as canLoopCB returns true,
        /// then runs endCB. Null callbacks are skipped, and a null loop check means no yields.
        /// </summary>
        private IEnumerator BasicRunEnumerator(Action startCB, Func<bool> canLoopCB, Action endCB)
        {
            if(startCB != null)
            {
                startCB();
            }

            // canLoopCB is called again before each further yield, so an exception thrown in it
            // ends the enumerator before endCB.
            while(canLoopCB != null && canLoopCB())
            {
                yield return false;
            }

            if(endCB != null)
            {
                endCB();
            }
        }

       #endregion // Logic
        #region Events

        void RegisterListeners()
        {
        }

        void UnregisterListeners()
        {
          
        }

        #endregion // Events
        #region Tester State

        /// <summary>
        /// Tears the fixture back to a clean state: known URLs deleted, cache emptied and its
        /// GameObject destroyed, default resolver restored, mock reset and scratch file removed.
        /// </summary>
        void ResetState()
        {
            // This has to come before the manager is nulled below, because it deletes through
            // cachedDownloadManager.
            DeleteKeys();

            if(fileCacher != null)
            {
                fileCacher.RemoveAllEntries();
                // Nulling the field makes the next TestDownloadManager access build a new manager,
                // GameObject and pump coroutine.
                cachedDownloadManager = null;
                // DestroyImmediate removes the object at once, which also stops the pump coroutine
                // it hosts.
                GameObject.DestroyImmediate(fileCacher.gameObject);
            }

            // Replaces whatever resolver a test installed, such as the MockWWWBridge one from the
            // 304 test, so later tests do not get the mock.
            DownloadCacheEntry.ResetWebBridgeResolver();
            DownloadCacheEntry.SetWebBridgeResolver(DownloadCacheEntry.ResolverForRemoteUrls<UniWebBridge>());
            MockWWWBridge.Reset();

            // The 304 test writes this file into the data folder, so it is removed here to keep
            // runs repeatable.
            if(File.Exists(Path_304Test))
            {
                File.Delete(Path_304Test);
            }
        }

        /// <summary>
        /// Deletes the fixed test URLs through the manager, and does nothing when no manager was
        /// built since the last reset.
        /// </summary>
        void DeleteKeys()
        {
            if(cachedDownloadManager != null)
            {
                cachedDownloadManager.DeleteCachedUrl(DlURL_1_Good);
                cachedDownloadManager.DeleteCachedUrl(DlURL_2_Bad);
                cachedDownloadManager.DeleteCachedUrl(DlURL_304Test);
            }
        }

        /// <summary>
        /// Runs for as long as the hosting GameObject exists, giving the manager one PumpOperations
        /// call per frame so entries can advance.
        /// </summary>
        private IEnumerator PumpDownloadManager()
        {
            while(true)
            {
                if(cachedDownloadManager != null)
                {
                    // Every entry only makes progress inside this call, which is why each test has
                    // to yield until IsDone becomes true.
                    cachedDownloadManager.PumpOperations();
                    yield return false;
                }
            }
        }

        #endregion // Tester State
    }
}
