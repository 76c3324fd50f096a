/*
 * Signatures for content interaction events and requests. The two SceneContent delegates carry the
 * source content first, then the same target name, category, event or method name and parameters
 * as the two handlers that lack it.
 */
namespace Zenvoro.Content
{
	#region === Delegates ===

	public delegate void SceneContentInteractionDelegate(ISceneContent fromContent, string category, string eventName, params object[] parameters);
	public delegate void SceneContentInteractionRequestDelegate(ISceneContent fromContent, string forContentName, string category, string methodName, params object[] parameters);

	public delegate void InteractionEventHandler(string category, string eventName, params object[] parameters);
	public delegate void InteractionRequestHandler(string forContentName, string category, string methodName, params object[] parameters);
	#endregion
}
