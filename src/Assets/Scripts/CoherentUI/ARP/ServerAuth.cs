/*
 * Splits server settings into a read-only view and a controller. The controller redeclares the
 * server URL, token, platform and unlock code as settable. The two request URLs are not
 * redeclared, so they stay read-only on the controller too.
 */
using UnityEngine;
using belmevel;

namespace belmevel.Internal {
	public delegate void IServerAuthDelegate (IServerAuth auth);

	public interface IServerAuth {
		event IServerAuthDelegate UnlockCodeChangedEvent;

		string ServerURL { get; }
		string PageListRequestURL { get; }
		string ChannelListURL { get; }

		string ApiToken { get; }
		string Platform { get; }
		string UnlockCode { get; }
	}


	public interface IServerAuthController : IServerAuth {
		new string ServerURL { get; set; }

		new string ApiToken { get; set; }
		new string Platform { get; set; }

		new string UnlockCode { get; set;}
	}
}
