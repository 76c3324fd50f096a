/*
 * Unity test fixture for FileCacheEntry and FileCacheDB. Each test starts and ends with the export
 * file deleted. The main test builds entries against a db in the temporary cache folder and drives
 * them to completion by hand with MoveNext. After each step it checks the ids in the db, what
 * FindEntry returns for both keys, and whether the export file still exists. The steps run in
 * order and share state: success, re-caching the same key, cancelling halfway, and a set of
 * invalid arguments that must fail without changing the db.
 */
using System;
using System.IO;
using System.Collections;
using eldalio.Operations;
using eldalio.Tests;
using UnityEngine;

using NUnit.Framework;

namespace Zenvoro.Content.Cache {

	[QnDTestFixture]
	public class FileCacheEntryTests {


		#region ---- Constants ------

		/// <summary>
		/// Source fixtures live under Application.dataPath, so they ship inside the project; the
		/// cache tests assume the file at Filepath_1_Good exists there.
		/// </summary>
		private string DataFileDirectory {
			get {
				return string.Format("{0}/{1}", Application.dataPath, "Tests/Zenvoro/Data/I/FC");
			}
		}

		private string Filepath_1_Good {
			get {
				return DataFileDirectory+"/a.rubbish";
			}
		}


		/// <summary>
		/// A path that must not exist; FileCacheEntryTests_FilepathValidity asserts its absence.
		/// </summary>
		private string Filepath_1_Invalid {
			get {
				return DataFileDirectory+"/idontexist.rubbish";
			}
		}

		/// <summary>
		/// The file the entries under test write to, in Unity's temporary cache folder; RemoveData
		/// deletes it around every test, and the cache tests expect it to be gone again once an
		/// entry finishes or is cancelled.
		/// </summary>
		private string Filepath_Export {
			get {
				return Application.temporaryCachePath+"/tmppath.rubbish";
			}
		}


		private string Key_1 {
			get {
				return "TESTKEY.1";
			}
		}
		
		private string Key_2 {
			get {
				return "TESTKEY.2";
			}
		}

		#endregion

		#region ---- Paths ------

		/// <summary>
		/// Guards the file-system preconditions of the cache test: the good source is present,
		/// while the missing one and the export file are absent.
		/// </summary>
		[QnDTest]
		public void FileCacheEntryTests_FilepathValidity() {
			Action<bool,string> assertExists = delegate(bool cb_shouldExist, string cb_path) {
				if(cb_shouldExist) {
					Assert.True( File.Exists(cb_path), "expected file at: "+cb_path );
				} else {
					Assert.False( File.Exists(cb_path), "expected file at: "+cb_path );
				}
			};
			assertExists(true, Filepath_1_Good);
			assertExists(false, Filepath_1_Invalid);
			assertExists(false, Filepath_Export);
		}


		#endregion

		#region ---- Init ------

		/// <summary>
		/// Listeners are registered before leftover export data is removed, and teardown
		/// unregisters before removing, so each test sees no export file.
		/// </summary>
		[QnDSetup]
		public void InitTester () {
			RegisterListeners();
			RemoveData();
		}

		[QnDTearDown]
		public void WindUpTester () {
			UnregisterListeners();
			RemoveData();
		}

		#endregion


		#region ---- Cache Tests ------

		private void RegisterListeners () {
		}
		private void UnregisterListeners () {
		}

		/// <summary>
		/// Only the export file is removed here; db contents are cleared inside the cache test
		/// itself with RemoveAll.
		/// </summary>
		private void RemoveData () {
			if( File.Exists(Filepath_Export) ) {
				File.Delete(Filepath_Export);
			}
		}

		#endregion

		/// <summary>
		/// Shared check for the export and source paths, with the step prefix put before the
		/// message so a failure names its step.
		/// </summary>
		private void AssertFileExists(string cb_path, bool cb_shouldExist, string cb_msgPrefix) {
			if(cb_shouldExist) {
				Assert.True( File.Exists(cb_path), cb_msgPrefix+"expected file at: "+cb_path );
			} else {
				Assert.False( File.Exists(cb_path), cb_msgPrefix+"expected file at: "+cb_path );
			}
		}

