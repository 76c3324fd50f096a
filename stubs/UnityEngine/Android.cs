// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass, AndroidJNI) and for the Java classes
// that the app's Android plugins ship. There is a Java side only when the platform setting says Android: each static
// call is recorded in JavaSide.Calls and answered as the Java class does, calling back through UnitySendMessage.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class AndroidJavaException : Exception {
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable {
		internal string className;
		internal Type javaClass;

		public void CallStatic(string methodName, params object[] args) { this.Invoke(methodName, args); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return (ReturnType)this.Invoke(methodName, args); }
		public void Dispose() { }

		object Invoke(string methodName, object[] args) {
			string call = string.Format("{0}.{1}({2})", this.className, methodName, string.Join(", ", args.Select(a => a is string ? "'" + a + "'" : Convert.ToString(a))));
			JavaSide.Calls.Add(call);
			Debug.Log("[Android] " + call);
			MethodInfo m = this.javaClass.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public);
			if (m == null || m.GetParameters().Length != args.Length) throw new AndroidJavaException("java.lang.NoSuchMethodError: no static method " + methodName + " in " + this.className);
			try { return m.Invoke(null, args); }
			catch (TargetInvocationException e) { throw new AndroidJavaException(e.InnerException.Message); }
		}
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) {
			if (Application.platform != RuntimePlatform.Android) throw new AndroidJavaException("There is no Java VM on " + Application.platform);
			this.className = className;
			this.javaClass = JavaSide.Find(className);
			if (this.javaClass == null) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}
	}

	public static class AndroidJNI {
		public static IntPtr FindClass(string name) {
			Type found = Application.platform == RuntimePlatform.Android ? JavaSide.Find(name) : null;
			return found != null ? (IntPtr)found.MetadataToken : IntPtr.Zero;
		}
	}

	/// <summary>The Java classes of the app's Android plugins, by Java name, and the record of the calls made to them.</summary>
	public static class JavaSide {
		public static readonly List<string> Calls = new List<string>();
		static readonly Dictionary<string, Type> Classes = new Dictionary<string, Type> {
			{ "SharerBridge", typeof(SharerBridge) },
			{ "zenvoro.com.unitypush.UnityGCMRegistrar", typeof(UnityGCMRegistrar) },
			{ "brilarex.unity.UnityDialogBridge", typeof(UnityDialogBridge) },
		};

		internal static Type Find(string name) { return Classes.TryGetValue(name.Replace('/', '.'), out Type t) ? t : null; }

		static void UnitySendMessage(string gameObject, string methodName, string message) {
			GameObject go = GameObject.Find(gameObject);
			if (go != null) go.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>Starts the system's share chooser; the chooser belongs to the user and answers nothing.</summary>
		public static class SharerBridge {
			public static void attemptToShareMessage(string msg) { }
			public static void attemptToShare(string msg, string photoPath, string url) { }
			public static void attemptToShareURL(string msg, string url) { }
			public static void attemptToShareImage(string msg, string photoPath) { }
		}

		/// <summary>Registers with the push service for the sender ID given to init and keeps the registration ID.</summary>
		public static class UnityGCMRegistrar {
			static string senderID;
			static string registrationID = "";
			public static void doLog(string msg) { Debug.Log("UnityGCMRegistrar: " + msg); }
			public static void init(string gcmSenderID, bool showErrorDialogs) { senderID = gcmSenderID; }
			public static void register() { if (!string.IsNullOrEmpty(senderID) && registrationID.Length == 0) registrationID = "APA91b" + Guid.NewGuid().ToString("N"); }
			public static bool isRegistered() { return registrationID.Length > 0; }
			public static string getRegistrationID() { return registrationID; }
		}

		/// <summary>Shows an alert dialog; a console line "dialog BUTTON" presses one of its buttons, which answers
		/// "AlertDismissed" with "BUTTON|tag" to the receiver game object.</summary>
		public static class UnityDialogBridge {
			static string receiver = "";
			static int openTag;
			static string[] openButtons;

			public static void Binding_SetUnityReceiverName(string name) { receiver = name; }
			public static void Binding_DestroyInstance() { receiver = ""; openButtons = null; }
			public static void Binding_ShowDialog(int tag, string title, string msg, string cancelButton, string okButton, string neutralButton) {
				openTag = tag;
				openButtons = new[] { cancelButton, okButton, neutralButton }.Where(b => !string.IsNullOrEmpty(b)).ToArray();
				Console.WriteLine("[Dialog] {0} '{1}' '{2}' buttons: {3}", tag, title, msg, string.Join(" | ", openButtons));
				if (!Engine.ConsoleReaders.Contains(Press)) Engine.ConsoleReaders.Add(Press);
			}

			static readonly Func<string, bool> Press = line => {
				if (openButtons == null || !line.StartsWith("dialog ")) return false;
				string button = line.Substring("dialog ".Length).Trim();
				if (!openButtons.Contains(button)) return false;
				openButtons = null;
				UnitySendMessage(receiver, "AlertDismissed", button + "|" + openTag);
				return true;
			};
		}
	}
}
