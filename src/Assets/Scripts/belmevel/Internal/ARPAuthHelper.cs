/*
 * Exposes the shared server auth settings and mirrors their unlock code in PlayerPrefs, restoring
 * the saved code the first time the controller is touched.
 */
using Zenvoro.Content.ARP;
using UnityEngine;

namespace belmevel.Internal
{
	public class ARPAuthHelper
	{
		private static IServerAuthController cachedAuthPrefs;

		public static IServerAuth AuthPrefs { get { return AuthController; } }

		private static IServerAuthController AuthController
		{
			get
			{
				if (cachedAuthPrefs == null)
				{
					// The field is assigned before InitFromCache because InitFromCache calls
					// SetUnlockCode, which reads AuthController again; while the field is still
					// null, that read would recurse.
					cachedAuthPrefs = ServerAuthManager.GetAuthPrefsController();
					InitFromCache();
				}
				return cachedAuthPrefs;
			}
		}

		public static void SetUnlockCode(string toCode)
		{
			AuthController.UnlockCode = toCode;
			SetCachedUnlockCode(toCode);
		}

		public static string GetUnlockCode()
		{
			return AuthPrefs.UnlockCode;
		}

		#region uc_storage

		private static void InitFromCache()
		{
			SetUnlockCode(GetCachedUnlockCode());
		}

		private static void SetCachedUnlockCode(string toCode)
		{
			PlayerPrefs.SetString("belmevel.prefs.uc", toCode);
			PlayerPrefs.Save();
		}

		private static string GetCachedUnlockCode()
		{
			return PlayerPrefs.GetString("belmevel.prefs.uc", string.Empty);
		}

		#endregion

	}
}
