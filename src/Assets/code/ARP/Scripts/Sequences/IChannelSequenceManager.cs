/*
 * Declares the delegates, the state enum and the interfaces through which callers request channel
 * and scene (ARP) loads and unloads and follow their progress. ChannelSequenceBehaviour implements
 * them.
 */
using belmevel.Internal;

namespace Zenvoro.Content.ARP
{
	#region === Delegates ===

	public delegate void ChannelLoadedDelegate(ILoadedChannel loadedChannel);
	public delegate void ChannelDelegate(IChannelDBEntry channel);
	public delegate void ChannelProgressDelegate(IChannelDBEntry channel, float progress);
	public delegate void ChannelErrorDelegate(IChannelDBEntry channel, string error);

	public delegate void ARPDelegate(string id);
	public delegate void ARPProgressDelegate(string id, float progress);
	/// <summary>
	/// ChannelSequenceBehaviour passes the newly created scene player here.
	/// </summary>
	public delegate void ARPLoadedDelegate(string id, IARPSceneController loadedController);
	/// <summary>
	/// cancelled separates a cancelled load from a failed one; ChannelSequenceBehaviour always
	/// passes false.
	/// </summary>
	public delegate void ARPLoadFailedDelegate(string id, bool cancelled, string error);
	public delegate void ARPErrorDelegate(string id, string error);
	#endregion

	/// <summary>
	/// Unloaded is the zero value, so a new manager starts there. A load moves through Loading to
	/// Loaded, an unload through Unloading back to Unloaded, and a failed load falls back to
	/// Unloaded.
	/// </summary>
	public enum ChannelState
	{
		Unloaded = 0,
		Loading,
		Loaded,
		Unloading
	}

	/// <summary>
	/// State and events of the loading and unloading of the channel and of its scenes (ARPs).
	/// </summary>
	public interface IChannelSequenceStatus
	{
		#region === Events ===

		event ChannelDelegate ChannelLoadStartedEvent;
		event ChannelProgressDelegate ChannelLoadProgressEvent;
		event ChannelLoadedDelegate ChannelLoadedEvent;
		event ChannelErrorDelegate ChannelLoadFailedEvent;

		event ChannelDelegate ChannelUnloadStartedEvent;
		event ChannelProgressDelegate ChannelUnloadProgressEvent;
		event ChannelDelegate ChannelUnloadedEvent;
		event ChannelErrorDelegate ChannelUnloadFailedEvent;

		event ARPDelegate ARPLoadStartedEvent;
		event ARPProgressDelegate ARPLoadProgressEvent;
		event ARPLoadedDelegate ARPLoadedEvent;
		event ARPLoadFailedDelegate ARPLoadFailedEvent;

		event ARPDelegate ARPUnloadStartedEvent;
		event ARPProgressDelegate ARPUnloadProgressEvent;
		event ARPDelegate ARPUnloadedEvent;
		event ARPErrorDelegate ARPUnloadFailedEvent;
		#endregion

		#region === Get/Set Fields ===

		ChannelState CurrentState { get; }

		IChannelDBEntry CurrentChannel { get; }
		ILoadedChannel LoadedChannel { get; }
		IARPScenePlayer LoadedARPPlayer { get; }

		float ChannelLoadProgress { get; }
		float ARPLoadProgress { get; }
		float ARPUnloadProgress { get; }
		#endregion
	}

	/// <summary>
	/// Loads and unloads the channel and one scene (ARP) of it at a time.
	/// </summary>
	public interface IChannelSequenceManager : IChannelSequenceStatus
	{
		#region === Methods ===

		/// <summary>
		/// Each call only queues a request; results arrive through the events above.
		/// </summary>
		void StartLoadingChannelRequest(IChannelDBEntry channel);
		void StartUnloadingChannelRequest();

		void StartLoadingARPContentsRequest(string arpID);
		void StartUnloadingARPContentsRequest();
		#endregion
	}
}
