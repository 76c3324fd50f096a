/*
 * Exposes a single InteractionEvent of type InteractionEventHandler for subscribers.
 */
namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_EventBroadcaster
	{
		#region === Events ===
		event InteractionEventHandler InteractionEvent;
		#endregion
	}
}
