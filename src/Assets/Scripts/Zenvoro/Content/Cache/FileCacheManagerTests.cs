/*
 * Unity test fixture for FileCacheManagerBehaviour, the component that caches files by key in a
 * storage folder. Setup and teardown find any such component in the scene, clear its entries and
 * destroy its GameObject. The main test then creates a fresh one and works through its calls in
 * order, sharing state between steps: empty, Cache, re-Cache, RemoveEntry, Cache again. It ends by
 * deleting the cached file on disk. Each Cache result is checked right after the call, with no
 * yield in between.
 */
using System;
using System.IO;
using System.Collections;
using eldalio.Tests;
using UnityEngine;

using NUnit.Framework;

namespace Zenvoro.Content.Cache {

	[QnDTestFixture]
	public class FileCacheManagerTests {

		public FileCacheManagerTests () {
		}


		#region ---- Private Methods ------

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
		/// The same folder FileCacheEntryTests uses for its FileCacheDB, so leftovers from either
		/// fixture are cleared with RemoveAllEntries before use.
		/// </summary>
		private string Export_Directory {
			get {
				return string.Format("{0}/{1}", Application.temporaryCachePath, "Tests/Cache");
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

		#region ---- Setup/TearDown ------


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


		#region ---- Paths ------

		/// <summary>
		/// Confirms the source fixture is present before the cache test depends on it.
		/// </summary>
		[QnDTest]
		public void FileCacheManagerTests_FilepathValidity () {
			string testID = "0: Valid Filepaths";
			Assert.That(File.Exists(Filepath_1_Good), Is.EqualTo(true), string.Format("Test:{0}: {1}", testID, "a") );
		}
		
		
		#endregion

		#region ---- Cache Tests ------

		private void RegisterListeners () {
		}
		private void UnregisterListeners () {
		}
		
		/// <summary>
		/// Entries are removed while the component still exists; only then is its GameObject
		/// destroyed. DestroyImmediate is used so the component is gone before the next test's
		/// FindObjectOfType check.
		/// </summary>
		private void RemoveData () {
			FileCacheManagerBehaviour fileCacher = GameObject.FindObjectOfType<FileCacheManagerBehaviour>();
			if(fileCacher != null) {
				fileCacher.RemoveAllEntries();
				GameObject.DestroyImmediate( fileCacher.gameObject );
			}
		}
		
		#endregion


		/// <summary>
		/// An iterator: the body runs when the runner enumerates it, all in one step, ending at
		/// yield break.
		/// </summary>
		[QnDTest]
		public IEnumerator FileCacheManagerTests_CacheTests () {
			FileCacheManagerBehaviour fileCacher = null;
			IFileCacheEntry testEntry = null;
			string msgPrefix;
			DateTime? expectedTime_1=null;
			
			IFileCacheEntry val_1 = null;
			IFileCacheEntry val_2 = null;


			// Same check as in FileCacheEntryTests, but reads keys through the manager's
			// GetAllKeys; null means no keys expected.
			Action<string[],string> assertFoundIDs = delegate( string[] cb_ExpectedIDs, string cb_prefixMsg ) {
				if(cb_ExpectedIDs == null) {
					cb_ExpectedIDs = new string[0];
				}
				string[] foundIDs = fileCacher.GetAllKeys();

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
				val_1 = fileCacher.GetEntry(Key_1);
				val_2 = fileCacher.GetEntry(Key_2);
			};
			Action<IFileCacheEntry,IFileCacheEntry,string> assertEntriesMatch = delegate(IFileCacheEntry cb_entryA, IFileCacheEntry cb_entryB, string cb_msgPrefix) {
				
				Assert.That( cb_entryA==null, Is.EqualTo(cb_entryB==null), cb_msgPrefix+"should match null state" );
				if(cb_entryA==null) {
					return;
				}
				
				Assert.That( cb_entryA.Key, Is.EqualTo(cb_entryB.Key), cb_msgPrefix+"Key" );
				Assert.That( cb_entryA.FullFilePath, Is.EqualTo(cb_entryB.FullFilePath), cb_msgPrefix+"FullFilePath" );
				Assert.That( cb_entryA.CacheTime, Is.EqualTo(cb_entryB.CacheTime.Value), cb_msgPrefix+"CacheTime" );
			};


			msgPrefix="Init: ";
			// Relies on setup's RemoveData having destroyed any earlier manager.
			Assert.True( GameObject.FindObjectOfType<FileCacheManagerBehaviour>() == null, msgPrefix+"should not have a cacher behaviour in scene" );

			fileCacher = new GameObject("FileCacher").AddComponent<FileCacheManagerBehaviour>();
			// The storage folder is set before clearing, so RemoveAllEntries acts on the test
			// folder.
			fileCacher.SetStorageDir( Export_Directory );
			fileCacher.RemoveAllEntries();


			msgPrefix="Test1: ";
			assertFoundIDs(null,msgPrefix);
			assignVals();

			Assert.Null( val_1, msgPrefix+"should have val_1" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );



			msgPrefix="Test2: ";

			expectedTime_1 = new System.DateTime(2014, 11, 22, 2, 30, 0, System.DateTimeKind.Utc);
			// No stepping or waiting follows, so Cache is expected to have stored the entry by the
			// time it returns; the returned entry is later compared against GetEntry.
			testEntry = fileCacher.Cache( Key_1, expectedTime_1.Value, Filepath_1_Good, true );
			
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
			
			expectedTime_1=expectedTime_1.Value.AddDays(1);
			// Caching Key_1 again one day later must replace the stored time while keeping a
			// single key.
			testEntry = fileCacher.Cache( Key_1, expectedTime_1.Value, Filepath_1_Good, true );
			
			assertFoundIDs(new string[] { Key_1 },msgPrefix);
			assignVals();
			Assert.NotNull( val_1, msgPrefix+"should have val_1" );
			Assert.True( val_1.CacheTime.HasValue, msgPrefix+"should have val_1.CacheTime" );
			Assert.That( val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix+"val_1.CacheTime" );
			Assert.False( string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath has value" );
			Assert.True( File.Exists(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath exists" );

			// For a key never cached, HasEntry gives false and GetEntryCacheTime gives null.
			Assert.False( fileCacher.HasEntry(Key_2), msgPrefix+"filecacher.HasEntry Key_2" );
			Assert.Null( fileCacher.GetEntryCacheTime(Key_2), msgPrefix+"filecacher.GetEntryCacheTime Key_2" );
			Assert.Null( val_2, msgPrefix+"should have val_2" );

			assertEntriesMatch( val_1, testEntry, msgPrefix+"value comparison val_1: " );





			msgPrefix="Test4: ";
			
			// After RemoveEntry, the key must be gone from GetAllKeys, HasEntry, GetEntryCacheTime
			// and GetEntry.
			fileCacher.RemoveEntry( Key_1 );

			assertFoundIDs(new string[] { },msgPrefix);
			assignVals();

			Assert.False( fileCacher.HasEntry(Key_1), msgPrefix+"filecacher.HasEntry Key_1" );
			Assert.Null( fileCacher.GetEntryCacheTime(Key_1), msgPrefix+"filecacher.GetEntryCacheTime Key_1" );
			Assert.Null( val_1, msgPrefix+"should have val_1" );




			msgPrefix="Test5: ";

			expectedTime_1 = new System.DateTime(2014, 11, 22, 2, 30, 0, System.DateTimeKind.Utc);
			// Re-caching a removed key must work like a first insert.
			testEntry = fileCacher.Cache( Key_1, expectedTime_1.Value, Filepath_1_Good, true );
			
			assertFoundIDs(new string[] { Key_1 },msgPrefix);
			assignVals();

			Assert.True( fileCacher.HasEntry(Key_1), msgPrefix+"filecacher.HasEntry Key_1" );
			Assert.NotNull( fileCacher.GetEntryCacheTime(Key_1), msgPrefix+"filecacher.GetEntryCacheTime Key_1" );
			Assert.NotNull( val_1, msgPrefix+"should have val_1" );
			Assert.True( val_1.CacheTime.HasValue, msgPrefix+"should have val_1.CacheTime" );
			Assert.That( val_1.CacheTime.Value, Is.EqualTo(expectedTime_1.Value), msgPrefix+"val_1.CacheTime" );
			Assert.False( string.IsNullOrEmpty(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath has value" );
			Assert.True( File.Exists(val_1.FullFilePath), msgPrefix+"val_1.FullFilePath exists" );
			
			assertEntriesMatch( val_1, testEntry, msgPrefix+"value comparison val_1: " );




			msgPrefix="Test6: ";

			// Deletes the cached file behind the manager's back; the manager must then no longer
			// report Key_1 through any of its lookups.
			File.Delete(val_1.FullFilePath);
			Assert.NotNull( testEntry, msgPrefix+"delete file" );

			assertFoundIDs(new string[] { },msgPrefix);
			assignVals();

			Assert.False( fileCacher.HasEntry(Key_1), msgPrefix+"filecacher.HasEntry Key_1" );
			Assert.Null( fileCacher.GetEntryCacheTime(Key_1), msgPrefix+"filecacher.GetEntryCacheTime Key_1" );
			Assert.Null( val_1, msgPrefix+"should have val_1" );


			yield break;
		}

	}
}
