/*
 * Exercises the analytic upload bridge's file cache and retry behaviour inside the Unity editor.
 * The single coroutine test builds a bridge whose upload operations come from a local mock, so the
 * test decides when each upload succeeds or fails. Event handlers on the bridge record the last
 * reported log and outcome in captured locals and drop the finished operation from a shared list.
 * The test then waits a bounded number of frames and asserts on those locals and on the files
 * under the cache directory. Setup and teardown both delete that directory, so every run starts
 * and ends without cached files.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEditor;

using NUnit.Framework;

using eldalio.Tests;

using Zenvoro.Analytics;

namespace Zenvoro.Analytics {

    /// <summary>
    /// Holds no instance state beyond the helpers below; all per-test state lives in locals
    /// captured by the test's delegates.
    /// </summary>
    [QnDTestFixture]
    public class AnalyticUploadTests {

        public AnalyticUploadTests()
        {}

        /// <summary>
        /// Used both as the GameObject name in CreateMockBridge and as the last segment of the
        /// cache path, so the two have to stay in step for the RootDirectory assertion to pass.
        /// </summary>
        private string UploaderBridgeName {
            get
            {
                return "mock";
            }
        }
        /// <summary>
        /// Resolves to the temporary cache path followed by "/a/mock"; the test asserts the bridge
        /// reports exactly this string as its RootDirectory.
        /// </summary>
        private string UploaderCacheDirectory {
            get
            {
                return string.Format("{0}/a/{1}", Application.temporaryCachePath, UploaderBridgeName);
            }
        }
        /// <summary>
        /// The file the test expects the bridge to append incoming logs to.
        /// </summary>
        private string UploaderCacheLogFilePath {
            get
            {
                return String.Format("{0}/{1}", UploaderCacheDirectory, "log.log");
            }
        }
        /// <summary>
        /// For example, forIndex 1 gives ".../a/mock/log1.log", the file the test expects once the
        /// active log file has filled.
        /// </summary>
        private string GetUploaderUploadLogFilePath(int forIndex) {
            return String.Format("{0}/{1}", UploaderCacheDirectory, String.Format("log{0}.log", forIndex));
        }

        /// <summary>
        /// Deleting the directory here is what allows the first assertion in the test to require
        /// that no cache directory exists yet.
        /// </summary>
        [QnDSetup]
        public void InitTester()
        {
            this.RegisterListeners();

            // make sure we start from an empty state + after we are done we should do the same
            this.RemoveData();
        }

        [QnDTearDown]
        public void WindUpTester()
        {
            this.UnregisterListeners();
            // Recursive removal so files left by a failed assertion do not leak into the next run.
            this.RemoveData();
        }

        /// <summary>
        /// Returns IEnumerator so the runner can resume it frame by frame; each "yield return
        /// false" hands control back for one step while the bridge and the mock operations advance.
        /// </summary>
        [QnDTest]
        public IEnumerator UploadTest_CachingFiles() {
            // Mirrors the operations currently in flight: the factory adds each new operation and
            // both result handlers remove it again by log ID.
            List<MockAnalyticUploadOp> uploadOps = new List<MockAnalyticUploadOp>();

            Assert.False(Directory.Exists(this.UploaderCacheDirectory), "Should not have a cache directory at test start");

            // Two logs per file, at most one upload at a time, uploading off, so logging can be
            // checked on disk before anything is sent.
            AnalyticUploadBehaviour bridge = this.CreateMockBridge(2, 1, false, delegate (ILog cb_log) {
                MockAnalyticUploadOp op = new MockAnalyticUploadOp(cb_log);
                uploadOps.Add(op);
                return op;
            });

            // Written by the event handlers and read by the assertions; a null state means no
            // result has been reported since the last reset.
            ILog eventLog = null;
            int? eventLogState = null;

            Action resetEventState = delegate() {
                eventLog = null;
                eventLogState = null;
            };

            // State 0 marks a failure. If no operation in the list carries the reported ID,
            // FindIndex returns -1 and RemoveAt throws inside the handler.
            bridge.LogUploadFailedEvent += delegate (IAnalyticBridge cb_bridge, ILog cb_log, string cb_error) {
               eventLog = cb_log;
               eventLogState = 0;
               uploadOps.RemoveAt(uploadOps.FindIndex(o => o.ID == cb_log.ID));
            };
            // State 1 marks a success; removal follows the same ID lookup as the failure handler.
            bridge.LogUploadedEvent += delegate (IAnalyticBridge cb_bridge, ILog cb_log) {
               eventLog = cb_log;
               eventLogState = 1;
               uploadOps.RemoveAt(uploadOps.FindIndex(o => o.ID == cb_log.ID));
            };

            Assert.NotNull(bridge, "Should have created a bridge at test start");

            // log 3 - case 1

            Log testLog1 = new Log("testLog1");
            testLog1.Message = "log1";
            Log testLog2 = new Log("testLog2");
            testLog2.Message = "log2";
            Log testLog3 = new Log("testLog3");
            testLog3.Message = "log3";

            // With the limit set to two, the first two logs are expected to stay in log.log
            // without producing an upload file.
            bridge.Log(testLog1);

            Assert.That(this.UploaderCacheDirectory, Is.EqualTo(bridge.RootDirectory), "We expect our test directory to match our bridge directory");
            Assert.True(Directory.Exists(this.UploaderCacheDirectory), "After logging 1, we expect it to have created a cache directory");
            Assert.True(File.Exists(this.UploaderCacheLogFilePath), "After logging 1, we expect it to have created the log file @: " + this.UploaderCacheLogFilePath);
            Assert.False(File.Exists(this.GetUploaderUploadLogFilePath(1)), ("After logging 1, we don't expect it to have created an upload file @: " + this.GetUploaderUploadLogFilePath(1)));

            bridge.Log(testLog2);

            Assert.True(Directory.Exists(this.UploaderCacheDirectory), "After logging 2, we expect it to have created a cache directory");
            Assert.True(File.Exists(this.UploaderCacheLogFilePath), "After logging 2, we expect it to have created the log file @: " + this.UploaderCacheLogFilePath);
            Assert.False(File.Exists(this.GetUploaderUploadLogFilePath(1)), ("After logging 2, we don't expect it to have created an upload file @: " + this.GetUploaderUploadLogFilePath(1)));

            // The third log exceeds the limit of two, and the test expects log1.log to appear at
            // this point.
            bridge.Log(testLog3);

            Assert.True(Directory.Exists(this.UploaderCacheDirectory), "After logging 3, we expect it to have created a cache directory");
            Assert.True(File.Exists(this.UploaderCacheLogFilePath), "After logging 3, we expect it to have created the log file @: " + this.UploaderCacheLogFilePath);
            Assert.True(File.Exists(this.GetUploaderUploadLogFilePath(1)), ("After logging 3, we expect it to have created an upload file @: " + this.GetUploaderUploadLogFilePath(1)));

            // Each wait block gives up after about five frames: with frameCount at 100, startFrame
            // is 105 and the loop yields while the frame is below 105 or until the awaited
            // condition changes.
            bridge.UploadingEnabled = true;
            {
                int startFrame = Time.frameCount + 5;
                while(uploadOps.Count == 0 && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect it to have begun uploading log 1, which fail

            Assert.That(uploadOps.Count, Is.EqualTo(1), "After enabling uploading we expect to be uploading one entry");
            Assert.That(uploadOps[0].ID, Is.EqualTo("testLog1"), "After enabling uploading we expect to be uploading the first log");

            // Lets the mock's coroutine resume and throw with this message; the test expects the
            // bridge to report it through LogUploadFailedEvent.
            uploadOps[0].MockError("because it's my first time...");
            {
                int startFrame = Time.frameCount + 5;
                while(eventLogState == null && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect a fail event

            Assert.True(eventLogState.HasValue, "After letting the first upload fail, we expect to have received an event");
            Assert.That(eventLogState.Value, Is.EqualTo(0), "After letting the first upload fail, we expect to have received an 'uploadfailed' event");
            Assert.NotNull(eventLog, "After letting the first upload fail, we expect to have received a reference to a log");
            Assert.That(eventLog.ID, Is.EqualTo("testLog1"), "After letting the first upload fail, we expect to have received the correct log");

            // Clearing the recorded result first is what lets the next wait detect a fresh event
            // rather than the one just checked.
            resetEventState();
            {
                int startFrame = Time.frameCount + 5;
                while(uploadOps.Count == 0 && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect it to have begun reuploading log 1, which we finish

            Assert.That(uploadOps.Count, Is.EqualTo(1), "After letting the first upload fail, we expect to be uploading one entry");
            // A failed log is expected to be offered again before the bridge moves on to testLog2.
            Assert.That(uploadOps[0].ID, Is.EqualTo("testLog1"), "After letting the first upload fail, we expect to be reuploading the previous entry");

            uploadOps[0].Finish();
            {
                int startFrame = Time.frameCount + 5;
                while(eventLogState == null && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect a 'success event'

            Assert.True(eventLogState.HasValue, "After letting the first upload finish, we expect to have received an event");
            Assert.That(eventLogState.Value, Is.EqualTo(1), "After letting the first upload finish, we expect to have received an 'uploaded' event");
            Assert.NotNull(eventLog, "After letting the first upload finish, we expect to have received a reference to a log");
            Assert.That(eventLog.ID, Is.EqualTo("testLog1"), "After letting the first upload finish, we expect to have received the correct log");

            resetEventState();
            {
                int startFrame = Time.frameCount + 5;
                while(uploadOps.Count == 0 && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect it to have begun uploading log 2, which we finish

            Assert.That(uploadOps.Count, Is.EqualTo(1), "After letting the first upload finish, we expect to be uploading one entry");
            Assert.That(uploadOps[0].ID, Is.EqualTo("testLog2"), "After letting the first upload finish, we expect to be uploading the next entry");

            uploadOps[0].Finish();
            {
                int startFrame = Time.frameCount + 5;
                while(eventLogState == null && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect a 'success event'

            Assert.True(eventLogState.HasValue, "After letting the second upload finish, we expect to have received an event");
            Assert.That(eventLogState.Value, Is.EqualTo(1), "After letting the second upload finish, we expect to have received an 'uploaded' event");
            Assert.NotNull(eventLog, "After letting the second upload finish, we expect to have received a reference to a log");
            Assert.That(eventLog.ID, Is.EqualTo("testLog2"), "After letting the second upload finish, we expect to have received the correct log");

            resetEventState();
            {
                int startFrame = Time.frameCount + 5;
                while(uploadOps.Count == 0 && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect it to have begun uploading log 3, which we finish

            Assert.That(uploadOps.Count, Is.EqualTo(1), "After letting the second upload finish, we expect to be uploading one entry");
            Assert.That(uploadOps[0].ID, Is.EqualTo("testLog3"), "After letting the second upload finish, we expect to be uploading the next entry");

            // While testLog3 uploads, the test expects log.log to be gone and log1.log to exist.
            Assert.False(File.Exists(this.UploaderCacheLogFilePath), "After letting the second upload finish, we expect it to have moved the log file @: " + this.UploaderCacheLogFilePath);
            Assert.True(File.Exists(this.GetUploaderUploadLogFilePath(1)), ("After letting the second upload finish, we expect it to have moved the log file to: " + this.GetUploaderUploadLogFilePath(1)));

            uploadOps[0].Finish();
            {
                int startFrame = Time.frameCount + 5;
                while(eventLogState == null && (Time.frameCount - startFrame) < 0) {
                    yield return false;
                }
            }

            // we expect a 'success event'

            Assert.True(eventLogState.HasValue, "After letting the third upload finish, we expect to have received an event");
            Assert.That(eventLogState.Value, Is.EqualTo(1), "After letting the third upload finish, we expect to have received an 'uploaded' event");
            Assert.NotNull(eventLog, "After letting the third upload finish, we expect to have received a reference to a log");
            Assert.That(eventLog.ID, Is.EqualTo("testLog3"), "After letting the third upload finish, we expect to have received the correct log");

            resetEventState();

            // After the last success the test expects both files to be gone.
            Assert.False(File.Exists(this.UploaderCacheLogFilePath), "After letting the second upload finish, we expect it to have moved the log file @: " + this.UploaderCacheLogFilePath);
            Assert.False(File.Exists(this.GetUploaderUploadLogFilePath(1)), ("After letting the second upload finish, we expect it to have moved the log file to: " + this.GetUploaderUploadLogFilePath(1)));
        }

        private void RegisterListeners() {}
        private void UnregisterListeners() {}

        /// <summary>
        /// Skipping the delete when the directory is absent keeps Directory.Delete from throwing on
        /// a clean start.
        /// </summary>
        private void RemoveData() {
            if(Directory.Exists(this.UploaderCacheDirectory)) {
                Directory.Delete(this.UploaderCacheDirectory, true);
            }
        }


        /// <summary>
        /// A new GameObject is created on every call and then configured; UploadOpFactoryFunc is
        /// how the bridge obtains each upload operation for a log.
        /// </summary>
        private AnalyticUploadBehaviour CreateMockBridge(int maxLogCount, int concurrentUploadCap, bool uploadingEnabled, UploadOpFactoryDelegate uploadFactoryCB) {
            AnalyticUploadBehaviour bridge = new GameObject(this.UploaderBridgeName).AddComponent<AnalyticUploadBehaviour>();
            bridge.MaxLoggerLogCount = maxLogCount;
            bridge.ConcurrentUploadCap = concurrentUploadCap;
            bridge.UploadingEnabled = uploadingEnabled;
            bridge.UploadOpFactoryFunc = uploadFactoryCB;

            return bridge;
        }

        /// <summary>
        /// Upload operation whose outcome is controlled by the test: its coroutine waits until
        /// Finish or MockError is called.
        /// </summary>
        private class MockAnalyticUploadOp : AnalyticUploadOp {
            private ILog log;
            private bool canFinish;
            private string errorMsg;

            /// <summary>
            /// Stores the coroutine in the inherited curOp field, so the base class can step it.
            /// </summary>
            public MockAnalyticUploadOp(ILog log) {
                this.log = log;
                this.curOp = this.UploadLogic();
            }
			public override ILog Log {
                get
                {
                    return this.log;
                }
            }

            /// <summary>
            /// Yields false on every step until a finish is requested, then either ends normally or
            /// throws.
            /// </summary>
            private IEnumerator UploadLogic() {
                while(!this.canFinish) {
                    yield return false;
                }

                // A null or empty message counts as success, which is how Finish ends the
                // operation without an error.
                if(!String.IsNullOrEmpty(this.errorMsg)) {
                    throw new Exception(this.errorMsg);
                }
            }

            /// <summary>
            /// Requests a successful end; the result appears on the operation's next step, not
            /// during this call.
            /// </summary>
            public void Finish() {
                this.PerformFinish(null);
            }
            /// <summary>
            /// Requests a failing end; the message becomes the thrown exception's text.
            /// </summary>
            public void MockError(string errorMsg) {
                this.PerformFinish(errorMsg);
            }
            /// <summary>
            /// Both public methods pass through here, so the stop flag and message are always set
            /// in one call.
            /// </summary>
            private void PerformFinish(string errorMsg) {
                this.canFinish = true;
                this.errorMsg = errorMsg;
            }
        }
    }
}