		/// <summary>
		/// Declared as an iterator, so nothing in the body runs until the test runner enumerates
		/// it; the single yield break at the end means it all runs in one step.
		/// </summary>
		[QnDTest]
		public IEnumerator FileCacheEntryTests_CacheTests () {
			FileCacheEntry testEntry = null;
			string msgPrefix;
			DateTime? expectedTime_1=null;
			DateTime? expectedTime_2=null;

			IFileCacheEntry val_1 = null;
			IFileCacheEntry val_2 = null;

			// Uses the same folder that FileCacheManagerTests gives its manager as storage, so
			// both fixtures clear it before use.
			FileCacheDB db = new FileCacheDB( Application.temporaryCachePath+"/Tests/Cache" );


			int completedCount = 0;

			// A null expectation counts as "no ids". The lengths must match and each expected id
			// must occur exactly once; with distinct expected ids this means the db holds exactly
			// that set.
			Action<string[],string> assertFoundIDs = delegate( string[] cb_ExpectedIDs, string cb_prefixMsg ) {
				if(cb_ExpectedIDs == null) {
					cb_ExpectedIDs = new string[0];
				}
				string[] foundIDs = db.GetIDs();

				Assert.NotNull( foundIDs, cb_prefixMsg+"db should always return a non-null value" );
				Assert.That( foundIDs.Length, Is.EqualTo(cb_ExpectedIDs.Length), cb_prefixMsg+"should have found the right amount of ids" );
				for(int i=0,n; i<cb_ExpectedIDs.Length; i++) {
					n = System.Linq.Enumerable.Count<string>(foundIDs, delegate(string id) {
						return cb_ExpectedIDs[i]==id;
					});
					Assert.That( n, Is.EqualTo(1), cb_prefixMsg+"should have found one id for: "+cb_ExpectedIDs[i] );
				}
			};
			Action assignVals = delegate() {
				val_1 = db.FindEntry(Key_1);
				val_2 = db.FindEntry(Key_2);
			};
			// Subscribes before driving, so the finish event is counted, then steps the entry
			// until IsDone. Success is judged by an empty Error: shouldPass true needs no error,
			// and false needs one. Exactly one finish event is required either way.
			Action<FileCacheEntry,bool,string> performCacheEntry = delegate(FileCacheEntry cb_entry, bool cb_shouldPass, string cb_msgPrefix) {
				int cb_finishedCount = 0;
				cb_entry.OperationFinishedEvent += delegate(IFileCacheEntry completedOp) {
					cb_finishedCount++;
				};
				while( cb_entry.IsDone == false ) {
					cb_entry.MoveNext();
				}
				if(cb_shouldPass != string.IsNullOrEmpty(cb_entry.Error)) {
					throw new Exception(cb_msgPrefix+"entry expected to succeed: "+cb_shouldPass+"\nError: '"+cb_entry.Error+"'");
				}
				Assert.That(cb_finishedCount, Is.EqualTo(1), cb_msgPrefix+"should have received completed event");
			};
			// Null on one side must match null on the other; otherwise Key, FullFilePath and
			// CacheTime must agree between what the db returns and the entry that wrote it.
			Action<IFileCacheEntry,IFileCacheEntry,string> assertEntriesMatch = delegate(IFileCacheEntry cb_entryA, IFileCacheEntry cb_entryB, string cb_msgPrefix) {

				Assert.That( cb_entryA==null, Is.EqualTo(cb_entryB==null), cb_msgPrefix+"should match null state" );
				if(cb_entryA==null) {
					return;
				}

				Assert.That( cb_entryA.Key, Is.EqualTo(cb_entryB.Key), cb_msgPrefix+"Key" );
				Assert.That( cb_entryA.FullFilePath, Is.EqualTo(cb_entryB.FullFilePath), cb_msgPrefix+"FullFilePath" );
				Assert.That( cb_entryA.CacheTime, Is.EqualTo(cb_entryB.CacheTime.Value), cb_msgPrefix+"CacheTime" );
			};
			// Counts finish events into the outer completedCount, which Test4 resets before use.
			ICompletionCheckerDelegate<IFileCacheEntry> handleOpFinished = delegate(IFileCacheEntry completedOp) {
				completedCount++;
			};


			// Clears entries left by earlier runs so Test1 can expect an empty db.
			db.RemoveAll();


			msgPrefix="Test1: ";
			assertFoundIDs(null,msgPrefix);
			assignVals();

			Assert.Null( val_1, msgPrefix+"should have val_1" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );



			msgPrefix="Test2: ";

			// Fixed UTC time; later steps move it by a day and a year so each write is told apart
			// by CacheTime.
			expectedTime_1 = new System.DateTime(2014, 11, 22, 2, 30, 0, System.DateTimeKind.Utc);
			testEntry = new FileCacheEntry( Key_1, db, Filepath_Export, expectedTime_1.Value, Filepath_1_Good, true );

			// A successful run must store Key_1 and leave no file at the export path, while the
			// entry's FullFilePath points to an existing file.
			performCacheEntry(testEntry, true, msgPrefix+"cache key_1: ");

			AssertFileExists( Filepath_Export, false, msgPrefix+"cache key_1: " );

			assertFoundIDs(new string[] { Key_1 },msgPrefix);
			assignVals();
			Assert.NotNull( val_1, msgPrefix+"should have val_1" );
			Assert.True( val_1.CacheTime.HasValue, msgPrefix+"should have val_1.CacheTime" );
			Assert.That( val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix+"val_1.CacheTime" );
			Assert.False( string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath has value" );
			Assert.True( File.Exists(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath exists" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );

			assertEntriesMatch( val_1, testEntry, msgPrefix+"value comparison val_1: " );




			msgPrefix="Test3: ";

			// Re-caching Key_1 one day later must replace the stored time and still leave exactly
			// one id.
			expectedTime_1=expectedTime_1.Value.AddDays(1);
			testEntry = new FileCacheEntry( Key_1, db, Filepath_Export, expectedTime_1.Value, Filepath_1_Good, true );
			
			performCacheEntry(testEntry, true, msgPrefix+"cache key_1: ");

			AssertFileExists( Filepath_Export, false, msgPrefix+"cache key_1: " );

			assertFoundIDs(new string[] { Key_1 },msgPrefix);
			assignVals();
			Assert.NotNull( val_1, msgPrefix+"should have val_1" );
			Assert.True( val_1.CacheTime.HasValue, msgPrefix+"should have val_1.CacheTime" );
			Assert.That( val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix+"val_1.CacheTime" );
			Assert.False( string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath has value" );
			Assert.True( File.Exists(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath exists" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );

			assertEntriesMatch( val_1, testEntry, msgPrefix+"value comparison val_1: " );



			msgPrefix="Test4: ";

			// Key_2 gets a time one year after the current Key_1 time; it is never meant to be
			// stored, because the entry is cancelled partway.
			expectedTime_2=expectedTime_1.Value.AddYears(1);
			testEntry = new FileCacheEntry( Key_2, db, Filepath_Export, expectedTime_2.Value, Filepath_1_Good, true );
			completedCount = 0;

			testEntry.OperationFinishedEvent += handleOpFinished;

			Assert.False( testEntry.Cancelled, msgPrefix+"cache key_2: initially:  cancelled" );
			Assert.False( testEntry.IsDone, msgPrefix+"cache key_2: initially:  isDone" );

			// Steps only until the export file appears, so the entry is caught mid-operation;
			// reaching IsDone here means it finished or failed before cancelling could be tested.
			while( !File.Exists(Filepath_Export) && !testEntry.IsDone ) {
				testEntry.MoveNext();
			}

			Assert.False( testEntry.IsDone, msgPrefix+"cache key_2: during:  isDone - this should not be reached. Error?: "+testEntry.Error );

			Assert.False( testEntry.Cancelled, msgPrefix+"cache key_2: during:  cancelled");

			// After cancelling, the entry must report Cancelled and IsDone, have removed the
			// export file, and have fired the finish event once.
			testEntry.Cancel();

			Assert.True( testEntry.Cancelled, msgPrefix+"cache key_2: post:  cancelled" );
			Assert.True( testEntry.IsDone, msgPrefix+"cache key_2: post:  isDone" );
			AssertFileExists( Filepath_Export, false, msgPrefix+"cache key_2: post: " );
			Assert.That( completedCount, Is.EqualTo(1), msgPrefix+"cache key_2: post:  received completed event" );

			// The cancelled Key_2 must leave the db unchanged: Key_1 keeps its Test3 time and
			// file.
			assertFoundIDs(new string[] { Key_1 },msgPrefix);
			assignVals();
			Assert.NotNull( val_1, msgPrefix+"should have val_1" );
			Assert.True( val_1.CacheTime.HasValue, msgPrefix+"should have val_1.CacheTime" );
			Assert.That( val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix+"val_1.CacheTime" );
			Assert.False( string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath has value" );
			Assert.True( File.Exists(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath exists" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );




			msgPrefix="TestX: ";

			// Cleared first so the final check can expect an empty db after every invalid entry
			// below.
			db.RemoveAll();


			// Each invalid argument (a null key, db or export path) must produce an Error and
			// leave no export file.
			testEntry = new FileCacheEntry( null, db, Filepath_Export, expectedTime_1.Value, Filepath_1_Good, true );
			performCacheEntry(testEntry, false, msgPrefix+"null id: ");
			AssertFileExists( Filepath_Export, false, msgPrefix+"null id: " );


			testEntry = new FileCacheEntry( Key_1, null, Filepath_Export, expectedTime_1.Value, Filepath_1_Good, true );
			performCacheEntry(testEntry, false, msgPrefix+"null db: ");
			AssertFileExists( Filepath_Export, false, msgPrefix+"null db: " );


			testEntry = new FileCacheEntry( Key_1, db, null, expectedTime_1.Value, Filepath_1_Good, true );
			performCacheEntry(testEntry, false, msgPrefix+"null export path: ");
			AssertFileExists( Filepath_Export, false, msgPrefix+"null export path: " );




			// Export and source are the same file; the entry must fail and the source fixture must
			// still exist afterwards.
			testEntry = new FileCacheEntry( Key_1, db, Filepath_1_Good, expectedTime_1.Value, Filepath_1_Good, true );
			performCacheEntry(testEntry, false, msgPrefix+"identical import & export paths: ");
			AssertFileExists( Filepath_1_Good, true, msgPrefix+"identical import & export paths: " );



			// None of the failed entries may have added an id.
			assertFoundIDs(null,msgPrefix);
			assignVals();
			Assert.Null( val_1, msgPrefix+"should have val_1" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );

			yield break;
		}

	}
}
