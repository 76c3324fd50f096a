/*
 * Checks the Logger class against log files on disk under Application.dataPath. One test reads a
 * prepared input file and checks the counts and the full, uncommented and commented log arrays.
 * The other builds an output file through Log calls, then comments entries singly, by range and
 * all at once, checking counts and index lookups after every step. Setup and teardown both delete
 * the output directory, so the write test starts with no output file and leaves none behind. The
 * write test also deletes its file midway and expects the same Logger instance to report zero
 * logs, so the Logger is expected to reflect the file's current contents.
 */
using UnityEngine;

using NUnit.Framework;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;

using eldalio.Tests;

namespace Zenvoro.Logging
{
    /// <summary>
    /// Holds no fields; all shared state lives in the files under the two data directories, which
    /// is why the order of setup, test and teardown matters.
    /// </summary>
    [QnDTestFixture]
    public class LoggerTests
    {
        #region Helpers
        // The path struct of the data files
        private string DataFileInDirectory { get { return string.Format("{0}/{1}", Application.dataPath, "Tests/Zenvoro/Data/I/Logger"); } }
        /// <summary>
        /// Output goes to a separate directory so RemoveData can delete it recursively without
        /// touching the prepared input file under the input directory.
        /// </summary>
        private string DataFileOutDirectory { get { return string.Format("{0}/{1}", Application.dataPath, "Tests/Zenvoro/Data/O/Logger"); } }

        // The path of each subdirectory and file
        private string Filepath_In_1_Good { get { return DataFileInDirectory + "/test1.log"; } }

        /// <summary>
        /// Written by LoggerTest_WritingFile1, which asserts it does not exist before the first Log
        /// call; the setup's RemoveData is what makes that hold.
        /// </summary>
        private string Filepath_Out_1_Good { get { return DataFileOutDirectory + "/test1.log"; } }
        private string Filepath_Out_2_Good { get { return DataFileOutDirectory + "/test2.log"; } }

        private void RegisterListeners()
        {
        }

        private void UnregisterListeners()
        {
        }

        /// <summary>
        /// Deletes the whole output directory, files and all, and does nothing when it is absent,
        /// so it can run before and after a test whether or not that test wrote anything.
        /// </summary>
        private void RemoveData()
        {
            if (Directory.Exists(DataFileOutDirectory))
            {
                // The true argument makes the delete recursive; without it Directory.Delete throws
                // when the directory still holds the test's log file.
                Directory.Delete(DataFileOutDirectory, true);
            }
        }

        /// <summary>
        /// Checks both lookups for one text in a single call. IndexOf gives the position in the
        /// full log list, and UncommentedIndexOf gives that same position when the entry is
        /// uncommented and -1 when it is commented or absent; with log 3 commented the test expects
        /// UncommentedIndexOf("My log 4") to be 3, not 2, so it does not count within the
        /// uncommented subset.
        /// </summary>
        private void AssertIndices(Logger logger, string log, int expectedLogIndex, int expectedUncommentedLogIndex, string msg)
        {
            // The searched text is appended to the caller's message so a failure shows which entry
            // and which of the two lookups went wrong.
            Assert.That(logger.IndexOf(log), Is.EqualTo(expectedLogIndex), msg + string.Format(": IndexOf('{0}')", log));
            Assert.That(logger.UncommentedIndexOf(log), Is.EqualTo(expectedUncommentedLogIndex), msg + string.Format(": UncommentedIndexOf('{0}')", log));
        }
        #endregion

        #region Init and Wind-up
        /// <summary>
        /// Clears leftover output before a test so a file from an earlier run cannot make the write
        /// test's existence check fail.
        /// </summary>
        [QnDSetup]
        public void InitTester()
        {
            RegisterListeners();

            RemoveData();
        }

        /// <summary>
        /// Deletes what the write test produced, so after a run only the input directory's data
        /// remains.
        /// </summary>
        [QnDTearDown]
        public void WindUpTester()
        {
            UnregisterListeners();

            RemoveData();
        }
        #endregion

