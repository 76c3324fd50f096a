/*
 * Builds a tree of scene content nodes, keeps parent and child links consistent whichever side
 * changes them, and routes string-named requests to typed interactions. The Parent setter,
 * AddChild and RemoveChild call each other; early returns end that round trip and refuse any link
 * that would form a cycle. Activation cascades down the tree through each child's IsActive setter.
 * Unloading is a stepped routine that unloads all children, then all interactions, and then calls
 * OnUnloaded for subclasses.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// A node of a scene's content tree. Children are found by path patterns ('a/b', '*', '**', 'a*', 'a**'),
	/// requests go to the interactions that handle their category and the interactions' events come back out.
	/// </summary>
	public class SceneContent : ISceneContent
	{
		/// <summary>
		/// Shared by all instances, including subclasses, so InstanceID values are "1", "2" and so
		/// on, in construction order.
		/// </summary>
		private static int lastInstanceID = 0;

		private string name = string.Empty;
		private int contentLevel;
		private bool isActive = true;
		private ISceneContent parent;
		private List<ISceneContent> children = new List<ISceneContent>();
		private List<ISceneContentInteraction> interactions = new List<ISceneContentInteraction>();

		public event SceneContentInteractionDelegate ContentInteractionEvent;
		public event SceneContentInteractionRequestDelegate ContentInteractionRequest;

		public SceneContent()
		{
			this.InstanceID = (++lastInstanceID).ToString();
		}

		#region Properties

		public string Name
		{
			get { return this.name; }
		}

		public string FullPath
		{
			// Joins names from the root down. For example, root "Scene", child "Car" and
			// grandchild "Wheel" give "Scene/Car/Wheel". A root with an empty name makes the path
			// start with "/", as in "/Car".
			get { return this.parent == null ? this.name : this.parent.FullPath + "/" + this.name; }
		}

		public string InstanceID { get; private set; }

		public int ContentLevel
		{
			get { return this.contentLevel; }
		}

		public virtual bool IsActive
		{
			get { return this.isActive; }
			set
			{
				this.isActive = value;
				// Each child is set through its own IsActive setter so subclass overrides run. The
				// loop uses a copy, so a setter that changes the children does not break it.
				foreach (ISceneContent child in this.children.ToArray())
				{
					child.IsActive = value;
				}
			}
		}

		public ISceneContent Parent
		{
			get { return this.parent; }
			set
			{
				// The early return for the same parent ends the round trip when AddChild assigns
				// Parent back to this node.
				if (value == this.parent)
				{
					return;
				}
				// Walks up from the new parent. Reaching this node means the link would form a
				// cycle, so the change is ignored without an error.
				for (ISceneContent p = value; p != null; p = p.Parent)
				{
					if (p == this)
					{
						return;
					}
				}

				ISceneContent oldParent = this.parent;
				// The field changes before the calls below. RemoveChild on the old parent then
				// sees that Parent no longer points at it and does not reset it to null. AddChild
				// on the new parent assigns the same value and stops at the early return.
				this.parent = value;
				if (oldParent != null)
				{
					oldParent.RemoveChild(this);
				}
				if (value != null)
				{
					value.AddChild(this);
				}
			}
		}

		public ISceneContent[] Children
		{
			get { return this.children.ToArray(); }
		}

		#endregion

		#region Setup

		public virtual void SetName(string toName)
		{
			// Null becomes an empty string, so FullPath and name matching never see null.
			this.name = toName ?? string.Empty;
		}

		public void SetContentLevel(int toLevel)
		{
			this.contentLevel = toLevel;
		}

		public void AddSceneContentInteraction(ISceneContentInteraction interaction)
		{
			// Null and already-added interactions are ignored, so one interaction is never
			// subscribed twice.
			if (interaction == null || this.interactions.Contains(interaction))
			{
				return;
			}
			this.interactions.Add(interaction);

			// An interaction can implement several of these interfaces and is wired up for each.
			// Its events and requests are raised again with this node as the source.
			ISceneContentInteraction_EventBroadcaster eventBroadcaster = interaction as ISceneContentInteraction_EventBroadcaster;
			if (eventBroadcaster != null)
			{
				eventBroadcaster.InteractionEvent += this.RaiseContentInteractionEvent;
			}
			ISceneContentInteraction_RequestBroadcaster requestBroadcaster = interaction as ISceneContentInteraction_RequestBroadcaster;
			if (requestBroadcaster != null)
			{
				requestBroadcaster.InteractionRequest += this.RaiseContentInteractionRequest;
			}
			ISceneContentInteraction_Video video = interaction as ISceneContentInteraction_Video;
			if (video != null)
			{
				video.VidStartedEvent += () => this.RaiseContentInteractionEvent("Video", "Started");
				video.VidStoppedEvent += () => this.RaiseContentInteractionEvent("Video", "Stopped");
				video.VidFinishedEvent += () => this.RaiseContentInteractionEvent("Video", "Finished");
			}
			ISceneContentInteraction_Anim anim = interaction as ISceneContentInteraction_Anim;
			if (anim != null)
			{
				// The sequence argument is dropped; only the animation name is passed on.
				anim.AnimationStartedEvent += (sequence, animName) => this.RaiseContentInteractionEvent("Anim", "Started", animName);
				anim.AnimationFinishedEvent += (sequence, animName) => this.RaiseContentInteractionEvent("Anim", "Finished", animName);
			}
		}

		public T GetFirstSceneContentInteraction<T>() where T : class
		{
			// Returns the first match in the order the interactions were added, or null when none
			// is of type T.
			return this.interactions.OfType<T>().FirstOrDefault();
		}

		#endregion

		#region Interactions

		public bool CanHandleInteraction(string categoryName)
		{
			return this.interactions.Any(i => Handles(i, categoryName));
		}

		public bool InteractionRequest(string categoryName, string methodName, params object[] parameters)
		{
			bool handled = false;
			// Every interaction of the category gets the request, not just the first; for example,
			// two video interactions both play on "Video"/"Play". The result is true if any of
			// them performed it, and false for an unknown method such as "Video.Rewind". Null
			// parameters become an empty array, so the argument checks see zero length.
			foreach (ISceneContentInteraction interaction in this.interactions.ToArray())
			{
				if (Handles(interaction, categoryName) && PerformRequest(interaction, categoryName, methodName, parameters ?? new object[0]))
				{
					handled = true;
				}
			}
			return handled;
		}

		public bool CanHandleInteraction(bool targetParent, string childrenSearchPattern, string categoryName)
		{
			if (targetParent && this.CanHandleInteraction(categoryName))
			{
				return true;
			}
			// An empty pattern searches no children, and the node itself counts only when
			// targetParent is true.
			return !string.IsNullOrEmpty(childrenSearchPattern) && this.FindChildren(childrenSearchPattern).Any(c => c.CanHandleInteraction(categoryName));
		}

		public bool InteractionRequest(bool targetParent, string childrenSearchPattern, string categoryName, string methodName, params object[] parameters)
		{
			// The && skips the node's own interactions when targetParent is false. The |= below,
			// unlike ||, still sends the request to every matching child after one has handled it.
			bool handled = targetParent && this.InteractionRequest(categoryName, methodName, parameters);
			if (!string.IsNullOrEmpty(childrenSearchPattern))
			{
				foreach (ISceneContent child in this.FindChildren(childrenSearchPattern))
				{
					handled |= child.InteractionRequest(categoryName, methodName, parameters);
				}
			}
			return handled;
		}

		/// <summary>
		/// Sends a request to the contents named parentName (all when empty): to the content itself when callParent,
		/// and to its children matching childSearch.
		/// </summary>
		public static bool PerformContentInteractionRequests(IEnumerable<ISceneContent> contents, string parentName, bool callParent, string childSearch, string category, string methodName, params object[] parameters)
		{
			bool handled = false;
			foreach (ISceneContent content in contents.ToArray())
			{
				// Null entries are skipped, and so are contents with another name when a name is
				// given.
				if (content == null || (!string.IsNullOrEmpty(parentName) && content.Name != parentName))
				{
					continue;
				}
				handled |= content.InteractionRequest(callParent, childSearch, category, methodName, parameters);
			}
			return handled;
		}

		private static bool Handles(ISceneContentInteraction interaction, string category)
		{
			// Category names must match exactly, including case; any other category, including
			// null, matches no interaction.
			switch (category)
			{
				case "Audio": return interaction is ISceneContentInteraction_Audio;
				case "Video": return interaction is ISceneContentInteraction_Video;
				case "Anim": return interaction is ISceneContentInteraction_Anim;
				case "Transform": return interaction is ISceneContentInteraction_Transform;
				case "Web": return interaction is ISceneContentInteraction_Web;
				case "Pano": return interaction is ISceneContentInteraction_Pano;
			}
			return false;
		}

		private static bool PerformRequest(ISceneContentInteraction interaction, string category, string methodName, object[] ps)
		{
			// Keys have the form "Category.Method"; for example, "Video.Resume" calls
			// PlayVideo(true). The casts hold because Handles has already matched the interface
			// for the category.
			switch (category + "." + methodName)
			{
				case "Audio.Play": ((ISceneContentInteraction_Audio)interaction).PlaySound(); return true;
				case "Audio.Pause": ((ISceneContentInteraction_Audio)interaction).PauseSound(); return true;
				case "Audio.Stop": ((ISceneContentInteraction_Audio)interaction).StopSound(); return true;
				case "Video.Play": ((ISceneContentInteraction_Video)interaction).PlayVideo(false); return true;
				case "Video.Resume": ((ISceneContentInteraction_Video)interaction).PlayVideo(true); return true;
				case "Video.Pause": ((ISceneContentInteraction_Video)interaction).PauseVideo(); return true;
				case "Video.Stop": ((ISceneContentInteraction_Video)interaction).StopVideo(); return true;
				case "Anim.Play":
					// The animation name must be the first parameter; without it nothing plays and
					// the request counts as unhandled.
					if (ps.Length == 0 || ps[0] == null)
					{
						return false;
					}
					((ISceneContentInteraction_Anim)interaction).PlayAnim(ps[0].ToString(), true);
					return true;
				// A missing first parameter, or one that is not a Transform, passes null as the
				// parent.
				case "Transform.SetParent":
					((ISceneContentInteraction_Transform)interaction).SetParent(ps.Length > 0 ? ps[0] as UnityEngine.Transform : null);
					return true;
				case "Transform.SetActive":
					// Two parameters target a child by path; for example, ("Door", "1") activates
					// child "Door". One parameter sets the whole object. No parameters does
					// nothing and returns false.
					if (ps.Length > 1)
					{
						((ISceneContentInteraction_Transform)interaction).SetActive(ps[0] == null ? string.Empty : ps[0].ToString(), ToBool(ps[1]));
					}
					else if (ps.Length > 0)
					{
						((ISceneContentInteraction_Transform)interaction).SetActive(ToBool(ps[0]));
					}
					return ps.Length > 0;
				case "Web.OpenWebPage": ((ISceneContentInteraction_Web)interaction).OpenWebPage(); return true;
				case "Web.CloseWebPage": ((ISceneContentInteraction_Web)interaction).CloseWebPage(); return true;
				case "Pano.Show": ((ISceneContentInteraction_Pano)interaction).ShowPano(); return true;
				case "Pano.Hide": ((ISceneContentInteraction_Pano)interaction).HidePano(); return true;
			}
			return false;
		}

		private static bool ToBool(object val)
		{
			if (val is bool)
			{
				return (bool)val;
			}
			// Anything other than a bool is read as text, ignoring case: "TRUE" and "1" give true,
			// while null, "yes" or "0" give false.
			string str = val == null ? string.Empty : val.ToString().ToLowerInvariant();
			return str == "true" || str == "1";
		}

		#endregion

		#region Unloading

		public virtual IContentUnloadOp GetUnloadOp()
		{
			// Nothing is unloaded until the returned op is stepped.
			return new SceneContentUnloadOp(this.UnloadRoutine());
		}

		protected virtual void OnUnloaded()
		{
		}

		private IEnumerator UnloadRoutine()
		{
			// Each child's unload op is stepped to its end before the next child starts, yielding
			// once per step; a null op is skipped. The node is not detached from its parent or
			// children.
			foreach (ISceneContent child in this.children.ToArray())
			{
				IContentUnloadOp childOp = child.GetUnloadOp();
				while (childOp != null && childOp.MoveNext())
				{
					yield return null;
				}
			}
			foreach (ISceneContentInteraction interaction in this.interactions.ToArray())
			{
				ISimpleOp op = interaction.GetUnloadOp();
				while (op != null && op.MoveNext())
				{
					yield return null;
				}
			}
			// Runs last, after every child and interaction has unloaded.
			this.OnUnloaded();
		}

		#endregion

		#region Children

		public ISceneContent FindChild(string name)
		{
			return this.FindChildren(name).FirstOrDefault();
		}

		public ISceneContent[] FindChildren(string name)
		{
			// Matching starts from this node, so each segment moves one or more levels down. The
			// node itself is returned only through a non-final '**'. Distinct drops nodes reached
			// twice, such as through '**'. Example: "a/b" gives the children named "b" of the
			// children named "a". A null or empty name becomes one empty segment, which matches
			// only children with an empty name.
			IEnumerable<ISceneContent> found = new ISceneContent[] { this };
			string[] segments = (name ?? string.Empty).Split('/');
			for (int i = 0; i < segments.Length; i++)
			{
				string segment = segments[i];
				bool isLast = i == segments.Length - 1;
				found = found.SelectMany(c => MatchSegment(c, segment, isLast)).Distinct().ToArray();
			}
			return found.ToArray();
		}

		public void AddChild(ISceneContent content)
		{
			// Refuses null, duplicates, this node and any of its ancestors; the last two would
			// form a cycle.
			if (content == null || this.children.Contains(content))
			{
				return;
			}
			for (ISceneContent p = this; p != null; p = p.Parent)
			{
				if (p == content)
				{
					return;
				}
			}
			// The child is added to the list before Parent is set. The Parent setter calls
			// AddChild again, which then stops at the duplicate check instead of adding a second
			// entry. The setter also removes the child from its old parent.
			this.children.Add(content);
			content.Parent = this;
		}

		public void RemoveChild(ISceneContent content)
		{
			// Parent is cleared only if it still points here. The Parent setter's own call back
			// into RemoveChild then finds nothing to remove.
			if (this.children.Remove(content) && content.Parent == this)
			{
				content.Parent = null;
			}
		}

		/// '**' matches any depth below: one level or more as the last segment, none or more before another one.
		private static IEnumerable<ISceneContent> MatchSegment(ISceneContent from, string segment, bool isLast)
		{
			if (segment == "**")
			{
				return isLast ? Descendants(from) : new ISceneContent[] { from }.Concat(Descendants(from));
			}
			// These checks come before the suffix cases, because "*" and "**" would otherwise be
			// read as an empty name followed by a wildcard.
			if (segment == "*")
			{
				return from.Children;
			}
			// "a**" is checked before "a*" because it also ends with '*'. "a**" gives each child
			// named "a" and everything below it, while "a*" gives each child named "a" and only
			// its direct children.
			if (segment.EndsWith("**"))
			{
				string childName = segment.Substring(0, segment.Length - 2);
				return from.Children.Where(c => c.Name == childName).SelectMany(c => new ISceneContent[] { c }.Concat(Descendants(c)));
			}
			if (segment.EndsWith("*"))
			{
				string childName = segment.Substring(0, segment.Length - 1);
				return from.Children.Where(c => c.Name == childName).SelectMany(c => new ISceneContent[] { c }.Concat(c.Children));
			}
			return from.Children.Where(c => c.Name == segment);
		}

		private static IEnumerable<ISceneContent> Descendants(ISceneContent from)
		{
			// Depth-first, with each node before its own descendants; the starting node is not
			// included.
			return from.Children.SelectMany(c => new ISceneContent[] { c }.Concat(Descendants(c)));
		}

		#endregion

		#region Event Raising

		private void RaiseContentInteractionEvent(string category, string eventName, params object[] parameters)
		{
			if (this.ContentInteractionEvent != null)
			{
				// This node is passed as the source, so listeners can tell which content raised
				// the event.
				this.ContentInteractionEvent(this, category, eventName, parameters);
			}
		}

		private void RaiseContentInteractionRequest(string forContentName, string category, string methodName, params object[] parameters)
		{
			if (this.ContentInteractionRequest != null)
			{
				this.ContentInteractionRequest(this, forContentName, category, methodName, parameters);
			}
		}

		#endregion
	}
}
