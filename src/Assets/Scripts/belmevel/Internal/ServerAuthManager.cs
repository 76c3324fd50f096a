/*
 * Lazily creates one shared ServerAuth and hands it out as either interface; the controller cast
 * succeeds because ServerAuth implements both.
 */
using Zenvoro.Content.ARP;

namespace belmevel.Internal
{
	public class ServerAuthManager
	{
		private static ServerAuth cachedAuthPrefs;

		public static IServerAuth AuthPrefs { get { if (cachedAuthPrefs == null) { cachedAuthPrefs = new ServerAuth(); } return cachedAuthPrefs; } }

		public static IServerAuthController GetAuthPrefsController()
		{
			return AuthPrefs as IServerAuthController;
		}
	}
}
