/*
 * Static helpers for Unity scene objects. They test for null in a way that also catches destroyed
 * objects, pull a component or Transform off an untyped object, build and resolve slash-separated
 * hierarchy paths, test ancestry, and look up components on a transform, its direct parent or its
 * whole parent chain. Path lookups go through FindTransform, which either walks an exact path with
 * GetRelativeChild or searches by name with FindTransformWithName. The singular component getters
 * wrap the array versions and return the first hit or default. Every GetOrAddComponent overload
 * ends in the GameObject one, and no state is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace eldalio.Misc
{   
  public class MonoHelper
  {
    public MonoHelper()
    {
    }
    
    #region Null Check Helpers

    /// <summary>
   	/// Tests if object is null; returns true if null.
   	/// </summary>
   	/// <param name='obj'>
   	/// This should be a UnityEngine.Component, UnityEngine.GameObject or null.
   	/// </param>
   	public static bool ComponentIsNull(object obj)
   	{
   		if (obj == null)
   		{
   			return true;
   		}
   		// An object that is not a Unity object is only null when its reference is, so any other
   		// non-null value counts as present.
   		if (!(obj is UnityEngine.Object))
   		{
   			return false;
   		}
   		UnityEngine.Object unityObj = obj as UnityEngine.Object;
       // Comparing as UnityEngine.Object uses Unity's overloaded equality, which also reports a
       // destroyed object as null while the reference is still set; a plain object comparison
       // would miss that.
       if (unityObj == null)
       {
         return true;
       }
       
       return false;
   	}
   	
    #endregion
   	
   	#region Grab Component off object helpers

    /// <summary>
   	/// Grabs the component off an object.
   	/// </summary>
   	/// <param name='obj'>
   	/// This should be a UnityEngine.Component, UnityEngine.GameObject or null.
   	/// </param>
   	public static T ComponentOffObject<T>(object obj) 
    where T : UnityEngine.Component
   	{
   		// Default (null) is returned for null input and for any input that is neither a GameObject
   		// nor a Component.
   		if (obj == null) return default(T);
   		UnityEngine.Component comp = null;
   		// GameObject and Component both expose GetComponent(Type), which searches the components
   		// on the same GameObject, so the two branches differ only in the cast.
   		if (obj is UnityEngine.GameObject) comp = ((UnityEngine.GameObject)obj).GetComponent(typeof(T));
   		else if (obj is UnityEngine.Component) comp = ((UnityEngine.Component)obj).GetComponent(typeof(T));
   		else return default(T);
   		if (comp == null) return default(T);
   		return (T)comp;
   	}
   	
   	/// <summary>
   	/// This asks for the base Component type, so it returns whichever component the lookup yields
   	/// first, or null.
   	/// </summary>
   	public static UnityEngine.Component ComponentOffObject(object obj)
   	{
   		return ComponentOffObject<UnityEngine.Component>(obj);
   	}
   	
   	/// <summary>
   	/// Every component on an object shares that object's Transform, so any component that comes
   	/// back is enough to reach it.
   	/// </summary>
   	public static UnityEngine.Transform TransformOffObject(object obj)
    {
      UnityEngine.Component comp = ComponentOffObject<UnityEngine.Component>(obj);
      return (comp != null ? comp.transform : null);
    }

    #endregion
   	
   	#region Find Transform and Their Relatives (and Hierarchy Names)
    
    /// <summary>
    /// Each ancestor's name and a slash are prepended while walking up to the root; for example,
    /// Head under Player under root World gives "World/Player/Head". A null transform gives an
    /// empty string.
    /// </summary>
    public static string GetFullHierachyName(UnityEngine.Transform forObject)
   	{
   		if (forObject == null) return string.Empty;
   		string hierachyName = forObject.name;
   		UnityEngine.Transform parent = forObject.parent;
   		while (parent != null)
   		{
   			hierachyName = parent.name + "/" + hierachyName;
   			parent = parent.parent;
   		}
   		return hierachyName;
   	}
   	
   	/// <summary>
   	/// A null start transform makes the path resolve from a scene root.
   	/// </summary>
   	public static Transform FindTransform(string withFullHierachyName, bool explicitHierachyName = true)
    {
   		return FindTransform(null, withFullHierachyName, explicitHierachyName);
   	}
   	
   	/// <summary>
   	/// With explicitHierachyName false, the string is a name searched for anywhere below
   	/// fromTransform. Otherwise it must be an exact path that starts with fromTransform's own name,
   	/// or, with no start transform, the full path from a root. A null string or a path that doesn't
   	/// match gives null.
   	/// </summary>
   	public static Transform FindTransform(Transform fromTransform, string relativeHierachyName, bool explicitHierachyName = true)
    {
        if (relativeHierachyName != null)
        {
          if (!explicitHierachyName)
          {
            return FindTransformWithName(fromTransform, relativeHierachyName);
          }
          
          if (fromTransform != null)
          {
            if (relativeHierachyName == fromTransform.name)
            {
              return fromTransform;
            }
            else if (relativeHierachyName.Length > fromTransform.name.Length && relativeHierachyName[fromTransform.name.Length] == '/' && relativeHierachyName.StartsWith(fromTransform.name))
            {
              // The start name and its slash are stripped; for example, from Player with
              // "Player/Arm/Hand" this walks "Arm/Hand" below Player.
              return GetRelativeChild(fromTransform, relativeHierachyName.Substring(fromTransform.name.Length+1));
            }
          }
          else
          {
            // GameObject.Find only finds active objects. The full-path check then rejects a match
            // whose path from the root differs from the string, so a bare name only counts if the
            // object is itself a root.
            GameObject genericObj = GameObject.Find(relativeHierachyName);
            if (genericObj != null && GetFullHierachyName(genericObj.transform) == relativeHierachyName)
            {
              return genericObj.transform;
            }
          }
        }
        return null;
   	}
   	
    /// <summary>
    /// Depth-first search by name: first the parent itself, then Transform.Find directly below it,
    /// then the same search in each child in order, so the first hit in child order wins. With a
    /// null parent the name goes to GameObject.Find across the scene.
    /// </summary>
    public static Transform FindTransformWithName(Transform inParent, string name)
    {
      // Assuming inParent is a valid option, else try and find it off the inParent main scope.
      if (inParent != null)
      {
        if (inParent.name == name) return inParent;
        Transform findResult = null;

        // Transform.Find resolves paths relative to the transform it is called on, which is why
        // the parent's own leading name must be removed first.
        if (name.Length > inParent.name.Length && name[inParent.name.Length] == '/' && name.StartsWith(inParent.name))
        {
          // We've been passed a full name, and we already tried this name, so strip the parent name out and search for that.
          findResult = inParent.Find(name.Substring(inParent.name.Length+1));
        }
        else
        {
          findResult = inParent.Find(name);
        }

        if (findResult != null) return findResult;
        
        // Each child is searched with the unchanged name, so every child checks itself, its direct
        // path and its descendants in turn.
        for (int i=0; i<inParent.childCount; i++)
        {
          findResult = FindTransformWithName(inParent.GetChild(i), name);
          if (findResult != null) return findResult;
        }
        return null;
      }
      
      // Instead, try and find it on the scope.
      GameObject genericObj = GameObject.Find(name);
      return (genericObj != null ? genericObj.transform : null);
    }
    
    /// <summary>
    /// Walks a slash path one segment at a time. A child whose name equals the remaining path is
    /// returned; a child whose name begins the path has its name plus one separator character
    /// removed before recursing into it. For example, "Arm/Hand" matches child Arm, leaving "Hand"
    /// to match under Arm. A dead end falls through to the next sibling.
    /// </summary>
    public static Transform GetRelativeChild(Transform transform, string relativeName)
    {
      if (transform != null && relativeName != null)
      {
        int childCount = transform.childCount;
        for (int i=0; i<childCount; i++)
        {
          Transform child = transform.GetChild(i);
          if (child.name == relativeName) return child;

          string newRelativeName = null;
          // An unnamed child can only be entered by a path that starts with a slash, and that
          // slash is then consumed, so "/Hand" under an unnamed child looks for Hand inside it.
          if (string.IsNullOrEmpty(child.name))
          {
            if (relativeName[0] == '/')
            {
              if (child.name.StartsWith("/"))
              {
                newRelativeName = relativeName;
              }
              else
              {
                newRelativeName = relativeName.Substring(child.name.Length+1);
              }
            }
          }
          else if (relativeName.StartsWith(child.name))
          {
            newRelativeName = relativeName.Substring(child.name.Length+1);
          }
          if (newRelativeName != null)
          {
            Transform found = GetRelativeChild(child, newRelativeName);
            if (found != null)
            {
              return found;
            }
          }
        }
      }
      return null;
    }

    public static bool TransformHasChild(Transform transform, string relativeName)
    {
      return (GetRelativeChild(transform, relativeName) != null);
    }
    
    /// <summary>
    /// The arguments are swapped: trans is a descendant exactly when ofAncestor is its ancestor.
    /// </summary>
    public static bool TransformIsDescendant(Transform trans, Transform ofAncestor)
    {
      return TransformIsAncestor(ofAncestor, trans);
    }
    
    /// <summary>
    /// The walk starts at ofDescendant's parent, so a transform is never its own ancestor; either
    /// argument being null gives false.
    /// </summary>
    public static bool TransformIsAncestor(Transform trans, Transform ofDescendant)
    {
      if (trans == null) return false;
      if (ofDescendant == null) return false;
      
      Transform parent = ofDescendant.parent;
      while (parent != null)
      {
        if (parent == trans)
        {
          return true;
        }
        parent = parent.parent;
      }
      return false;
    }
    
    #endregion
    
    #region GetComponent routines (Grabbing Components off Parent Scope, Hierarchically)
    
    /// <summary>
    /// Looks only one level up: the components on the direct parent, preceded by the child's own
    /// when includeChild is set. A null child gives an empty array.
    /// </summary>
    public static T[] GetComponentsInParent<T> (Transform child, bool includeChild=false)
    {
      if (child != null)
      {
        List<T> tComponents = new List<T>();
        
        Transform p = child.parent;
        if (includeChild)
        {
          tComponents.AddRange(GetComponents<T>(child));
        }
        if (p != null)
        {
          tComponents.AddRange(GetComponents<T>(p));
        }
        
        return tComponents.ToArray();
      }
      return (new List<T>()).ToArray();
    }

    public static T GetComponentInParent<T> (Transform child, bool includeChild=false)
    {
      T[] result = GetComponentsInParent<T>(child, includeChild);
      return (result.Length > 0 ? result[0] : default(T));
    }

    /// <summary>
    /// Climbs the whole parent chain to the root, starting at the child itself when includeChild is
    /// set, and collects components nearest first, so GetComponentInParents returns the closest
    /// match.
    /// </summary>
    public static T[] GetComponentsInParents<T>(Transform child, bool includeChild=false)
    {
      if (child != null)
      {
        List<T> tComponents = new List<T>();

        Transform p = (!includeChild ? child.parent : child);
        Type tType = typeof(T);
        while (p != null)
        {
          Component[] components = p.GetComponents(tType);
          for (int i=0; i<components.Length; i++)
          {
            // Casting through object lets T be any type, such as an interface, since Component
            // cannot be converted to an unconstrained T directly.
            tComponents.Add((T)(object)components[i]);
          }
          p = p.parent;
        }
        
        return tComponents.ToArray();
      }
      return (new List<T>()).ToArray();
    }

    public static T GetComponentInParents<T>(Transform child, bool includeChild = false)
    {
      T[] result = GetComponentsInParents<T>(child, includeChild);
      return (result.Length > 0 ? result[0] : default(T));
    }

    /// <summary>
    /// A null transform yields an empty array rather than null, which keeps the singular getters'
    /// Length checks valid.
    /// </summary>
    public static T[] GetComponents<T>(Transform offTransform)
    {
      List<T> tComponents = new List<T>();
      if (offTransform != null)
      {
        Component[] components = offTransform.GetComponents(typeof(T));
        for (int i=0; i<components.Length; i++)
        {
          tComponents.Add((T)(object)components[i]);
        }
      }
      return tComponents.ToArray();
    }

    public static T GetComponent<T>(Transform offTransform)
    {
      T[] result = GetComponents<T>(offTransform);
      return (result.Length > 0 ? result[0] : default(T));
    }

    #region GetOrAddComponent
    
    public static T GetOrAddComponent<T>(Component component)
    where T : Component
    {
      return GetOrAddComponent<T,T>(component);
    }

    /// <summary>
    /// Moves on to the component's GameObject; a null component gives default(I).
    /// </summary>
    public static I GetOrAddComponent<I,T>(Component component)
    where T : Component, I
    {
      if (component != null)
      {
        return GetOrAddComponent<I,T>(component.gameObject);
      }
      return default(I);
    }
    
    public static T GetOrAddComponent<T>(GameObject onGO)
    where T : Component
    {
      return GetOrAddComponent<T,T>(onGO);
    }

    /// <summary>
    /// Gets the component of type I off the gameobject; replaces with component of type T if T does not equal type I and type I is not null.
    /// </summary>
    /// <returns>The or add component.</returns>
    /// <param name="onGO">On GO.</param>
    /// <typeparam name="I">The interface type (or a subclass).</typeparam>
    /// <typeparam name="T">Generic type to use if I's T not found.</typeparam>
    public static I GetOrAddComponent<I,T>(GameObject onGO)
    where T : Component, I
    {
      if (onGO != null)
      {
        Component component = onGO.GetComponent(typeof(I));
        if (component != null)
        {
          return (I)(object) component;
        }
        
        return onGO.AddComponent<T>();
      }
      return default(I);
    }

    #endregion

    #endregion
  }
}
