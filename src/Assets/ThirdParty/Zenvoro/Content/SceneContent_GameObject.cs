/*
 * Ties a SceneContent node to a Unity game object. The node's active state and name are copied
 * onto the object, and a transform interaction lets "Transform" requests reparent the object or
 * activate it or a child found by path. With destroyOnUnload, the object is destroyed only after
 * the base unload routine has unloaded all children and interactions.
 */
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content
{
	/// <summary>
	/// Scene content backed by a game object: transform requests move and show it, unloading may destroy it.
	/// </summary>
	public class SceneContent_GameObject : SceneContent, ISceneContent_GameObject
	{
		private GameObject gameObject;
		private bool destroyOnUnload;

		public SceneContent_GameObject(GameObject gameObject, bool destroyOnUnload)
		{
			this.gameObject = gameObject;
			this.destroyOnUnload = destroyOnUnload;
			// Without a game object no transform interaction is added, so "Transform" requests go
			// unhandled.
			if (gameObject != null)
			{
				this.AddSceneContentInteraction(new TransformInteraction(gameObject));
			}
		}

		public GameObject GameObject
		{
			get { return this.gameObject; }
		}

		public override bool IsActive
		{
			get { return base.IsActive; }
			set
			{
				// The base setter updates the children before this object is switched.
				base.IsActive = value;
				if (this.gameObject != null)
				{
					this.gameObject.SetActive(value);
				}
			}
		}

		public override void SetName(string toName)
		{
			base.SetName(toName);
			if (this.gameObject != null)
			{
				// Uses the stored name rather than the argument, so a null name gives the object
				// an empty name.
				this.gameObject.name = this.Name;
			}
		}

		protected override void OnUnloaded()
		{
			if (this.destroyOnUnload && this.gameObject != null)
			{
				Object.DestroyImmediate(this.gameObject);
			}
		}

		private class TransformInteraction : ISceneContentInteraction, ISceneContentInteraction_Transform
		{
			private GameObject target;

			public TransformInteraction(GameObject target)
			{
				this.target = target;
			}

			public ISimpleOp GetUnloadOp()
			{
				// There is no unload work; the base unload routine skips a null op.
				return null;
			}

			public void SetParent(Transform toParent)
			{
				if (this.target != null)
				{
					// Assigning transform.parent keeps the object's world position, and null moves
					// it to the scene root.
					this.target.transform.parent = toParent;
				}
			}

			public void SetActive(bool state)
			{
				if (this.target != null)
				{
					this.target.SetActive(state);
				}
			}

			public void SetActive(string childPath, bool state)
			{
				// Transform.Find takes a path relative to the object; a missing object or child
				// does nothing.
				Transform child = this.target == null ? null : this.target.transform.Find(childPath);
				if (child != null)
				{
					child.gameObject.SetActive(state);
				}
			}
		}
	}
}
