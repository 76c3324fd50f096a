/*
 * Tests GalleryDB, a store of gallery items kept under a directory in Unity's temporary cache
 * path, against real files on disk. Setup and teardown delete that storage directory, so each test
 * begins with an empty store. Each of the three test methods builds a GalleryDB and passes it to
 * BasicDBTests along with a refresh delegate. That delegate re-reads All and FindGalleryItem
 * either from the same instance or from a new GalleryDB opened on the same RootDir. BasicDBTests
 * then runs a fixed chain of Save, Remove, RemoveAll and RemoveAllUntrackedItems calls and manual
 * file deletions, checking counts, fields and file presence after each step, so every step depends
 * on the state the earlier ones left.
 */
using System;
using System.Collections.Generic;
using System.IO;

using NUnit.Framework;

using UnityEngine;

using eldalio.Tests;

namespace belmevel.Internal
{
	[QnDTestFixture]
	public class GalleryDBTests
	{
		#region Properties - Paths
		/// <summary>
		/// Storage root for every GalleryDB built here; ResetState deletes it recursively before
		/// and after each test, so nothing else should be kept under this path.
		/// </summary>
		private string TestStorageDBDirectory
		{
			get { return string.Format ("{0}/{1}", Application.temporaryCachePath, "Tests/belmevel/Data/O/gallery"); }
		}
		
		private string TestInputFilesDirectory
		{
			// Input images are read from the project's data path; TestFilepaths checks that
			// image1.png is present here and that imagedoesntexist.png is not, since the failing
			// and succeeding saves below depend on exactly that.
			get { return string.Format ("{0}/{1}", Application.dataPath, "Tests/ARP/Data/I/Gallery"); }
		}

		private string TestInputImageWrongFilePath
		{
			// Points to a file that must not exist; any Save of an item using this path is
			// expected to return false.
			get { return string.Format ("{0}/{1}", TestInputFilesDirectory, "imagedoesntexist.png"); }
		}

		private string TestInputImage1FilePath
		{
			// The one real image that every successful Save in BasicDBTests uses as its source.
			get { return string.Format ("{0}/{1}", TestInputFilesDirectory, "image1.png"); }
		}
		#endregion

		#region State Management
		[QnDSetup]
		public void InitTester()
		{
			// Clearing first keeps leftovers from an earlier run from breaking the initial
			// empty-store asserts in BasicDBTests.
			ResetState ();
			RegisterListeners ();
		}

		[QnDTearDown]
		public void WindUpTester()
		{
			// Files written by Save end up under the storage directory, so clearing it again here
			// keeps them from piling up in the cache between tests.
			ResetState ();
			UnregisterListeners ();
		}

		[QnDTest]
		public void TestFilepaths()
		{
			Action<bool, string> assertFileAtPath = delegate (bool cb_shouldExist, string cb_path)
			{
				if (cb_shouldExist)
				{
					Assert.True (File.Exists (cb_path), "expected file at: " + cb_path);
				}
				else
				{
					Assert.False (File.Exists (cb_path), "expected file at: " + cb_path);
				}
			};

			// it should not exist
			assertFileAtPath (false, TestInputImageWrongFilePath);
			// it should exist
			assertFileAtPath (true, TestInputImage1FilePath);
		}
		#endregion

		#region Tests
		[QnDTest]
		public void BasicDataTests()
		{
			GalleryDB db = null;
			db = new GalleryDB(TestStorageDBDirectory);
			BasicDBTests(db, "item1", "item2", delegate (out IGalleryItem[] items, out IGalleryItem item_o_1, out IGalleryItem item_o_2)
			{
				items = db.All();
				item_o_1 = db.FindGalleryItem("item1");
				item_o_2 = db.FindGalleryItem("item2");
			});
		}

