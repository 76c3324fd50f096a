/*
 * Extension-method front for MonoHelper, so its component, parent-chain, hierarchy-name,
 * get-or-add and ancestry helpers can be called on Transform, Component and GameObject instances.
 * Transform and GameObject overloads forward straight to MonoHelper. Component overloads first
 * take the component's transform and then forward to the matching Transform overload, so nothing
 * is computed here.
 */
using UnityEngine;
using eldalio.Misc;

namespace eldalio.Misc.Extensions
{
	public static class MonoHelperExtensions {

		#region GetComponents off Transforms

		public static T GetComponent<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponent<T>(fromTransform);
		}

		public static T[] GetComponents<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponents<T>(fromTransform);
		}

		public static string GetFullHierachyName(this Transform forObject)
		{
			return MonoHelper.GetFullHierachyName(forObject);
		}

		#endregion

		#region GetComponents off Components

		/// <summary>
		/// fromComponent must not be null, because its transform is read here before MonoHelper's
		/// own null handling can apply.
		/// </summary>
		public static T GetComponent<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponent<T>(fromComponent.transform);
		}

		public static T[] GetComponents<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponents<T>(fromComponent.transform);
		}

		#endregion

		#region GetComponentsInParent

		/// <summary>
		/// Checks only the direct parent by default, plus the transform's own components when
		/// includeChild is set (see MonoHelper.GetComponentsInParent).
		/// </summary>
		public static T GetComponentInParent<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponentInParent<T>(fromTransform);
		}
		
		public static T GetComponentInParent<T>(this Transform fromTransform, bool includeChild)
		{
			return MonoHelper.GetComponentInParent<T>(fromTransform, includeChild);
		}
		
		public static T[] GetComponentsInParent<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponentsInParent<T>(fromTransform);
		}
		
		public static T[] GetComponentsInParent<T>(this Transform fromTransform, bool includeChild)
		{
			return MonoHelper.GetComponentsInParent<T>(fromTransform, includeChild);
		}

		public static T GetComponentInParent<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponentInParent<T>(fromComponent.transform);
		}
		
		public static T GetComponentInParent<T>(this Component fromComponent, bool includeChild)
		{
			return MonoHelperExtensions.GetComponentInParent<T>(fromComponent.transform, includeChild);
		}
		
		public static T[] GetComponentsInParent<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponentsInParent<T>(fromComponent.transform);
		}
		
		public static T[] GetComponentsInParent<T>(this Component fromComponent, bool includeChild)
		{
			return MonoHelperExtensions.GetComponentsInParent<T>(fromComponent.transform, includeChild);
		}

		#endregion

		#region GetComponentsInParents

		/// <summary>
		/// Searches the full parent chain, nearest first; without includeChild the transform's own
		/// components are skipped.
		/// </summary>
		public static T GetComponentInParents<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponentInParents<T>(fromTransform);
		}
		
		public static T GetComponentInParents<T>(this Transform fromTransform, bool includeChild)
		{
			return MonoHelper.GetComponentInParents<T>(fromTransform, includeChild);
		}
		
		public static T[] GetComponentsInParents<T>(this Transform fromTransform)
		{
			return MonoHelper.GetComponentsInParents<T>(fromTransform);
		}

		public static T[] GetComponentsInParents<T>(this Transform fromTransform, bool includeChild)
		{
			return MonoHelper.GetComponentsInParents<T>(fromTransform, includeChild);
		}

		public static T GetComponentInParents<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponentInParents<T>(fromComponent.transform);
		}
		
		public static T GetComponentInParents<T>(this Component fromComponent, bool includeChild)
		{
			return MonoHelperExtensions.GetComponentInParents<T>(fromComponent.transform, includeChild);
		}
		
		public static T[] GetComponentsInParents<T>(this Component fromComponent)
		{
			return MonoHelperExtensions.GetComponentsInParents<T>(fromComponent.transform);
		}
		
		public static T[] GetComponentsInParents<T>(this Component fromComponent, bool includeChild)
		{
			return MonoHelperExtensions.GetComponentsInParents<T>(fromComponent.transform, includeChild);
		}

		#endregion

		#region GetOrAddComponent

		public static T GetOrAddComponent<T>(this GameObject onGO)
			where T : Component
		{
			return MonoHelper.GetOrAddComponent<T>(onGO);
		}

		public static I GetOrAddComponent<I,T>(this GameObject onGO)
			where T : Component, I
		{
			return MonoHelper.GetOrAddComponent<I,T>(onGO);
		}

		/// <summary>
		/// Passing the transform selects MonoHelper's Component overload, which moves to the
		/// transform's GameObject, so the component is found or added on the same object as
		/// fromComponent.
		/// </summary>
		public static T GetOrAddComponent<T>(this Component fromComponent)
			where T : Component
		{
			return MonoHelper.GetOrAddComponent<T>(fromComponent.transform);
		}

		public static I GetOrAddComponent<I,T>(this Component fromComponent)
			where T : Component, I
		{
			return MonoHelper.GetOrAddComponent<I,T>(fromComponent.transform);
		}
		
		#endregion

    #region IsAncestor and IsDescendant
    
    /// <summary>
    /// Reads as trans.IsAncestor(other): true when trans lies on other's parent chain.
    /// </summary>
    public static bool IsAncestor(this Transform trans, Transform ofTransform)
    {
      return MonoHelper.TransformIsAncestor(trans, ofTransform);
    }

    /// <summary>
    /// True when ofTransform lies on trans's parent chain; a transform is neither ancestor nor
    /// descendant of itself.
    /// </summary>
    public static bool IsDescendant(this Transform trans, Transform ofTransform)
    {
      return MonoHelper.TransformIsDescendant(trans, ofTransform);
    }

    #endregion
	}

}
