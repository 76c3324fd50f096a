// Stand-in for the Java class zenvoro.com.unitypush.UnityGCMRegistrar, the app's Android push plugin: after init
// with a sender ID, register obtains a registration ID from the push service and keeps it.
using System;
using UnityEngine;

namespace AndroidStandIn {

	static class UnityGCMRegistrar {
		static string senderID;
		static string registrationID = string.Empty;

		internal static object Call(string method, object[] args) {
			switch (method) {
				case "doLog": Debug.Log("UnityGCMRegistrar: " + args[0]); return null;
				case "init": senderID = (string)args[0]; return null;
				case "register":
					if (!string.IsNullOrEmpty(senderID) && registrationID.Length == 0) registrationID = "APA91b" + Guid.NewGuid().ToString("N");
					return null;
				case "isRegistered": return registrationID.Length > 0;
				case "getRegistrationID": return registrationID;
				default: throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method);
			}
		}
	}
}
