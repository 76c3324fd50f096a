/*
 * Special things to note:
 * 
 * 1) Persistent logging is stored at the default location of: tempCachePath/a/Identifier/log#.log - making log1.log highest priority logs here
 */

using eldalio.Operations;
using Zenvoro.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Logger = Zenvoro.Logging.Logger;

namespace Zenvoro.Analytics {
	/// <summary>
	/// Logs are written to log.log under RootDirectory. When that file is full it is moved to
	/// log{n}.log. Uploads read from the rotated file that sorts first, and each entry is commented
	/// out once it is done.
	/// </summary>
	public class AnalyticUploadBehaviour : MonoBehaviour, IAnalyticBridge {
		private bool enableUploads = true;

		/// <summary>
		/// Logging is stored within a file, this is the maximum number of logs stored within that file before making it an upload "ready" file.
		/// Change this value during runtime if best course of action.
		/// </summary>
		public int MaxLoggerLogCount = 50;

		/// <summary>
		/// This is serialized so it can be set per object. A value below 1 means there is no cap
		/// (see Update).
		/// </summary>
		[SerializeField]
		private int concurrentUploadCap = 3;

		/// <summary>
		/// Stores the registered logs uploads. They store the UploadOp and it's relative path to the logs location for comment clears.
		/// </summary>
		private List<AnalyticUploadOpMap> uploads = new List<AnalyticUploadOpMap>();
		/// <summary>
		/// This links an upload op to the logger and the uncommented index of its entry, so a
		/// finished upload comments out exactly that entry.
		/// </summary>
		private class AnalyticUploadOpMap {
			public IAnalyticUploadOp UploadOp;
			public Logger RelLogger;
			public int RelIndex;

			public AnalyticUploadOpMap() { }
		}

		#region cached vars
		/// <summary>
		/// Returns a logger object to be used for logging this analytics accumulation. Is null if the life it sees is that the current log is being uploaded (so it ideally begins anew)
		/// </summary>
		private Logger CurrentLogger {
			get {
				if(cachedLogger == null) {
					cachedLogger = new Logger(CurrentCacheLogPath);
				}
				return cachedLogger;
			}
		}
		private Logger cachedLogger;
		private Logger CurrentUploadingLogger {
			get {
				if(cachedUploadLogger == null) {
					cachedUploadLogger = FindNextUploadLogger();
				}
				return cachedUploadLogger;
			}
		}
		private Logger cachedUploadLogger;
		#endregion

		#region events
		public event AnalyticBridgeLogDelegate LoggedEvent;
		public event AnalyticBridgeLogUploadDelegate LogUploadedEvent;
		public event AnalyticBridgeLogUploadDelegate LogUploadStartedEvent;
		public event AnalyticBridgeLogUploadFailedDelegate LogUploadFailedEvent;
		#endregion

		#region IAnalyticBridge
		/// <summary>
		/// Unique identifier used to find this bridge. It's generally unnecessary to use this object again as bridge manager will find it.
		/// It is called identifier for a reason.
		/// </summary>
		public string Identifier {
			get {
				// All bridges whose GameObject has an empty name share "unknown", and therefore
				// share one cache directory.
				return (!string.IsNullOrEmpty(name) ? name : "unknown");
			}
		}

		/// <summary>
		/// The function used when attempting to upload.
		/// Provides the function used to provide the actual upload operation which actually wraps giving the generated actual http url.
		/// Which then in reality wraps the WebBridge which takes a string web url.
		/// </summary>
		public UploadOpFactoryDelegate UploadOpFactoryFunc {
			get;
			set;
		}

		public bool IsUploading {
			get {
				// This is true while any op is still in flight, even after UploadingEnabled has
				// been turned off.
				return uploads.Count > 0;
			}
		}

		public bool UploadingEnabled {
			get {
				return enableUploads;
			}
			set {
				if(enableUploads != value) {
					enableUploads = value;
				}
			}
		}

		public int ConcurrentUploadCap {
			get {
				return concurrentUploadCap;
			}
			set {
				concurrentUploadCap = value;
			}
		}
		#endregion