		[QnDTest]
		public void BasicLoadTests()
		{
			GalleryDB db = null;
			db = new GalleryDB(TestStorageDBDirectory);
			BasicDBTests(db, "item1", "item2", delegate (out IGalleryItem[] items, out IGalleryItem item_o_1, out IGalleryItem item_o_2)
			{
				// A new instance is built on every refresh rather than once, so each snapshot
				// reflects whatever is stored at that moment.
				GalleryDB db2 = new GalleryDB(db.RootDir);

				items = db2.All();
				item_o_1 = db2.FindGalleryItem("item1");
				item_o_2 = db2.FindGalleryItem("item2");
			});
		}

		[QnDTest]
		public void EdgeCaseLoadTests()
		{
			GalleryDB db = null;
			db = new GalleryDB(TestStorageDBDirectory);
			string itemId1 = "item1 <>/|?&:%^";
			string itemId2 = "item2";
			BasicDBTests(db, itemId1, itemId2, delegate (out IGalleryItem[] items, out IGalleryItem item_o_1, out IGalleryItem item_o_2)
			{
				GalleryDB db2 = new GalleryDB(db.RootDir);

				items = db2.All();
				item_o_1 = db2.FindGalleryItem(itemId1);
				item_o_2 = db2.FindGalleryItem(itemId2);
			});
		}

		/// <summary>
		/// Three out parameters force every callback to assign all of the snapshot values on each
		/// call, so no stale value from an earlier call can survive in them.
		/// </summary>
		private delegate void BasicUpdateItemsDelegate(out IGalleryItem[] items, out IGalleryItem item_o_1, out IGalleryItem item_o_2);

		/// <summary>
		/// Drives one long scenario on db. After each mutating step it refreshes through
		/// updateValuesCB and checks the item count, the ID, ItemType and CacheTime (to the
		/// second), and that the stored Path is non-empty, differs from the source Path and points
		/// to an existing file. Steps run in a fixed order and each one starts from the state the
		/// previous one left.
		/// </summary>
		private void BasicDBTests(GalleryDB db, string itemID1, string itemID2, BasicUpdateItemsDelegate updateValuesCB)
		{
			IGalleryItem[] items = null;
			GalleryItem item_1 = null;
			GalleryItem item_2 = null;
			IGalleryItem item_o_1 = null;
			IGalleryItem item_o_2 = null;
			string originalFilepaths = null;

			// Keeps item_1's original CacheTime while test 4 changes it, so the value can be
			// restored afterwards.
			DateTime temp_item_time;
			temp_item_time = default(DateTime);

			item_1 = new GalleryItem ();
			item_1.ID = itemID1;
			// Both items carry a whole-second UTC time, and every comparison clamps to seconds, so
			// a stored time that gains or loses sub-second ticks still matches.
			item_1.CacheTime = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc);
			item_1.Path = TestInputImage1FilePath;

			item_2 = new GalleryItem ();
			item_2.ID = itemID2;
			item_2.CacheTime = new DateTime(2001, 1, 1, 1, 1, 1, DateTimeKind.Utc);
			// item_2 starts out pointing at the missing file, which is what makes its first Save
			// in test 2 fail.
			item_2.Path = TestInputImageWrongFilePath;

			// The anonymous method captures these locals and overwrites them on every call; any
			// check made after a step must come after a call to updateValues, or it reads the
			// previous snapshot.
			Action updateValues = delegate()
			{
				updateValuesCB (out items, out item_o_1, out item_o_2);
			};
			updateValues ();
			
