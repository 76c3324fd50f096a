/*
 * Exposes a single InteractionRequest event of type InteractionRequestHandler for subscribers.
 */
namespace Zenvoro.Content
{
	public interface ISceneContentInteraction_RequestBroadcaster
	{
		#region === Events ===
		event InteractionRequestHandler InteractionRequest;
		#endregion
	}
}
