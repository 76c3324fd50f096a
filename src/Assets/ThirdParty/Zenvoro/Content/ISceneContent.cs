/*
 * A node in a tree of loaded scene content, with a name, path, instance ID, active flag and
 * content level. It raises interaction events, reports whether it handles an interaction category,
 * and takes requests by category and method name. Overloads aim these at the parent or at children
 * matching a search pattern. Parent and child links change through Parent, AddChild and
 * RemoveChild.
 */
using eldalio.Operations;

namespace Zenvoro.Content
{
	public interface ISceneContent
	{
		#region === Events ===

		event SceneContentInteractionDelegate ContentInteractionEvent;
		event SceneContentInteractionRequestDelegate ContentInteractionRequest;
		#endregion

		#region === Get/Set Fields ===

		string Name
		{
			get;
		}

		string FullPath
		{
			get;
		}

		/// <summary>
		/// Gets a unique instance ID that is set at loading.
		/// </summary>
		/// <value>The instance ID.</value>
		string InstanceID
		{
			get;
		}

		bool IsActive
		{
			get; set;
		}

		int ContentLevel
		{
			get;
		}
		#endregion

		#region === Methods ===

		bool CanHandleInteraction(string categoryName);
		/// <summary>
		/// The arguments arrive as a params object array, so a call that passes none sends an empty
		/// array rather than null.
		/// </summary>
		bool InteractionRequest(string categoryName, string methodName, params object[] parameters);


		bool CanHandleInteraction(bool targetParent, string childrenSearchPattern, string categoryName);
		bool InteractionRequest(bool targetParent, string childrenSearchPattern, string categoryName, string methodName, params object[] parameters);

		IContentUnloadOp GetUnloadOp();
		#endregion

		#region === Children ===

		ISceneContent Parent { get; set; }

		ISceneContent[] Children { get; }

		ISceneContent FindChild(string name);
		ISceneContent[] FindChildren(string name);

		void AddChild(ISceneContent content);
		void RemoveChild(ISceneContent content);
		#endregion
	}
}