		#region mono lifecycle
		private void Update() {
			//update current uploads
			int i;
			// Each frame advances every unfinished op by one step.
			for(i = 0; i < uploads.Count; i++) {
				var uploadKVP = uploads[i];

				var curUpload = uploadKVP.UploadOp;
				if(!curUpload.IsDone) {
					curUpload.MoveNext();
				}

				//remove check
				if(curUpload.IsDone) {
					// The i-- keeps the loop on the same slot after removal, so the entry that
					// shifts into it is not skipped.
					uploads.RemoveAt(i--);

					//remove the log if it's uploaded it's done
					bool deleteUploaded = false;

					// On success the entry is dropped, and on InvalidData it is dropped too. Any
					// other failure leaves it uncommented, so FindNewUploadOp picks it up again on
					// a later frame.
					if(curUpload.Exception == null) {
						deleteUploaded = true;
						RaiseLogUploadedEvent(this, uploadKVP.UploadOp.Log);		//archived
					} else {
						var customException = curUpload.Exception as AnalyticUploadException;
						if(customException != null) {
							switch(customException.ErrCode) {
							case AnalyticUploadException.ErrType.InvalidData:
								deleteUploaded = true;		//we have some error with the log, no reason to keep it.
								break;
							}
						} else {
							//the error given is just the error message, not checking for any specific strings atm...need better exception handling
							deleteUploaded = false;
						}

						RaiseLogUploadFailedEvent(this, uploadKVP.UploadOp.Log, curUpload.Error);		//archived
					}

					//remove the log we've uploaded
					if(deleteUploaded) {
						//clear the uploaded log
						uploadKVP.RelLogger.CommentLog(uploadKVP.RelIndex);

						//remove the file if we consumed all of it's logs
						if(cachedUploadLogger != null && cachedUploadLogger.UncommentedLogCount == 0) {
							// The file is deleted only when the upload logger has no uncommented
							// entries left. Clearing the cache makes the next lookup open the next
							// rotated file.
							File.Delete(cachedUploadLogger.Filepath);
							cachedUploadLogger = null;
						}
					}
				}
			}

			//set new uploads
			while(UploadingEnabled && (ConcurrentUploadCap < 1 || uploads.Count < ConcurrentUploadCap)) {				//concurrent upload cap; if 0 is given concurrent uploads are unlimited.
				// Ops are added until the cap is reached or none are left. For example, with a cap
				// of 3 and 5 pending entries, three start this frame, because each call skips IDs
				// that are already uploading.
				var newUpload = FindNewUploadOp();
				if(newUpload == null) {
					break;
				}

				uploads.Add(newUpload);
				RaiseLogUploadStartedEvent(this, newUpload.UploadOp.Log);
			}
		}
		#endregion

		#region Bridge Receivers
		/// <summary>
		/// Perform an analytics log of the given log.
		/// </summary>
		public void Log(ILog log) {
			if(log != null) {
				//move this logger to the waiting to be uploaded list, remove current logger
				if(MaxLoggerLogCount > 0 && CurrentLogger.LogCount >= MaxLoggerLogCount) {
					// Rotation happens before the write, so a file holds at most MaxLoggerLogCount
					// entries. At 50, the 51st log starts a fresh log.log. A value of 0 or less
					// turns rotation off here.
					CacheCurrentLoggerForUploading();
					cachedLogger = null;
				}
				// Entries are stored as cache strings and parsed back with CreateFromCacheString
				// when they are uploaded.
				CurrentLogger.Log(Zenvoro.Analytics.Log.ToCacheString(log));

				RaiseLoggedEvent(this, log);
			}
		}
		#endregion

		#region Upload Utility
		private AnalyticUploadOpMap FindNewUploadOp() {
			if(UploadOpFactoryFunc == null) {
				return null;		//can't do anything without a factory func.
			}

			// Reading this can move the live log.log into a numbered file when no rotated file
			// exists yet (see FindNextUploadLogger).
			if(CurrentUploadingLogger == null) {
				return null;		//nothing to find
			}

			var logCommands = this.CurrentUploadingLogger.UncommentedLogs;
			for(int i = 0; i < logCommands.Length; i++) {
				//grab a valid log
				ILog curLog = Zenvoro.Analytics.Log.CreateFromCacheString(logCommands[i]);
				if(curLog == null) {
					// Entries that fail to parse are skipped without being commented out, so they
					// stay in the file.
					continue;
				}

				//check if we already have uploads for this log
				if(this.uploads.Exists(u => u.UploadOp.ID == curLog.ID)) {
					continue;
				}

				//create a new upload op...
				var curOp = UploadOpFactoryFunc(curLog);

				//perform sanity check
				if(curOp == null) {
					continue;
				}

				AnalyticUploadOpMap newOpMap = new AnalyticUploadOpMap();
				newOpMap.UploadOp = curOp;
				// The index is looked up by the entry's text, so it points at the first
				// uncommented entry with that text.
				newOpMap.RelIndex = this.CurrentUploadingLogger.UncommentedIndexOf(logCommands[i]);
				newOpMap.RelLogger = this.CurrentUploadingLogger;

				return newOpMap;
			}

			return null;
		}

		/// <summary>
		/// Returns the rotated file that sorts first, which is the lowest index. Returns null when
		/// the directory has no .log files.
		/// </summary>
		private Logger FindNextUploadLogger() {
			string[] cachedLogPaths = GetCachedLogFilePaths();			//gets names of the files

			if(cachedLogPaths.Length == 0) {
				return null;
			}

			for(int i = 0; i < cachedLogPaths.Length; i++) {
				string path = cachedLogPaths[i];

				//skip the primary logger usage
				if(Path.GetFileNameWithoutExtension(path) == "log") {
					continue;
				}

				//return first NON current logger file
				return new Logger(path);
			}

			//if we don't find anything real we should attempt to cache the log and call again
			CacheCurrentLoggerForUploading();
			// When only log.log exists, it has just been moved to a numbered file, so this second
			// call finds it.
			return FindNextUploadLogger();
		}

