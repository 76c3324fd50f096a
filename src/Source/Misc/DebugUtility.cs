namespace Zenvoro.Misc.Debug
{
	using System;
	using UnityEngine;

	/******************************************************************************
	 * DebugUtility
	 * 	Provides a fairly transparent debug logging utility that allows for maximum 
	 * 	visibility in the Unity console.
	 * 
	 * 	Example Usage
	 * 	-------------
	 *	🠚 Print a message without color: `DebugUtility.Log("Hello!");`
	 *	🠚 Print a message with color: `DebugUtility.Log("Hello!".InRichColor(Color.blue));`
	 *****************************************************************************/
	public class DebugUtility
	{
		/// <summary>
		/// Wraps the text in a Unity rich-text color tag. E.g. Color32(255, 0, 0, 255) gives
		/// "&lt;color=#FF0000&gt;msg&lt;/color&gt;"; alpha is dropped.
		/// </summary>
		public static string GenerateMessageStr(object message, Color32 textColor)
		{
			return PerformGenerateMessageStr(message, textColor);
		}

		public static void Log(object message)
		{
			DebugUtility.PerformLog(message, null, null);
		}

		/// <summary>
		/// A literal null second argument matches both this and the Color32? overload and won't
		/// compile without a cast.
		/// </summary>
		public static void Log(object message, UnityEngine.Object context)
		{
			DebugUtility.PerformLog(message, null, context);
		}

		public static void Log(object message, Color32? textColor)
		{
			DebugUtility.PerformLog(message, textColor, null);
		}

		public static void Log(object message, Color32? textColor, UnityEngine.Object context)
		{
			DebugUtility.PerformLog(message, textColor, context);
		}

		public static void LogError(object message)
		{
			DebugUtility.PerformLogError(message, null, null);
		}

		public static void LogError(object message, UnityEngine.Object context)
		{
			DebugUtility.PerformLogError(message, null, context);
		}

		public static void LogError(object message, Color32? textColor)
		{
			DebugUtility.PerformLogError(message, textColor, null);
		}

		public static void LogError(object message, Color32? textColor, UnityEngine.Object context)
		{
			DebugUtility.PerformLogError(message, textColor, context);
		}

		public static void LogWarning(object message)
		{
			DebugUtility.PerformLogWarning(message, null, null);
		}

		public static void LogWarning(object message, UnityEngine.Object context)
		{
			DebugUtility.PerformLogWarning(message, null, context);
		}

		public static void LogWarning(object message, Color32? textColor)
		{
			DebugUtility.PerformLogWarning(message, textColor, null);
		}

		public static void LogWarning(object message, Color32? textColor, UnityEngine.Object context)
		{
			DebugUtility.PerformLogWarning(message, textColor, context);
		}

		public static void LogException(System.Exception exception)
		{
			DebugUtility.PerformLogException(exception, null);
		}

		public static void LogException(System.Exception exception, UnityEngine.Object context)
		{
			DebugUtility.PerformLogException(exception, context);
		}

		// <summary>
		// Private method to perform `Log`
		// </summary>
		private static void PerformLog(object message, Color32? textColor, UnityEngine.Object context)
		{
			UnityEngine.Debug.Log(PerformGenerateMessageStr(message, textColor), context);
		}

		// <summary>
		// Private method to perform `LogError`
		// </summary>
		private static void PerformLogError(object message, Color32? textColor, UnityEngine.Object context)
		{
			UnityEngine.Debug.LogError(PerformGenerateMessageStr(message, textColor), context);
		}

		// <summary>
		// Private method to perform `LogWarning`
		// </summary>
		private static void PerformLogWarning(object message, Color32? textColor, UnityEngine.Object context)
		{
			UnityEngine.Debug.LogWarning(PerformGenerateMessageStr(message, textColor), context);
		}

		// <summary>
		// Private method to perform `LogException`
		// </summary>
		private static void PerformLogException(Exception exception, UnityEngine.Object context)
		{
			// Passed straight through with no color, so the console keeps the exception and its
			// stack trace.
			UnityEngine.Debug.LogException(exception, context);
		}

		// <summary>
		// Performs generation of a color-coded message similar to what will
		// be passed into a Unity log statement.
		// </summary>
		private static string PerformGenerateMessageStr(object message, Color32? textColor)
		{
			// Substituted so ToString below can't be called on null.
			if (message == null)
			{
				message = "Null";
			}

			string result;
			if (textColor.HasValue)
			{
				result = string.Format("<color={0}>{1}</color>", ColorToHex(textColor.Value, false), message);
			}
			else
			{
				result = message.ToString();
			}

			return result;
		}

		// <summary>
		// Returns hex string to use as color value
		// </summary>
		private static string ColorToHex(Color32 c, bool alpha)
		{
			// Two uppercase, zero-padded hex digits per channel, e.g. 10 becomes "0A".
			const string formatS = "X2";
			return string.Format("#{0}{1}{2}{3}",
        		c.r.ToString(formatS),
        		c.g.ToString(formatS),
        		c.b.ToString(formatS),
			    alpha ? c.a.ToString(formatS) : string.Empty);
		}
	}
}
