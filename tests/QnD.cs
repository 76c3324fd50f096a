// The project's own test attributes (QnD: "quick and dirty"), run by NUnit. [QnDTestFixture] marks a
// fixture class; [QnDSetup] and [QnDTearDown] run before and after each [QnDTest]. A [QnDTest] that
// returns IEnumerator is stepped one engine frame per yield (a yielded IEnumerator is stepped nested),
// up to a frame cap. Around each test the engine stand-in's folders are set: Application.dataPath is
// this tests folder (test data), the cache and persistent folders a fresh temporary folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Commands;

namespace eldalio.Tests
{
	/// <summary>
	/// As an ITestAction targeting tests, it runs QnDEngine.Begin and End around every test of the
	/// marked class.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class QnDTestFixtureAttribute : TestFixtureAttribute, ITestAction
	{
		public ActionTargets Targets { get { return ActionTargets.Test; } }

		public void BeforeTest(ITest test)
		{
			QnDEngine.Begin();
		}

		public void AfterTest(ITest test)
		{
			QnDEngine.End();
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class QnDSetupAttribute : SetUpAttribute {}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class QnDTearDownAttribute : TearDownAttribute {}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class QnDTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod
	{
		/// <summary>
		/// Only frames that step the engine are counted; nested enumerators pushed onto the stack
		/// do not count.
		/// </summary>
		public const int FrameCap = 20000;

		public TestMethod BuildFrom(IMethodInfo method, Test suite)
		{
			TestMethod test = new TestMethod(method, suite);
			test.Seed = Randomizer.CreateRandomizer().Next();
			// Falls back to the declaring type's name when no suite is given.
			test.FullName = (suite != null ? suite.FullName : method.TypeInfo.FullName) + "." + test.Name;
			// A wrong signature marks the test invalid instead of throwing, so NUnit still lists
			// it with the reason.
			if (method.GetParameters().Length > 0)
			{
				test.MakeInvalid("a QnDTest takes no arguments");
			}
			else if (method.ReturnType.Type != typeof(void) && method.ReturnType.Type != typeof(IEnumerator))
			{
				test.MakeInvalid("a QnDTest returns void or IEnumerator");
			}
			// Other attributes on the method, such as a category, still apply to the built test.
			test.ApplyAttributesToTest(method.MethodInfo);
			return test;
		}

		public TestCommand Wrap(TestCommand command)
		{
			// Only the test is kept from the given command. As an IWrapTestMethod this runs inside
			// NUnit's setup and teardown, so QnDSetup and QnDTearDown still surround it.
			return new QnDTestCommand((TestMethod)command.Test);
		}

		private class QnDTestCommand : TestCommand
		{
			private TestMethod testMethod;

			public QnDTestCommand(TestMethod testMethod) : base(testMethod)
			{
				this.testMethod = testMethod;
			}

			public override TestResult Execute(TestExecutionContext context)
			{
				// A void test finishes here. An IEnumerator test has only been created and does
				// nothing until Step drives it.
				object result = this.testMethod.Method.Invoke(context.TestObject, null);
				if (result is IEnumerator)
				{
					Step((IEnumerator)result);
				}
				// as in Unity's NUnit 2: an assertion the test caught itself does not fail it
				context.CurrentResult.AssertionResults.Clear();
				// Reaching this line means no exception escaped the test, so the result is set to
				// success.
				context.CurrentResult.SetResult(ResultState.Success);
				return context.CurrentResult;
			}

			private static void Step(IEnumerator routine)
			{
				// A yielded IEnumerator is pushed and stepped in the same pass. When it ends it is
				// popped and its parent resumes without a frame passing, as when OpenPage yields
				// Until.
				Stack<IEnumerator> stack = new Stack<IEnumerator>();
				stack.Push(routine);
				int frames = 0;
				try
				{
					while (stack.Count > 0)
					{
						IEnumerator top = stack.Peek();
						if (!top.MoveNext())
						{
							stack.Pop();
							continue;
						}
						if (top.Current is IEnumerator)
						{
							stack.Push((IEnumerator)top.Current);
							continue;
						}
						// The 20001st counted frame fails the test.
						if (++frames > FrameCap)
						{
							Assert.Fail("frame cap: the test still ran after {0} frames", FrameCap);
						}
						UnityEngine.Engine.Step();
					}
				}
				finally
				{
					// Enumerators still on the stack after a failure are disposed, which runs the
					// pending finally blocks of C# iterators.
					while (stack.Count > 0)
					{
						IDisposable disposable = stack.Pop() as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
			}
		}
	}

	public static class QnDEngine
	{
		/// <summary>
		/// Found once per process and reused by every test.
		/// </summary>
		private static string testsDir;
		private static string tempDir;

		public static string TestsDir
		{
			get
			{
				if (testsDir == null)
				{
					testsDir = FindTestsDir();
				}
				return testsDir;
			}
		}

		public static void Begin()
		{
			// A new GUID folder per test keeps cache and persistent data from leaking between
			// tests.
			tempDir = Path.Combine(Path.GetTempPath(), "zenvoro-tests", Guid.NewGuid().ToString("N"));
			string cache = Path.Combine(tempDir, "cache");
			string persistent = Path.Combine(tempDir, "persistent");
			Directory.CreateDirectory(cache);
			Directory.CreateDirectory(persistent);
			UnityEngine.Engine.DataPath = TestsDir;
			UnityEngine.Engine.StreamingAssetsPath = TestsDir + "/StreamingAssets";
			UnityEngine.Engine.TemporaryCachePath = cache;
			UnityEngine.Engine.PersistentDataPath = persistent;
		}

		public static void End()
		{
			// The engine is reset before its folders are deleted.
			UnityEngine.Engine.Reset();
			// A folder that cannot be deleted is left in place; cleanup never fails a test.
			try
			{
				if (tempDir != null && Directory.Exists(tempDir))
				{
					Directory.Delete(tempDir, true);
				}
			}
			catch (IOException) {}
			catch (UnauthorizedAccessException) {}
			// Cleared so an End without a matching Begin deletes nothing.
			tempDir = null;
		}

		private static string FindTestsDir()
		{
			Assembly assembly = typeof(QnDEngine).Assembly;
			// Walks up from the assembly's folder to the first folder holding the project file.
			for (DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(assembly.Location)); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "Zenvoro.Tests.csproj")))
				{
					return dir.FullName;
				}
			}
			// Used only when no project file is found above the assembly. Trailing separators are
			// trimmed so paths built as DataPath + "/..." get a single slash.
			foreach (AssemblyMetadataAttribute meta in assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
			{
				if (meta.Key == "ZenvoroTestsDir" && Directory.Exists(meta.Value))
				{
					return meta.Value.TrimEnd('/', '\\');
				}
			}
			throw new DirectoryNotFoundException("no folder holding Zenvoro.Tests.csproj above " + assembly.Location);
		}
	}
}
