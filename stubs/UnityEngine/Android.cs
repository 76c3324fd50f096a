// Stand-in for the Unity engine's Android Java bridge. On the Android platform setting a static call goes to the
// stand-in of that Java class (AndroidJava.Classes), which answers as the Java side would and calls back through
// UnitySendMessage; on any other platform there is no Java VM and, as in the editor, the class is not found.
// Each call is recorded in AndroidJava.Calls (and logged).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {

	public class AndroidJavaException : Exception {
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaClass : IDisposable {
		readonly string className;
		readonly Func<string, object[], object> java;

		public AndroidJavaClass(string className) {
			if (Application.platform != RuntimePlatform.Android || !AndroidJava.Classes.TryGetValue(className, out this.java)) {
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
			this.className = className;
		}

		public void CallStatic(string methodName, params object[] args) { this.CallStatic<object>(methodName, args); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) {
			string call = string.Format("{0}.{1}({2})", this.className, methodName, string.Join(", ", args.Select(a => a is string ? "'" + a + "'" : Convert.ToString(a))));
			AndroidJava.Calls.Add(call);
			Debug.Log("[Android] " + call);
			return (ReturnType)this.java(methodName, args);
		}
		public void Dispose() { }
	}

	public static class AndroidJNI {
		/// <summary>A reference to the class (dotted or slashed name) when the device has it, else zero.</summary>
		public static IntPtr FindClass(string name) {
			return Application.platform == RuntimePlatform.Android && AndroidJava.Classes.ContainsKey(name.Replace('/', '.')) ? new IntPtr(1) : IntPtr.Zero;
		}
	}

	public static class AndroidJava {
		/// <summary>The Java classes the device has: class name to (method, args) => result.</summary>
		public static readonly Dictionary<string, Func<string, object[], object>> Classes = new Dictionary<string, Func<string, object[], object>> {
			{ "brilarex.unity.UnityDialogBridge", AndroidStandIn.UnityDialogBridge.Call },
			{ "SharerBridge", AndroidStandIn.SharerBridge.Call },
			{ "zenvoro.com.unitypush.UnityGCMRegistrar", AndroidStandIn.UnityGCMRegistrar.Call }
		};
		public static readonly List<string> Calls = new List<string>();

		public static void UnitySendMessage(string objectName, string methodName, string message) {
			GameObject go = GameObject.Find(objectName);
			if (go == null) Debug.LogWarning("UnitySendMessage: no object " + objectName);
			else go.SendMessage(methodName, message);
		}
	}
}
