using System;

namespace Zenvoro.Content.Extensions
{
	public static class ContentPlatformExtensions
	{
		#region ToContentPlatform

		/// <summary>
		/// Extension form of ContentPlatformHelper.Convert, giving the same mapping and the same
		/// Unknown fallback.
		/// </summary>
		public static ContentPlatform ToContentPlatform(this UnityEngine.RuntimePlatform runtimePlatform)
		{
			return ContentPlatformHelper.Convert(runtimePlatform);
		} // End of ContentPlatformExtensions.ToContentPlatform

		#endregion
	} // End of ContentPlatformExtensions
} // End of namespace Zenvoro.Content.Extensions