			// An empty store must return an empty array, not null; the same rule is rechecked
			// after every step.
			Assert.NotNull (items, "initially: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo(0), "initially: db should have no items when empty");
			Assert.Null (item_o_1, "initially: should have returned item for item1");
			Assert.Null (item_o_2, "initially: should have returned item for item2");

			// TEST 1 - save an item
			Assert.True (db.Save (item_1), "test 1: save");
			
			// The first successful Save must produce exactly one entry, with a stored Path that is
			// a different, existing file from the input image.
			updateValues ();
			Assert.NotNull (items, "test 1: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 1: db.length");
			
			Assert.NotNull (item_o_1, "test 1: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 1: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 1: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 1: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 1: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 1: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 1: item1.Path (file should exist)");
			Assert.Null (item_o_2, "test 1: item2 found");
 
			// TEST 2 - save a wrong item, should fail
			Assert.False (db.Save (item_2), "test 2: save");
			
			// The failed save of item_2 must leave no entry behind: the count stays 1 and
			// FindGalleryItem for item_2 still returns null.
			updateValues ();
			Assert.NotNull (items, "test 2: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 2: db.length");
			
			Assert.NotNull (item_o_1, "test 2: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 2: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 2: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 2: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 2: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 2: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 2: item1.Path (file should exist)");
			Assert.Null (item_o_2, "test 2: item2 found");
			
			// TEST 3 - save the right stuff in the same item ID,s hould just overwrite
			item_2.Path = TestInputImage1FilePath;
			// item_2 keeps its ID and time and now points at the real image, so this save must
			// succeed and the count rises to 2.
			Assert.True (db.Save (item_2), "test 3: save");
			
			updateValues ();
			Assert.NotNull (items, "test 3: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 3: db.length");
			
			Assert.NotNull (item_o_1, "test 3: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 3: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 3: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 3: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 3: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 3: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 3: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 3: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 3: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 3: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 3: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 3: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 3: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 3: item2.Path (file should exist)");
			
			// test 4 - what happens when we re-save an entry with an out of date timestamp?
			item_1.Path = TestInputImageWrongFilePath;
			temp_item_time = item_1.CacheTime;
			// Example: the time moves from 2001-01-01 01:01:01 to 2001-01-02 01:01:01, together
			// with the missing-file path; with both changes the save must return false and the
			// stored entry must stay as it was.
			item_1.CacheTime = item_1.CacheTime.AddDays (1);
			Assert.False (db.Save (item_1), "test 4: save");
			// Restored before the checks, so the asserts compare against the time that was
			// actually stored, and later saves of item_1 use the original time again.
			item_1.CacheTime = temp_item_time;
			
			updateValues ();
			Assert.NotNull (items, "test 4: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 4: db.length");
			
			Assert.NotNull (item_o_1, "test 4: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 4: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 4: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 4: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 4: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 4: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 4: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 4: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 4: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 4: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 4: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 4: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 4: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 4: item2.Path (file should exist)");
			
			// test 5 - remove an item from the DB but don't remove the associated file
			db.Remove(item_1.ID, false);

			// Remove with false drops item_1's entry; only item_2 remains, unchanged.
			updateValues ();
			Assert.NotNull (items, "test 4: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 4: db.length");
			
			Assert.Null (item_o_1, "test 4: item1 found");
			
			Assert.NotNull (item_o_2, "test 4: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 4: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 4: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 4: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 4: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 4: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 4: item2.Path (file should exist)");
			
			// test 6 - re-save it
			item_1.Path = TestInputImage1FilePath;
			// item_1 is saved again with the real image after its removal, which brings the count
			// back to 2.
			Assert.True (db.Save (item_1), "test 5: save");
			
			updateValues ();
			Assert.NotNull (items, "test 5: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 5: db.length");
			
			Assert.NotNull (item_o_1, "test 5: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 5: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 5: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 5: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 5: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 5: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 5: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 5: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 5: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 5: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 5: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 5: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 5: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 5: item2.Path (file should exist)");
			
			// test 6 - delete the file of one item, keeping it in the DB
			File.Delete(item_o_2.Path);

			// The file behind item_2 is deleted outside the store. The entry is still counted and
			// returned with its old Path, now pointing at nothing, so All and FindGalleryItem do
			// not check whether the file exists.
			updateValues ();
			Assert.NotNull (items, "test 6: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 6: db.length");
			
			Assert.NotNull (item_o_1, "test 6: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 6: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 6: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 6: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 6: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 6: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 6: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 6: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 6: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 6: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 6: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 6: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 6: item2.Path (should not match)");
			Assert.False (File.Exists(item_o_2.Path), "test 6: item2.Path (file should exist)");
			
			// test 7 - remove untracked items
			Assert.That (db.RemoveAllUntrackedItems(), Is.EqualTo(1), "test 13: RemoveAllUntrackedItems count");

			// The single entry removed by RemoveAllUntrackedItems must be item_2, whose file was
			// deleted in the previous step; item_1 and its file stay.
			updateValues ();
			Assert.NotNull (items, "test 7: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 7: db.length");
			
			Assert.NotNull (item_o_1, "test 7: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 7: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 7: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 7: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 7: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 7: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 7: item1.Path (file should exist)");
			
			Assert.Null (item_o_2, "test 7: item2 found");
			
			// test 8 - re-add untracked item to db
			Assert.True (db.Save (item_2), "test 8: save item2");

			// After pruning, item_2 saves again from the real image and gets an existing stored
			// file.
			updateValues ();
			Assert.NotNull (items, "test 8: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 8: db.length");
			
			Assert.NotNull (item_o_1, "test 8: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 8: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 8: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 8: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 8: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 8: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 8: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 8: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 8: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 8: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 8: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 8: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 8: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 8: item2.Path (file should exist)");
			
			// test 9 - remove an item from the DB but keep the associated file
			originalFilepaths = item_o_2.Path;
			// The stored path is copied first, because item_o_2 becomes null at the next refresh
			// and the file check afterwards needs that path.
			db.Remove(item_o_2.ID, false);

			updateValues ();
			Assert.NotNull (items, "test 9: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 9: db.length");
			
			Assert.NotNull (item_o_1, "test 9: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 9: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 9: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 9: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 9: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 9: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 9: item1.Path (file should exist)");
			
			Assert.Null (item_o_2, "test 9: item2 found");
			
			// With false, Remove must leave the stored file on disk; the test then deletes it
			// itself before re-adding item_2.
			Assert.True (File.Exists (originalFilepaths), "test 9: item2.Path (file should exist)");
			File.Delete (originalFilepaths);

			// test 10 - re-add deleted item to db
			Assert.True (db.Save (item_2), "test 10: save item2");

			// Saving item_2 again after its old file was deleted must still give it an existing
			// stored file.
			updateValues ();
			Assert.NotNull (items, "test 10: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 10: db.length");
			
			Assert.NotNull (item_o_1, "test 10: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 10: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 10: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 10: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 10: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 10: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 10: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 10: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 10: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 10: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 10: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 10: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 10: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 10: item2.Path (file should exist)");
			
			// test 11 - remove an item from the DB and remove the associated file
			originalFilepaths = item_o_2.Path;
			// With true, Remove must also delete the stored file, which is checked through the
			// path saved just before.
			db.Remove(item_o_2.ID, true);

			updateValues ();
			Assert.NotNull (items, "test 11: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (1), "test 11: db.length");
			
			Assert.NotNull (item_o_1, "test 11: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 11: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 11: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 11: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 11: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 11: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 11: item1.Path (file should exist)");
			
			Assert.Null (item_o_2, "test 11: item2 found");
			
			Assert.False (File.Exists (originalFilepaths), "test 11: item2.Path (file should exist)");

			// test 12 - re-add deleted item to db
			Assert.True (db.Save (item_2), "test 12: save item2");

			// item_2 can be saved again after its entry and its file were both removed.
			updateValues ();
			Assert.NotNull (items, "test 12: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 12: db.length");
			
			Assert.NotNull (item_o_1, "test 12: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 12: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 12: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 12: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 12: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 12: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 12: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 12: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 12: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 12: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 12: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 12: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 12: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 12: item2.Path (file should exist)");
			
			// test 13 - remove all items without deleted the associated files
			originalFilepaths = string.Format ("{0}|{1}", item_o_1.Path, item_o_2.Path);
			// Both stored paths are packed into one '|'-joined string before RemoveAll, because
			// both snapshot items become null after the refresh; RemoveAll(false) must report 2
			// removed entries and leave both files.
			Assert.That (db.RemoveAll (false), Is.EqualTo (2), "test 13: removeAll count");

			updateValues ();
			Assert.NotNull (items, "test 13: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (0), "test 13: db.length");
			
			Assert.Null (item_o_1, "test 13: item1 found");
			// Index 0 is item_1's path and index 1 is item_2's, following the order of the
			// string.Format arguments above.
			Assert.True (File.Exists(originalFilepaths.Split ('|')[0]), "test 13: item1.Path (file should exist)");
			
			Assert.Null (item_o_2, "test 13: item2 found");
			Assert.True (File.Exists(originalFilepaths.Split ('|')[1]), "test 13: item2.Path (file should exist)");
			
			// test 14 - re-add deleted item to db
			Assert.True (db.Save (item_1), "test 14: save item1");
			// Both items are saved back from the real image so that RemoveAll can be run again,
			// this time deleting the files.
			Assert.True (db.Save (item_2), "test 14: save item2");

			updateValues ();
			Assert.NotNull (items, "test 14: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (2), "test 14: db.length");
			
			Assert.NotNull (item_o_1, "test 14: item1 found");
			Assert.That (item_o_1.ID, Is.EqualTo (item_1.ID), "test 14: item1.ID");
			Assert.That (item_o_1.ItemType, Is.EqualTo (item_1.ItemType), "test 14: item1.ItemType");
			AssertDateTime (item_o_1.CacheTime, item_1.CacheTime, true, "test 14: item1.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_1.Path), "test 14: item1.Path (should have a value)");
			Assert.That (item_o_1.Path, Is.Not.EqualTo(item_1.Path), "test 14: item1.Path (should not match)");
			Assert.True (File.Exists(item_o_1.Path), "test 14: item1.Path (file should exist)");
			
			Assert.NotNull (item_o_2, "test 14: item2 found");
			Assert.That (item_o_2.ID, Is.EqualTo (item_2.ID), "test 14: item2.ID");
			Assert.That (item_o_2.ItemType, Is.EqualTo (item_2.ItemType), "test 14: item2.ItemType");
			AssertDateTime (item_o_2.CacheTime, item_2.CacheTime, true, "test 14: item2.CacheTime");
			Assert.False (string.IsNullOrEmpty(item_o_2.Path), "test 14: item2.Path (should have a value)");
			Assert.That (item_o_2.Path, Is.Not.EqualTo(item_2.Path), "test 14: item2.Path (should not match)");
			Assert.True (File.Exists(item_o_2.Path), "test 14: item2.Path (file should exist)");

			// test 15 - remove all items with deleted the associated files
			originalFilepaths = string.Format ("{0}|{1}", item_o_1.Path, item_o_2.Path);
			// RemoveAll(true) must again report 2 removed entries, and this time both stored files
			// must be gone.
			Assert.That (db.RemoveAll (true), Is.EqualTo (2), "test 15: removeAll count");

			updateValues ();
			Assert.NotNull (items, "test 15: db should not return null items - even when empty");
			Assert.That (items.Length, Is.EqualTo (0), "test 15: db.length");
			
			Assert.Null (item_o_1, "test 15: item1 found");
			Assert.False (File.Exists	(originalFilepaths.Split ('|')[0]), "test 15: item1.Path (file should exist)");

			Assert.Null (item_o_2, "test 15: item2 found");
			Assert.False (File.Exists (originalFilepaths.Split ('|')[1]), "test 15: item2.Path (file should exist)");
		}
		#endregion

		#region Support
		/// <summary>
		/// Returns the files directly in dir first, then, when recursive is true, the files of each
		/// subdirectory in turn, depth first; the order within each level is whatever
		/// Directory.GetFiles and Directory.GetDirectories return, with no sorting.
		/// </summary>
		private static string[] GetFilepathsOutOfDirectory(string dir, bool recursive)
		{
			List<string> filepaths = new List<string> ();
			filepaths.AddRange (Directory.GetFiles (dir));
			
			if (recursive)
			{
				string[] dirs = Directory.GetDirectories (dir);
				foreach (string aDir in dirs)
				{
					filepaths.AddRange (GetFilepathsOutOfDirectory (aDir, recursive));
				}
			}
			
			return filepaths.ToArray ();
		}

			private void RegisterListeners () {}
			private void UnregisterListeners () {}

			/// <summary>
			/// Directory.Delete throws when the directory does not exist, so the existence check
			/// lets ResetState run on a clean machine as well as after a test.
			/// </summary>
			private void ResetState()
			{
				if (Directory.Exists (TestStorageDBDirectory))
				{
					Directory.Delete (TestStorageDBDirectory, true);
				}
			}
			
			/// <summary>
			/// Creates an empty file at each given path, creating parent directories first.
			/// </summary>
			private void SetupInputData (string[] fileNames)
			{
				string filename = null;
				for (int i = 0; i < fileNames.Length; i++)
				{
					filename = fileNames [i];
					// Directory.CreateDirectory does nothing when the directory already exists, so
					// files that share a folder are fine.
					Directory.CreateDirectory (Path.GetDirectoryName (filename));
					// File.Create returns an open FileStream; the using block closes it at once so
					// the empty file is not left locked.
					using (File.Create (filename))
					{
						//do nothing
					}
				}
			}

			/// <summary>
			/// The first assert requires a and b to be both null or both non-null, so after a ==
			/// null returns, b is known to be non-null only when a is non-null too. Unlike
			/// BasicDBTests, this compares Path for equality and CacheTime to the exact tick.
			/// </summary>
			private void AssertItemsMatch(IGalleryItem a, IGalleryItem b, string msgPrefix)
			{
				Assert.That (a == null, Is.EqualTo (b == null), msgPrefix + " both entries should match null");
				if (a == null)
				{
					return;
				}
				
				AssertStringsMatch (a.ID, b.ID, msgPrefix + " ID should match: ");
				AssertStringsMatch (a.Path, b.Path, msgPrefix + " Path should match: ");
				Assert.That (a.ItemType, Is.EqualTo (b.ItemType), msgPrefix + " ItemType should match");
				Assert.That (a.CacheTime, Is.EqualTo (b.CacheTime), msgPrefix + " CacheTime should match");
			}
			
			/// <summary>
			/// null and "" count as equal here: both give IsNullOrEmpty true, the first assert
			/// passes and the method returns before comparing values.
			/// </summary>
			private void AssertStringsMatch(string a, string b, string msgPrefix)
			{
				Assert.That (string.IsNullOrEmpty (a), Is.EqualTo (string.IsNullOrEmpty (b)), msgPrefix + " both entries should match IsNullOrEmpty");
				if (string.IsNullOrEmpty (a))
				{
					return;
				}
				Assert.That (a, Is.EqualTo (b), msgPrefix + " both entries should match");
			}

			/// <summary>
			/// Without clamping, the two times must match to the tick.
			/// </summary>
			private void AssertDateTime (DateTime a, DateTime b, string msgPrefix)
			{
				AssertDateTime (a, b, false, msgPrefix);
			}

			/// <summary>
			/// Clamping removes the sub-second part from both values before comparing. Example:
			/// with TicksPerSecond at 10,000,000, a time at 01:01:01.4 has a remainder of 4,000,000
			/// ticks, loses them, and so equals 01:01:01.0.
			/// </summary>
			private void AssertDateTime (DateTime a, DateTime b, bool clampToSeconds, string msgPrefix)
			{
				if (clampToSeconds)
				{
					a = a.AddTicks(-(a.Ticks % TimeSpan.TicksPerSecond));
					b = b.AddTicks(-(b.Ticks % TimeSpan.TicksPerSecond));
				}

				Assert.That (a, Is.EqualTo (b), msgPrefix + " times should be equal");
			}
			#endregion
	}
}