        #region Test cases
        /// <summary>
        /// Reads the prepared input file and expects entries 3, 8 and 9 to be commented: 10 logs
        /// split into 7 uncommented and 3 commented, with every entry present in Logs in file
        /// order.
        /// </summary>
        [QnDTest]
        public void LoggerTest_ReadingFile()
        {
            // ASSERT: File exists
            Assert.True(File.Exists(Filepath_In_1_Good), "Should have the first log file");

            // Checks the raw file first, so a wrong or edited fixture fails here rather than being
            // blamed on the Logger; the Logger's line and log counts below are also 10, so every
            // line is expected to hold one log.
            Assert.That(File.ReadAllLines(Filepath_In_1_Good).Length, Is.EqualTo(10), "The raw file should have the correct amount of lines");

            // ACT
            Logger logger1 = new Logger(Filepath_In_1_Good);

            Assert.That(logger1.LineCount, Is.EqualTo(10), "Logger should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(10), "Logger should have the correct amount of logs");
            // Uncommented plus commented must equal LogCount: 7 + 3 = 10.
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(7), "Logger should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(3), "Logger should have the correct amount of commented logs");

            // Logs holds the text of every entry, commented ones included at their file position;
            // the two filtered views hold subsets of it.
            string[] logs = logger1.Logs;
            string[] ucLogs = logger1.UncommentedLogs;
            string[] cLogs = logger1.CommentedLogs;

            // Log array
            Assert.That(logs.Length, Is.EqualTo(10), "Logger.Logs should have the correct amount of lines");

            // Commented entries such as "My log 3" appear here with the same text as uncommented
            // ones, so Logs is expected to return the entry text without whatever marks it as
            // commented.
            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger.AllLogs[4]");
            Assert.That(logs[5], Is.EqualTo("My log 6"), "Logger.AllLogs[5]");
            Assert.That(logs[6], Is.EqualTo("My log 7"), "Logger.AllLogs[6]");
            Assert.That(logs[7], Is.EqualTo("My log 8"), "Logger.AllLogs[7]");
            Assert.That(logs[8], Is.EqualTo("My log 9"), "Logger.AllLogs[8]");
            Assert.That(logs[9], Is.EqualTo("My log 10"), "Logger.AllLogs[9]");

            // Uncommented log array
            Assert.That(ucLogs.Length, Is.EqualTo(7), "Logger.UncommentedLogs should have the correct amount of uncommented logs");

            // Uncommented entries keep file order but close up the gaps: logs 3, 8 and 9 are
            // skipped, so ucLogs[2] is "My log 4" and ucLogs[6] is "My log 10".
            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 4"), "Logger.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 5"), "Logger.UCLogs[3]");
            Assert.That(ucLogs[4], Is.EqualTo("My log 6"), "Logger.UCLogs[4]");
            Assert.That(ucLogs[5], Is.EqualTo("My log 7"), "Logger.UCLogs[5]");
            Assert.That(ucLogs[6], Is.EqualTo("My log 10"), "Logger.UCLogs[6]");

            // Commented log array
            Assert.That(cLogs.Length, Is.EqualTo(3), "Logger should have the correct amount of commented logs");

            // Commented entries likewise keep file order, so the three are logs 3, 8 and 9.
            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger.CLogs[0]");
            Assert.That(cLogs[1], Is.EqualTo("My log 8"), "Logger.CLogs[1]");
            Assert.That(cLogs[2], Is.EqualTo("My log 9"), "Logger.CLogs[2]");
        }

        /// <summary>
        /// Builds an output file from scratch and walks one Logger through appending, commenting
        /// single entries, repeating a comment, commenting ranges, losing its file and commenting
        /// everything, checking counts, arrays and index lookups after each step. Each step starts
        /// from the state the previous one left, so steps cannot be reordered or removed without
        /// redoing the expected values.
        /// </summary>
        [QnDTest]
        public void LoggerTest_WritingFile1()
        {
            // Step 0: SETUP
            Directory.CreateDirectory(DataFileOutDirectory);

            // Step 1: ARRANGE
            Assert.False(File.Exists(Filepath_Out_1_Good), "Should not have the first file");

            // Step 2: ACT
            Logger logger1 = new Logger(Filepath_Out_1_Good);

            // The first Log call is expected to create the file, since the assertion right after
            // requires it to exist.
            logger1.Log("My log 1");

            // Step 3: ASSERT
            Assert.True(File.Exists(Filepath_Out_1_Good), "Logger1 should have generated a file");

            // After one append every count is 1 except the commented count, which is 0.
            Assert.That(logger1.LineCount, Is.EqualTo(1), "Logger1 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(1), "Logger1 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(1), "Logger1 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(0), "Logger1 should have the correct amount of commented logs");

            // Only the logged text is found, at index 0; texts not yet written give -1 from both
            // lookups.
            AssertIndices(logger1, "My log 1", 0, 0, "Logger1.Index check");
            AssertIndices(logger1, "My log 2", -1, -1, "Logger1.Index check");
            AssertIndices(logger1, "My log 3", -1, -1, "Logger1.Index check");
            AssertIndices(logger1, "My log 4", -1, -1, "Logger1.Index check");
            AssertIndices(logger1, "My log 5", -1, -1, "Logger1.Index check");


            // Step 4: ACT
            logger1.Log("My log 2");
            // Appends go to the end in call order, which the index checks below rely on: log n
            // ends up at index n - 1.
            logger1.Log("My log 3");
            logger1.Log("My log 4");
            logger1.Log("My log 5");
            // All three views are read after the appends; cLogs is not indexed in the checks below
            // because the commented count is 0.
            string[] logs = logger1.Logs;
            string[] ucLogs = logger1.UncommentedLogs;
            string[] cLogs = logger1.CommentedLogs;

            // Step 5: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger2 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger2 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(5), "Logger2 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(0), "Logger2 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger2.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger2.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger2.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger2.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger2.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger2.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger2.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 3"), "Logger2.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 4"), "Logger2.UCLogs[3]");
            Assert.That(ucLogs[4], Is.EqualTo("My log 5"), "Logger2.UCLogs[4]");

            // With nothing commented both lookups agree for every entry, 0 through 4.
            AssertIndices(logger1, "My log 1", 0, 0, "Logger2.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger2.Index check");
            AssertIndices(logger1, "My log 3", 2, 2, "Logger2.Index check");
            AssertIndices(logger1, "My log 4", 3, 3, "Logger2.Index check");
            AssertIndices(logger1, "My log 5", 4, 4, "Logger2.Index check");


            // Step 6: ACT
            logger1.CommentLog(2);
            // CommentLog(2) targets index 2, the third entry "My log 3", as the checks below show;
            // the views are re-read because the earlier arrays were taken before the change.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 7: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger3 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger3 should have the correct amount of logs");
            // Commenting changes only the split, not the totals: 5 lines and 5 logs remain, 4
            // uncommented and 1 commented.
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(4), "Logger3 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(1), "Logger3 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger3.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger3.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger3.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger3.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger3.AllLogs[4]");

            // With index 2 commented, the uncommented view closes the gap and "My log 4" moves
            // from ucLogs[3] to ucLogs[2].
            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger3.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger3.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 4"), "Logger3.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 5"), "Logger3.UCLogs[3]");

            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger3.CLogs[0]");

            AssertIndices(logger1, "My log 1", 0, 0, "Logger3.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger3.Index check");
            // The commented entry keeps its full-list index 2 while UncommentedIndexOf returns -1
            // for it; the entries after it keep their indices 3 and 4.
            AssertIndices(logger1, "My log 3", 2, -1, "Logger3.Index check");
            AssertIndices(logger1, "My log 4", 3, 3, "Logger3.Index check");
            AssertIndices(logger1, "My log 5", 4, 4, "Logger3.Index check");


            // Step 8: ACT
            logger1.CommentLog(2);
            // Follows a repeated CommentLog(2) on an entry already commented; the checks below
            // expect nothing to change, so commenting is expected to be idempotent rather than a
            // toggle.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 9: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger4 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger4 should have the correct amount of logs");
            // Still 4 uncommented and 1 commented, exactly as before the repeat.
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(4), "Logger4 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(1), "Logger4 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger4.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger4.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger4.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger4.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger4.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger4.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger4.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 4"), "Logger4.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 5"), "Logger4.UCLogs[3]");

            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger4.CLogs[0]");

            AssertIndices(logger1, "My log 1", 0, 0, "Logger4.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger4.Index check");
            AssertIndices(logger1, "My log 3", 2, -1, "Logger4.Index check");
            AssertIndices(logger1, "My log 4", 3, 3, "Logger4.Index check");
            AssertIndices(logger1, "My log 5", 4, 4, "Logger4.Index check");


            // Step 10: ACT
            logger1.CommentLogs(3, 2);
            // Follows CommentLogs(3, 2), which is expected to comment two entries starting at
            // index 3, logs 4 and 5; together with log 3 from before, indices 2 to 4 are now
            // commented.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 11: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger5 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger5 should have the correct amount of logs");
            // 2 uncommented plus 3 commented gives the 5 logs.
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(2), "Logger5 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(3), "Logger5 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger5.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger5.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger5.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger5.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger5.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger5.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger5.UCLogs[1]");

            // The commented view lists the three commented entries in file order.
            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger5.CLogs[0]");
            Assert.That(cLogs[1], Is.EqualTo("My log 4"), "Logger5.CLogs[1]");
            Assert.That(cLogs[2], Is.EqualTo("My log 5"), "Logger5.CLogs[2]");

            // Only the first two entries still resolve through UncommentedIndexOf; the rest give
            // -1 while IndexOf still finds them at 2, 3 and 4.
            AssertIndices(logger1, "My log 1", 0, 0, "Logger6.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger6.Index check");
            AssertIndices(logger1, "My log 3", 2, -1, "Logger6.Index check");
            AssertIndices(logger1, "My log 4", 3, -1, "Logger6.Index check");
            AssertIndices(logger1, "My log 5", 4, -1, "Logger6.Index check");


            // Step 12: DELETE FILE so we can restart the test
            File.Delete(Filepath_Out_1_Good);


            // Step 13: ACT
            logs = logger1.Logs;
            // These are read after the output file was deleted underneath the Logger; the test
            // expects every count to be 0 and every lookup -1, so the Logger must take its state
            // from the file as it is now, not from what it held before the delete.
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 14: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(0), "Logger7 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(0), "Logger7 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(0), "Logger7 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(0), "Logger7 should have the correct amount of commented logs");

            // Every lookup gives -1, even for texts that were in the deleted file.
            AssertIndices(logger1, "My log 1", -1, -1, "Logger7.Index check");
            AssertIndices(logger1, "My log 2", -1, -1, "Logger7.Index check");
            AssertIndices(logger1, "My log 3", -1, -1, "Logger7.Index check");
            AssertIndices(logger1, "My log 4", -1, -1, "Logger7.Index check");
            AssertIndices(logger1, "My log 5", -1, -1, "Logger7.Index check");


            // Step 15: ACT
            logger1.Log("My log 1");
            // The same Logger writes again after its file was deleted; with the call just above,
            // these five appends are expected to rebuild the file with no commented entries.
            logger1.Log("My log 2");
            logger1.Log("My log 3");
            logger1.Log("My log 4");
            logger1.Log("My log 5");
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 16: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger8 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger8 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(5), "Logger8 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(0), "Logger8 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger8.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger8.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger8.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger8.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger8.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger8.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger8.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 3"), "Logger8.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 4"), "Logger8.UCLogs[3]");
            Assert.That(ucLogs[4], Is.EqualTo("My log 5"), "Logger8.UCLogs[4]");



            // Index lookups match the first run exactly, so nothing from before the delete carries
            // over.
            AssertIndices(logger1, "My log 1", 0, 0, "Logger8.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger8.Index check");
            AssertIndices(logger1, "My log 3", 2, 2, "Logger8.Index check");
            AssertIndices(logger1, "My log 4", 3, 3, "Logger8.Index check");
            AssertIndices(logger1, "My log 5", 4, 4, "Logger8.Index check");

            // With no commented entry the first and last commented indices are both -1, while the
            // uncommented ones span the whole list, 0 to 4.
            Assert.That(logger1.IndexOfCommented, Is.EqualTo(-1), "Logger8 should have correct IndexOfCommented");
            Assert.That(logger1.LastIndexOfCommented, Is.EqualTo(-1), "Logger8 should have correct LastIndexOfCommented");
            Assert.That(logger1.IndexOfUncommented, Is.EqualTo(0), "Logger8 should have correct IndexOfUncommented");
            Assert.That(logger1.LastIndexOfUncommented, Is.EqualTo(4), "Logger8 should have correct LastIndexOfUncommented");


            // Step 17: ACT
            logger1.CommentLog(2);
            // Comments index 2 on the rebuilt file, this time to check the first and last index
            // properties after a single comment.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 18: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger9 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger9 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(4), "Logger9 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(1), "Logger9 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger9.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger9.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger9.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger9.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger9.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger9.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger9.UCLogs[1]");
            Assert.That(ucLogs[2], Is.EqualTo("My log 4"), "Logger9.UCLogs[2]");
            Assert.That(ucLogs[3], Is.EqualTo("My log 5"), "Logger9.UCLogs[3]");

            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger9.CLogs[0]");

            // One commented entry at index 2 makes it both the first and last commented; the
            // uncommented range still reports 0 and 4 because those two ends stay uncommented,
            // even though index 2 between them is not.
            Assert.That(logger1.IndexOfCommented, Is.EqualTo(2), "Logger9 should have correct IndexOfCommented");
            Assert.That(logger1.LastIndexOfCommented, Is.EqualTo(2), "Logger9 should have correct LastIndexOfCommented");
            Assert.That(logger1.IndexOfUncommented, Is.EqualTo(0), "Logger9 should have correct IndexOfUncommented");
            Assert.That(logger1.LastIndexOfUncommented, Is.EqualTo(4), "Logger9 should have correct LastIndexOfUncommented");
            AssertIndices(logger1, "My log 1", 0, 0, "Logger9.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger9.Index check");
            AssertIndices(logger1, "My log 3", 2, -1, "Logger9.Index check");
            AssertIndices(logger1, "My log 4", 3, 3, "Logger9.Index check");
            AssertIndices(logger1, "My log 5", 4, 4, "Logger9.Index check");


            // Step 19: ACT
            logger1.CommentLogs(2, 3);
            // Follows CommentLogs(2, 3), covering indices 2, 3 and 4 with index 2 already
            // commented; the checks below expect the same state that CommentLogs(3, 2) reached
            // earlier from a different start and length.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 20: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger10 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger10 should have the correct amount of logs");
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(2), "Logger10 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(3), "Logger10 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger10.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger10.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger10.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger10.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger10.AllLogs[4]");

            Assert.That(ucLogs[0], Is.EqualTo("My log 1"), "Logger10.UCLogs[0]");
            Assert.That(ucLogs[1], Is.EqualTo("My log 2"), "Logger10.UCLogs[1]");

            Assert.That(cLogs[0], Is.EqualTo("My log 3"), "Logger10.CLogs[0]");
            Assert.That(cLogs[1], Is.EqualTo("My log 4"), "Logger10.CLogs[1]");
            Assert.That(cLogs[2], Is.EqualTo("My log 5"), "Logger10.CLogs[2]");

            // Commented entries now run from 2 to 4 and uncommented ones from 0 to 1, so
            // LastIndexOfUncommented drops from 4 to 1.
            Assert.That(logger1.IndexOfCommented, Is.EqualTo(2), "Logger10 should have correct IndexOfCommented");
            Assert.That(logger1.LastIndexOfCommented, Is.EqualTo(4), "Logger10 should have correct LastIndexOfCommented");
            Assert.That(logger1.IndexOfUncommented, Is.EqualTo(0), "Logger10 should have correct IndexOfUncommented");
            Assert.That(logger1.LastIndexOfUncommented, Is.EqualTo(1), "Logger10 should have correct LastIndexOfUncommented");
            AssertIndices(logger1, "My log 1", 0, 0, "Logger10.Index check");
            AssertIndices(logger1, "My log 2", 1, 1, "Logger10.Index check");
            AssertIndices(logger1, "My log 3", 2, -1, "Logger10.Index check");
            AssertIndices(logger1, "My log 4", 3, -1, "Logger10.Index check");
            AssertIndices(logger1, "My log 5", 4, -1, "Logger10.Index check");


            // Step 21: ACT
            logger1.CommentAll(0);
            // Follows CommentAll(0), which is expected to leave all five entries commented, as the
            // counts below show.
            logs = logger1.Logs;
            ucLogs = logger1.UncommentedLogs;
            cLogs = logger1.CommentedLogs;

            // Step 22: ASSERT
            Assert.That(logger1.LineCount, Is.EqualTo(5), "Logger11 should have the correct amount of lines");
            Assert.That(logger1.LogCount, Is.EqualTo(5), "Logger11 should have the correct amount of logs");
            // No uncommented entries remain: 0 uncommented and 5 commented, with the same totals.
            Assert.That(logger1.UncommentedLogCount, Is.EqualTo(0), "Logger11 should have the correct amount of uncommented logs");
            Assert.That(logger1.CommentedLogCount, Is.EqualTo(5), "Logger11 should have the correct amount of commented logs");

            Assert.That(logs[0], Is.EqualTo("My log 1"), "Logger11.AllLogs[0]");
            Assert.That(logs[1], Is.EqualTo("My log 2"), "Logger11.AllLogs[1]");
            Assert.That(logs[2], Is.EqualTo("My log 3"), "Logger11.AllLogs[2]");
            Assert.That(logs[3], Is.EqualTo("My log 4"), "Logger11.AllLogs[3]");
            Assert.That(logs[4], Is.EqualTo("My log 5"), "Logger11.AllLogs[4]");

            // ucLogs is not indexed here because it is expected to be empty; the commented view
            // now holds all five in file order.
            Assert.That(cLogs[0], Is.EqualTo("My log 1"), "Logger11.CLogs[0]");
            Assert.That(cLogs[1], Is.EqualTo("My log 2"), "Logger11.CLogs[1]");
            Assert.That(cLogs[2], Is.EqualTo("My log 3"), "Logger11.CLogs[2]");
            Assert.That(cLogs[3], Is.EqualTo("My log 4"), "Logger11.CLogs[3]");
            Assert.That(cLogs[4], Is.EqualTo("My log 5"), "Logger11.CLogs[4]");

            // With everything commented, the commented range spans 0 to 4 and both uncommented
            // properties give -1, the empty case.
            Assert.That(logger1.IndexOfCommented, Is.EqualTo(0), "Logger11 should have correct IndexOfCommented");
            Assert.That(logger1.LastIndexOfCommented, Is.EqualTo(4), "Logger11 should have correct LastIndexOfCommented");
            Assert.That(logger1.IndexOfUncommented, Is.EqualTo(-1), "Logger11 should have correct IndexOfUncommented");
            Assert.That(logger1.LastIndexOfUncommented, Is.EqualTo(-1), "Logger11 should have correct LastIndexOfUncommented");
            // IndexOf still finds every entry at its position while UncommentedIndexOf gives -1
            // for all, so commenting is expected never to remove or reorder entries.
            AssertIndices(logger1, "My log 1", 0, -1, "Logger11.Index check");
            AssertIndices(logger1, "My log 2", 1, -1, "Logger11.Index check");
            AssertIndices(logger1, "My log 3", 2, -1, "Logger11.Index check");
            AssertIndices(logger1, "My log 4", 3, -1, "Logger11.Index check");
            AssertIndices(logger1, "My log 5", 4, -1, "Logger11.Index check");
        }
        #endregion
    }
}
