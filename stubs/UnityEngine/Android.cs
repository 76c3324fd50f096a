// Stand-in for the Unity engine's Android Java bridge. On the Android platform setting a static call goes to the
// stand-in of that Java class (AndroidJava.Classes), which answers as the Java side would and calls back through
// UnitySendMessage; on any other platform there is no Java VM and, as in the editor, the class is not found.
using System;
using System.Collections.Generic;

namespace UnityEngine {

	public class AndroidJavaException : Exception {
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaClass : IDisposable {
		readonly Func<string, object[], object> java;

		public AndroidJavaClass(string className) {
			if (Application.platform != RuntimePlatform.Android || !AndroidJava.Classes.TryGetValue(className, out this.java)) {
				throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
			}
		}

		public void CallStatic(string methodName, params object[] args) { this.java(methodName, args); }
		public void Dispose() { }
	}

	public static class AndroidJava {
		/// <summary>The Java classes the device has: class name to (method, args) => result.</summary>
		public static readonly Dictionary<string, Func<string, object[], object>> Classes = new Dictionary<string, Func<string, object[], object>> {
			{ "brilarex.unity.UnityDialogBridge", AndroidStandIn.UnityDialogBridge.Call }
		};

		public static void UnitySendMessage(string objectName, string methodName, string message) {
			GameObject go = GameObject.Find(objectName);
			if (go == null) Debug.LogWarning("UnitySendMessage: no object " + objectName);
			else go.SendMessage(methodName, message);
		}
	}
}