		/// <summary>
		/// Cache's the current logger (so we don't attempt logging to it any longer) for uploading.
		/// cachedLogger becomes null after this call, so a new file is used when logging again.
		/// </summary>
		private void CacheCurrentLoggerForUploading() {
			string logPath = CurrentCacheLogPath;
			// Nothing is moved before log.log exists, and cachedLogger is left as it is.
			if(File.Exists(logPath)) {
				string freeLoc = FindUnusedUploadLoggerFilePath();

				if(!string.IsNullOrEmpty(freeLoc)) {
					File.Move(logPath, freeLoc);
				}

				// Clearing this makes CurrentLogger open a fresh log.log on its next use.
				cachedLogger = null;
			}
		}

		/// <summary>
		/// Finds the first available path of the format where logs are stored to cache for the analytics: log{index}.log
		/// </summary>
		/// <returns>The unused upload logger file path.</returns>
		private string FindUnusedUploadLoggerFilePath() {
			string[] paths = GetCachedLogFilePaths();
			int nextIndex = -1;

			if(paths.Length == 0) {
				nextIndex = 1;		//just the default
			} else {
				// For example, [log.log, log1.log, log2.log] gives log2 here, and the method
				// returns log3.log. The length-first sort places log10 after log9.
				string lastPath = paths[paths.Length - 1];				//the paths generated are sorted, so we can just grab the last one to get the largest index
				string filename = Path.GetFileNameWithoutExtension(lastPath);
				if(filename == "log") {
					nextIndex = 1;
				} else {
					// For example, "log7" becomes "7", which gives 8. A suffix that does not parse
					// leaves -1, and the method returns an empty string.
					string subPath = filename.Substring(3);					//file format is: log{index}.log, remove the log, ensure not zero+1=1
					int temp;
					if(int.TryParse(subPath, out temp)) {
						nextIndex = temp + 1;
					}
				}
			}

			if(nextIndex != -1) {
				return String.Format("{0}/{1}{2}.log", RootDirectory, "log", nextIndex);
			} else {
				return string.Empty;
			}
		}
		#endregion

		#region Cached Log File Paths
		/// <summary>
		/// The path to the current logger file path.
		/// </summary>
		private string CurrentCacheLogPath {
			get {
				return string.Format("{0}/{1}", RootDirectory, "log.log");
			}
		}

		/// <summary>
		/// Root directory path to the where logs are cached to the temporary cache path.
		/// </summary>
		public string RootDirectory {
			get {
				// The identifier is escaped so it forms a single directory name; a space becomes
				// %20.
				return string.Format("{0}/a/{1}", Application.temporaryCachePath, Uri.EscapeDataString(this.Identifier));
			}
		}

		/// <summary>
		/// Gets all file paths within the logging directory that matches the expected name format.
		/// </summary>
		/// <returns>Queryable string array of file paths</returns>
		private string[] GetCachedLogFilePaths() {
			if(!Directory.Exists(RootDirectory)) {
				return new string[0];
			}

			// "log*" can also match other names. The .log check below narrows the result.
			string[] fileNames = Directory.GetFiles(RootDirectory, "log*", SearchOption.TopDirectoryOnly);
			if(fileNames.Length == 0) {
				return new string[0];
			}
			if(fileNames.Length > 1) {
				Array.Sort<string>(fileNames, (a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b));		//here we do a little trick so that we can quickly find the log with the largest index (which is the most recent according to our indexing scheme).
			}

			//ensure we stick to directory pattern
			var logFilePaths = new List<string>();
			for(int i = 0; i < fileNames.Length; i++) {
				string curFile = fileNames[i];
				if(!curFile.EndsWith(".log")) {
					continue;
				}
				logFilePaths.Add(curFile);
			}

			return logFilePaths.ToArray();
		}
		#endregion

		private void RaiseLoggedEvent(IAnalyticBridge bridge, ILog log) {
			// Copying to a local means a handler that unsubscribes between the check and the call
			// cannot leave the delegate null.
			var ourEvent = this.LoggedEvent;
			if(ourEvent != null) {
				ourEvent(bridge, log);
			}
		}

		private void RaiseLogUploadedEvent(IAnalyticBridge bridge, ILog log) {
			var ourEvent = this.LogUploadedEvent;
			if(ourEvent != null) {
				ourEvent(bridge, log);
			}
		}

		private void RaiseLogUploadStartedEvent(IAnalyticBridge bridge, ILog log) {
			var ourEvent = this.LogUploadStartedEvent;
			if(ourEvent != null) {
				ourEvent(bridge, log);
			}
		}

		private void RaiseLogUploadFailedEvent(IAnalyticBridge bridge, ILog log, string error) {
			var ourEvent = this.LogUploadFailedEvent;
			if(ourEvent != null) {
				ourEvent(bridge, log, error);
			}
		}
	}
}
