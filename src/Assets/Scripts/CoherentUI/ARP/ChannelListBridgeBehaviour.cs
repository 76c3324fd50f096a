/*
 * Each request runs as its own coroutine with a new request operation built from the stored auth
 * prefs. It reports a start event, a progress event on every frame while the operation runs, and
 * then one response carrying the data, error and error code. Nothing stops two requests from
 * running at the same time.
 */
using System.Collections;
using belmevel.Internal;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Requests the channel list for the current unlock code and reports it.
	/// </summary>
	public class ChannelListBridgeBehaviour : MonoBehaviour, IChannelListBridge
	{
		public event SyncManagerChannelListRequestStartedDelegate ChannelListRequestStartedEvent;
		public event SyncManagerChannelListRequestProgressDelegate ChannelListRequestProgressEvent;
		public event ChannelListResponseDelegate ChannelListResponseEvent;

		public void RequestChannelList()
		{
			this.StartCoroutine(this.RequestChannelListLogic(new ChannelListRequestOp(ARPAuthHelper.AuthPrefs)));
		}

		private IEnumerator RequestChannelListLogic(ChannelListRequestOp op)
		{
			if (this.ChannelListRequestStartedEvent != null)
			{
				this.ChannelListRequestStartedEvent(op.UnlockCode);
			}
			// Progress is reported once per frame, even when the value has not changed.
			while (op.MoveNext())
			{
				if (this.ChannelListRequestProgressEvent != null)
				{
					this.ChannelListRequestProgressEvent(op.UnlockCode, op.Progress);
				}
				yield return null;
			}
			// This event fires once, on success and failure alike; listeners tell the two apart by
			// the error and error code.
			if (this.ChannelListResponseEvent != null)
			{
				this.ChannelListResponseEvent(op.UnlockCode, op.ChannelData, op.Error, op.ErrorCode);
			}
		}
	}
}
