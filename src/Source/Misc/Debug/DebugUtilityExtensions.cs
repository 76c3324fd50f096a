/*
 * Adds a string extension that wraps text in a rich-text color tag.
 */
namespace UnityEngine
{
	using UnityEngine;

	public static class DebugUtilityExtensions
	{
		public static string InRichColor(this string str, Color32 col)
		{
			return Zenvoro.Misc.Debug.DebugUtility.GenerateMessageStr(str, col);
		}
	}
}
