/*
 * Exercises a file-backed cache index rooted under Unity's temporary cache folder, using a fixture
 * file under the project data folder as the content to cache. A quick test first checks that the
 * fixture file exists and that its deliberately missing sibling does not. The main test then
 * drives one FileCacheDB through eleven stages: save, look up, remove and clear, in an order where
 * each stage starts from the state the previous one left behind. Stages check the ID list, the
 * stored UTC times and the files on disk together, so a failure message's prefix tells which stage
 * broke.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;       //required for Application.data/temporaryCachePath refs
using eldalio.Tests;      //QnDTestFixture

namespace Zenvoro.Content.Cache
{
  /// <summary>
  /// The setup and teardown methods marked below run around every test, so each test starts and
  /// ends with RemoveData having been called.
  /// </summary>
  [QnDTestFixtureAttribute]
  public class FileCacheDBTests
  {
    public FileCacheDBTests()
    {
    }


    /// <summary>
    /// Fixture files are read from inside the project's data folder, not the cache folder the
    /// database writes to.
    /// </summary>
    private string DataFileDirectory { get {return String.Format("{0}/{1}", Application.dataPath, "Tests/Zenvoro/Data/I/FC"); } }
    /// <summary>
    /// Points at a fixture file that must exist; every successful save in the cache test uses it as
    /// its source.
    /// </summary>
    private string Filepath_1_Good {get { return DataFileDirectory + "/a.rubbish"; } }
    /// <summary>
    /// Points at a file that must not exist; Test8 uses it to make a save fail.
    /// </summary>
    private string Filepath_1_Invalid {get { return DataFileDirectory + "/idontexist.rubbish"; } }
    private string Key_1 { get { return "TESTKEY.1"; } }
    private string Key_2 { get { return "TESTKEY.2"; } }
    private string Key_LongUrl { get {
      return @"http://app.example/apps/loading_page?api_token=YOUR_API_TOKEN&at=1422591030&d=00000000-0000-0000-0000-000000000000&platform=android&sd=HTC+HTC_PN071&so=Android+OS+4.4.2+%2F+API-19+%28KOT49H%2F306709.1%29&vb=3"; } }
    /// <summary>
    /// Builds a 1200-character key from 60 copies of a 20-character block.
    /// </summary>
    private string Key_EdgeCase_Long1 {get { return CreateLongString("<myreallylongstring>", 60); } }
    /// <summary>
    /// Same as Key_EdgeCase_Long1 except for the last character, so the two keys share their first
    /// 1199 characters.
    /// </summary>
    private string Key_EdgeCase_Long2 { get {
        string result = Key_EdgeCase_Long1;
        result = result.Substring(0, result.Length - 1) + "!";
        return result;
      } }
    /// <summary>
    /// Also differs from Key_EdgeCase_Long1 only in its last character; Test11 never saves it and
    /// expects lookups for it to find nothing.
    /// </summary>
    private string Key_EdgeCase_Long3 { get {
        string result = Key_EdgeCase_Long1;
        result = result.Substring(0, result.Length - 1) + "3";
        return result;
      } }
    

    //============================================================================
    #region Session setup methods
    //============================================================================

    [QnDSetupAttribute]//To be run every time before each test..
    public void InitTester()
    {
      // Listeners are registered before leftover data is removed; teardown below mirrors the same
      // two steps.
      RegisterListeners();
      RemoveData();
    }

    //============================================================================

    [QnDTearDownAttribute]//To be run every time after each test..
    public void WindUpTester()
    {
      UnregisterListeners();
      RemoveData();
    }

    //============================================================================
    #endregion
    //============================================================================


    #region Quick Basics Test

    //============================================================================

    [QnDTestAttribute]
    public void FileCacheDBTests_FilepathValidity()
    {
      // Both calls pass a file-system path straight to File.Exists, so the check depends on the
      // fixture files being present in the project.
      var aAssertExists = new Action<bool, string>((cb_shouldExist, cb_path) => {
        if(cb_shouldExist)
          Assert.True(File.Exists(cb_path), "expected file at: " + cb_path);
        else
          Assert.False(File.Exists(cb_path), "expected file at: " + cb_path);
      });

      aAssertExists(true, Filepath_1_Good);
      aAssertExists(false, Filepath_1_Invalid);
    }

    #endregion


    #region FileCacheDB normal tests

    //============================================================================

    [QnDTestAttribute]
    public IEnumerator FileCacheDBTests_CacheTests()
    {
      //set up the context for the tests..
      string msgPrefix = null;
      // The expected times are nullable so later stages can reassign them and pass them through
      // either a cast or .Value.
      DateTime? expectedTime_1 = null;
      DateTime? expectedTime_2 = null;
      IFileCacheEntry val_1 = null;
      IFileCacheEntry val_2 = null;
      // Only Test11 uses val_3, for a key that is never saved.
      IFileCacheEntry val_3 = null;
      // Each run writes under the temporary cache path, so RemoveAll below clears whatever an
      // earlier run left there.
      var db = new FileCacheDB(Application.temporaryCachePath + "/Tests/Cache");

      // Passing null means no IDs are expected. The length check plus the exactly-once count per
      // expected ID makes the stored ID list match the expected list as a set, provided the
      // expected list has no duplicates.
      Action<string[], string> assertFoundIDs = new Action<string[], string>((cb_ExpectedIDs, cb_prefixMsg) => {
        if(cb_ExpectedIDs == null)
          cb_ExpectedIDs = new string[0] {};

        var result = db.GetIDs();

        Assert.NotNull(result, cb_prefixMsg + "db should always return a non-null value");
        Assert.That(result.Length, Is.EqualTo(cb_ExpectedIDs.Length), cb_prefixMsg + "should have found the right amount of ids");

        for(int i = 0; i < cb_ExpectedIDs.Length; i++) {
          // The inner lambda captures i but runs at once inside Count, so it always sees the
          // current index.
          var countFound = result.Count((id) => cb_ExpectedIDs[i] == id);
          Assert.That(countFound, Is.EqualTo(1), cb_prefixMsg + "should have found one id for: " + cb_ExpectedIDs[i]);
        }
      });

      // Reloads both entries from the database, so each stage checks current state rather than
      // objects fetched in an earlier stage.
      Action assignVals = new Action(() => {
        val_1 = db.FindEntry(Key_1);
        val_2 = db.FindEntry(Key_2);
      });

      // Wraps any delete failure in a new exception carrying the stage prefix, the path and the
      // original message.
      Action<string, string> attemptFileDelete = new Action<string,string>((cb_filepath, cb_msgPrefix) => {
        try {
          File.Delete(cb_filepath);
        } catch(Exception e) {
          throw (new Exception(cb_msgPrefix + "failed to delete file at: " + cb_filepath+ "\nEx: " + e.Message));
        }
      });

      //remove any previous saved files obviously..
      db.RemoveAll();


      //-----------------------------------------

      msgPrefix = "Test1: ";

      // On an emptied database, GetIDs must still return a non-null, zero-length array, and
      // lookups must return null.
      assertFoundIDs(null, msgPrefix);
      assignVals();
      Assert.Null(val_1, msgPrefix + "should have val_1");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      //-----------------------------------------

      msgPrefix = "Test2: ";
      expectedTime_1 = new DateTime(2014, 11, 22, 2, 30, 0, DateTimeKind.Utc);

      // Saving a key with an existing source file must report success, and the entry must carry
      // back the exact UTC time given.
      Assert.True(db.SaveID(Key_1, true, Filepath_1_Good, (DateTime)expectedTime_1), msgPrefix + "save key_1");

      assertFoundIDs(new string[1] { Key_1 }, msgPrefix);
      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      //-----------------------------------------

      msgPrefix = "Test3: ";

      // Removing an existing key reports true and takes it out of both GetIDs and FindEntry.
      Assert.True(db.RemoveID(Key_1), msgPrefix + "remove key_1");

      assertFoundIDs(null, msgPrefix);
      assignVals();
      Assert.Null(val_1, msgPrefix + "should have val_1");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      //-----------------------------------------

      msgPrefix = "Test4: ";
      // A time 15 seconds later than Test2's, so a stale value left behind by the earlier save
      // would fail the comparison.
      expectedTime_1 = new DateTime(2014, 11, 22, 2, 30, 15, DateTimeKind.Utc);

      Assert.True(db.SaveID(Key_1, true, Filepath_1_Good, (DateTime)expectedTime_1), msgPrefix + "save key_1");

      assertFoundIDs(new string[1] { Key_1 }, msgPrefix);
      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      //-----------------------------------------

      msgPrefix = "Test5: ";
      expectedTime_2 = new DateTime(2014, 11, 22, 2, 30, 45, DateTimeKind.Utc);

      // The second key uses the same source file as the first; both entries must exist side by
      // side with their own times.
      Assert.True(db.SaveID(Key_2, true, Filepath_1_Good, (DateTime)expectedTime_2), msgPrefix + "save key_2");

      assertFoundIDs(new string[2] { Key_1, Key_2 }, msgPrefix);
      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.NotNull(val_2, msgPrefix + "should have val_2");
      Assert.True(val_2.CacheTime.HasValue, msgPrefix + "should have val_2.CacheTime");
      Assert.That(val_2.CacheTime.Value, Is.EqualTo(expectedTime_2.Value), msgPrefix + "val_2.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath has value");
      Assert.True(File.Exists(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath exists");

      //-----------------------------------------

      msgPrefix = "Test6: ";

      // RemoveAll must clear every key at once, not just the last one saved.
      db.RemoveAll();

      assertFoundIDs(null, msgPrefix);
      assignVals();
      Assert.Null(val_1, msgPrefix + "should have val_1");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      //-----------------------------------------

      msgPrefix = "Test7: ";

      // Re-saving after RemoveAll must work, and the two calls show the cast and .Value forms are
      // interchangeable.
      Assert.True(db.SaveID(Key_1, true, Filepath_1_Good, (DateTime)expectedTime_1), msgPrefix + "save key_1");
      Assert.True(db.SaveID(Key_2, true, Filepath_1_Good, expectedTime_2.Value), msgPrefix + "save key_2");

      assertFoundIDs(new string[2] { Key_1, Key_2 }, msgPrefix);
      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.NotNull(val_2, msgPrefix + "should have val_2");
      Assert.True(val_2.CacheTime.HasValue, msgPrefix + "should have val_2.CacheTime");
      Assert.That(val_2.CacheTime.Value, Is.EqualTo(expectedTime_2.Value), msgPrefix + "val_2.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath has value");
      Assert.True(File.Exists(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath exists");

      //-----------------------------------------

      msgPrefix = "Test8: ";

      // The save gets a missing source file and a time one day later. It must return false and
      // leave Key_1's earlier time and file untouched.
      Assert.False(db.SaveID(Key_1, true, Filepath_1_Invalid, expectedTime_1.Value.AddDays(1)), msgPrefix + "save key_1");

      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.NotNull(val_2, msgPrefix + "should have val_2");
      Assert.True(val_2.CacheTime.HasValue, msgPrefix + "should have val_2.CacheTime");
      Assert.That(val_2.CacheTime.Value, Is.EqualTo(expectedTime_2.Value), msgPrefix + "val_2.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath has value");
      Assert.True(File.Exists(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath exists");

      //-----------------------------------------

      msgPrefix = "Tes19: ";

      // Deletes Key_2's stored file behind the database's back. Key_1 was saved from the same
      // source and its file must still exist afterwards, so the test relies on each entry having
      // its own FullFilePath.
      attemptFileDelete(val_2.FullFilePath, msgPrefix);

      // The database is expected to drop an entry whose file has gone, from both GetIDs and
      // FindEntry.
      assertFoundIDs(new string[1] { Key_1 }, msgPrefix);//we'll just keep key_1 for thesake of the test cases..
      assignVals();
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.Null(val_2, msgPrefix + "should have val_2");
      // Clears the database so the long-key stages start empty.
      db.RemoveAll();

      //--------------------


      //-----------------------------------------

      msgPrefix = "Test10: (LongUrl): ";
      // Set to the same UTC time as expectedTime_2 from Test5, so saving with expectedTime_2 below
      // and comparing with expectedTime_1 gives equal values.
      expectedTime_1 = new DateTime(2014, 11, 22, 2, 30, 45, DateTimeKind.Utc);
      // Checks that a long URL with a query string works as a key, which a file-system-based store
      // must handle.
      Assert.True(db.SaveID(Key_LongUrl, true, Filepath_1_Good, (DateTime)expectedTime_2), msgPrefix + "save Key_LongUrl");

      assertFoundIDs(new string[1] { Key_LongUrl }, msgPrefix);
      // Looked up directly because assignVals would fetch Key_1 instead. val_2 is still null from
      // Test9's reload, so the later null check holds.
      val_1 = db.FindEntry(Key_LongUrl);
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.Null(val_2, msgPrefix + "should have val_2");

      db.RemoveAll();


      //-----------------------------------------

      msgPrefix = "Test11: (2 Long IDs): ";
      expectedTime_1 = new DateTime(2014, 11, 22, 2, 30, 45, DateTimeKind.Utc);
      // Two days apart, so the test can tell which of the two long-key entries each lookup
      // returned.
      expectedTime_2 = expectedTime_1.Value.AddDays(2);

      // Saves two 1200-character keys that share everything but the last character; both saves
      // must succeed and stay separate entries.
      Assert.True(db.SaveID(Key_EdgeCase_Long1, true, Filepath_1_Good, (DateTime)expectedTime_1), msgPrefix + "save Key_EdgeCase_Long1");
      Assert.True(db.SaveID(Key_EdgeCase_Long2, true, Filepath_1_Good, expectedTime_2.Value), msgPrefix + "save Key_EdgeCase_Long2");

      assertFoundIDs(new string[2] { Key_EdgeCase_Long1, Key_EdgeCase_Long2 }, msgPrefix);
      val_1 = db.FindEntry(Key_EdgeCase_Long1);
      val_2 = db.FindEntry(Key_EdgeCase_Long2);
      // Key_EdgeCase_Long3 also shares those 1199 characters but was never saved; it must not
      // match either stored key.
      val_3 = db.FindEntry(Key_EdgeCase_Long3);
      Assert.NotNull(val_1, msgPrefix + "should have val_1");
      Assert.True(val_1.CacheTime.HasValue, msgPrefix + "should have val_1.CacheTime");
      Assert.That(val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix + "val_1.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath has value");
      Assert.True(File.Exists(val_1.FullFilePath), msgPrefix + "val_1.FullFilePath exists");
      Assert.NotNull(val_2, msgPrefix + "should have val_2");
      Assert.True(val_2.CacheTime.HasValue, msgPrefix + "should have val_2.CacheTime");
      Assert.That(val_2.CacheTime.Value, Is.EqualTo(expectedTime_2.Value), msgPrefix + "val_2.CacheTime");
      Assert.False(string.IsNullOrEmpty(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath has value");
      Assert.True(File.Exists(val_2.FullFilePath), msgPrefix + "val_2.FullFilePath exists");
      Assert.Null(val_3, msgPrefix + "should have val_3");

      // The narrower lookups must also return null, not a neighbouring entry, for a key that
      // differs from stored keys only at its end.
      Assert.Null(db.GetCacheTimeUTC(Key_EdgeCase_Long3), msgPrefix + "null cachetime for Key_EdgeCase_Long3");
      Assert.Null(db.FindFilepath(Key_EdgeCase_Long3), msgPrefix + "null filepath for Key_EdgeCase_Long3");

      // Nothing is yielded earlier, so the whole test body runs on the first MoveNext of the
      // returned enumerator.
      yield break;
    }

    //============================================================================
    #endregion
    //============================================================================


    #region Private Helpers
    //============================================================================

    private void RegisterListeners()
    {
    }

    //============================================================================

    private void UnregisterListeners()
    {
    }

    //============================================================================

    private void RemoveData()
    {
    }

    //============================================================================

    private string CreateLongString(string initial, int repeat)
    {
      // A repeat count of zero or less skips the loop and returns an empty string.
      string result = string.Empty;
      // Each pass appends one copy of initial, so the length is initial.Length times repeat; for
      // the 20-character block and 60 passes that is 1200.
      for(int i = 0; i < repeat; i++)
        result += initial;
      return result;
    }

    //============================================================================
    #endregion
    //============================================================================
  }
}
