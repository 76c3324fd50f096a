/*
 * Checks that Log copies, shared copies and cache-string round trips keep their fields and params,
 * by building identical logs with a factory lambda and comparing them field by field. Setup and
 * teardown both run the listener and data-removal hooks, so each test starts and ends from the
 * same state. AssertLogsDontMatch works by running AssertLogsMatch and expecting it to throw.
 */
using System.Collections.Generic;

using eldalio.Tests;

namespace Zenvoro.Analytics {

	[QnDTestFixture]
	
	public class LogTests {
		public LogTests () {}
		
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
		
		[QnDTest]
		public void LogTests_Basic () {
			Log aLog = new Log(), bLog = new Log(); 
			string testPrefix = null;
			// Each call returns a new Log with the same fields and params "a" and "b", so two
			// calls give equal but separate instances.
			System.Func<Log> createLog = () => {
				Log log = new Log();
				log.ID = "MyID";
				log.EventName = "MyEventName";
				log.Message = "MyEventMessage";
				log.Value = 123456789;
				log.TimeStamp = new System.DateTime(123456789L);
				log.Duration = new System.TimeSpan(123456789L);
				
				log.SetParam("a", "MyValA");
				log.SetParam("b", "MyValB");
				
				return log;
			};
			
			
			
			//
			// minor cases
			//
			bLog = createLog();
			
			testPrefix = "test 1: ";
			aLog = createLog();
			AssertLogsMatch(aLog, bLog, testPrefix + "Initial Logs: ");
			aLog.RemoveParam("a");
			// Only aLog loses "a", so the params counts differ (1 against 2) and the match must
			// fail.
			AssertLogsDontMatch(aLog, bLog, testPrefix + "Remove Param: ");
			
			testPrefix = "test 2: ";
			bLog = createLog();
			aLog = new Log(bLog);
			AssertLogsMatch(aLog, bLog, testPrefix + "Initial Logs: ");
			aLog.RemoveParam("a");
			AssertLogsDontMatch(aLog, bLog, testPrefix + "Remove Param: ");
			
			testPrefix = "test 3: ";
			bLog = createLog();
			// With the second argument true, removing "a" from aLog is expected to still match
			// bLog, so the test treats the params as shared rather than copied.
			aLog = new Log(bLog, true);
			AssertLogsMatch(aLog, bLog, testPrefix + "Initial Logs: ");
			aLog.RemoveParam("a");
			AssertLogsMatch(aLog, bLog, testPrefix + "Remove Param: ");
			
			testPrefix = "test 4: ";
			bLog = createLog();
			// Round-trips bLog through ToCacheString and CreateFromCacheString, so the parsed log
			// must equal the source.
			aLog = Log.CreateFromCacheString(bLog.ToCacheString());
			AssertLogsMatch(aLog, bLog, testPrefix + "Initial Logs: ");
			aLog.RemoveParam("a");
			AssertLogsDontMatch(aLog, bLog, testPrefix + "Remove Param: ");

			testPrefix = "test 5: ";
			bLog = createLog();
			// Percent signs, newlines in keys and values, and an encoded URL test whether escaping
			// survives both copying and the cache string.
			bLog.SetParam("c", "%20");
			bLog.SetParam("d", "%a");
			bLog.SetParam("E", "e\ne");
			bLog.SetParam("F\nF", "f");
			bLog.SetParam("G", "http://google.com/search?is+mars+better+than+snickers%3F");
			aLog = new Log(bLog);
			AssertLogsMatch(aLog, bLog, testPrefix + "Edge cases from copy: ");
			aLog = Log.CreateFromCacheString(bLog.ToCacheString());
			AssertLogsMatch(aLog, bLog, testPrefix + "Edge cases from cache string: ");
		}

		void RegisterListeners () {
		}
		
		void UnregisterListeners () {
		}

		void RemoveData () {}

		/// <summary>
		/// Compares only ID, Message, TimeStamp, Value and Params. Two null logs match and return
		/// early.
		/// </summary>
		void AssertLogsMatch (ILog aLog, ILog bLog, string msgPrefix) {
			NUnit.Framework.Assert.That(aLog == null, NUnit.Framework.Is.EqualTo(bLog == null), msgPrefix+"both a and b should be null or not null");	
			if (aLog == null) return;
			
			NUnit.Framework.Assert.That(aLog.ID, NUnit.Framework.Is.EqualTo(bLog.ID), msgPrefix+"ID");
			NUnit.Framework.Assert.That(aLog.Message, NUnit.Framework.Is.EqualTo(bLog.Message), msgPrefix+"Message");
			NUnit.Framework.Assert.That(aLog.TimeStamp, NUnit.Framework.Is.EqualTo(bLog.TimeStamp), msgPrefix+"TimeStamp");
			NUnit.Framework.Assert.That(aLog.Value, NUnit.Framework.Is.EqualTo(bLog.Value), msgPrefix+"Value");
			
			NUnit.Framework.Assert.That(aLog.Params == null, NUnit.Framework.Is.EqualTo(bLog.Params == null), msgPrefix+"both a and b Params should be null or not null");
			if (aLog.Params != null) {
				Dictionary<string, string> aParams = aLog.Params, bParams = bLog.Params;
				NUnit.Framework.Assert.That(aParams.Count, NUnit.Framework.Is.EqualTo(bParams.Count), msgPrefix+"Params count");
				foreach (KeyValuePair<string, string> param in aParams) {
					// Equal counts plus every key of a being found in b mean both dictionaries
					// hold the same key set.
					NUnit.Framework.Assert.True(bParams.ContainsKey(param.Key), msgPrefix + "should have param");
					NUnit.Framework.Assert.That(aParams[param.Key], NUnit.Framework.Is.EqualTo(bParams[param.Key]), msgPrefix + "param should match for "+param.Key);
				}
			}
		}

		/// <summary>
		/// Passes only if AssertLogsMatch throws an exception with a non-empty message. Otherwise
		/// it throws its own exception.
		/// </summary>
		void AssertLogsDontMatch (ILog aLog, ILog bLog, string msgPrefix) {
			string diffMsg = null;
			try {
				AssertLogsMatch(aLog, bLog, msgPrefix);
			}
			catch (System.Exception e) {
				diffMsg = e.Message;
			}
			if (string.IsNullOrEmpty(diffMsg)) throw new System.Exception(msgPrefix + "logs appear to match");
		}
	}
}
