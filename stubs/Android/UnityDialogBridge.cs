// Stand-in for the Java class brilarex.unity.UnityDialogBridge, the app's Android dialog plugin. A dialog is shown on
// the console as "Dialog TAG: title / message [button] ..."; the console line "dialog TAG BUTTON" presses a button,
// which the plugin reports to its Unity receiver object as AlertDismissed("BUTTON|TAG").
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AndroidStandIn {

	static class UnityDialogBridge {
		static readonly Func<string, bool> reader = Press;
		static readonly Dictionary<int, string[]> open = new Dictionary<int, string[]>();
		static string receiver = string.Empty;

		internal static object Call(string method, object[] args) {
			switch (method) {
				case "Binding_SetUnityReceiverName": receiver = (string)args[0]; break;
				case "Binding_ShowDialog": Show((int)args[0], (string)args[1], (string)args[2], args.Skip(3).Cast<string>().Where(b => !string.IsNullOrEmpty(b)).ToArray()); break;
				case "Binding_DestroyInstance": open.Clear(); break;
				default: throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method);
			}
			return null;
		}

		static void Show(int tag, string title, string msg, string[] buttons) {
			open[tag] = buttons;
			if (!Engine.ConsoleReaders.Contains(reader)) Engine.ConsoleReaders.Add(reader);
			ConsoleInput.WriteLine(string.Format("Dialog {0}: {1} / {2} {3}", tag, title, msg, string.Join(" ", buttons.Select(b => "[" + b + "]"))));
		}

		static bool Press(string line) {
			string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			int tag;
			if (words.Length < 3 || words[0] != "dialog" || !int.TryParse(words[1], out tag)) return false;
			string[] buttons;
			if (!open.TryGetValue(tag, out buttons) || !buttons.Contains(words[2])) {
				ConsoleInput.WriteLine("No dialog " + tag + " with a button " + words[2]);
				return true;
			}
			open.Remove(tag);
			AndroidJava.UnitySendMessage(receiver, "AlertDismissed", words[2] + "|" + tag);
			return true;
		}
	}
}
