using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenvoro.Reflection
{
	/// <summary>
	/// Helper class for Reflection utils.
	/// </summary>
	public class ReflectionHelper
	{
	    /// <summary>
	    /// Used to see if an instance is of a certain type (or potentially one of it's subclasses).
	    /// </summary>
        /// <returns><c>true</c>, if instance is of type, <c>false</c> otherwise.</returns>
	    /// <param name="instance">The object instance to check.</param>
	    /// <param name="typeToCheck">The type to check for.</param>
	    /// <param name="checkIfSubclass">If set to <c>true</c> check if subclass of.</param>
		public static bool InstanceIsOfType(object instance, Type typeToCheck, bool checkIfSubclass = true)
		{
			// Any exception thrown while inspecting the instance or type is swallowed and reported
			// as false.
			try
			{
				if (instance == null) return false;
				if (typeToCheck == null) return false;
				
				Type instanceType = instance.GetType();
				// The exact match is tested first because IsSubclassOf returns false when both
				// types are the same. IsSubclassOf only walks base classes, so an interface passed
				// as typeToCheck never matches.
				if (instanceType == typeToCheck) return true;
				if (checkIfSubclass && instanceType.IsSubclassOf(typeToCheck)) return true;
			}
			catch 
			{
				// suppress
			}
			
			return false;
		}

        /// <summary>
        /// Searches the Current App Domain for Assemblies containing classes or methods with the given attribute type. Types are return for the attributes on their defenitions.
        /// </summary>
        /// <param name="inherit">Should we look at the attributes inherited by this class?.</param>
        /// <returns>A Type Array where each type is the class that has the attribute.</returns>
        public static Type[] GetAllTypesOfAttribute<T>(bool inherit = true) where T : Attribute
		{
			// Only assemblies already loaded at call time are searched. Assemblies loaded later
			// are not seen.
			return GetAllTypesOfAttribute<T>(inherit, AppDomain.CurrentDomain.GetAssemblies());
		}
		
        /// <summary>
        /// Searches the given Assemblies for classes or methods with the given attribute type. Types are return for the attributes on their defenitions.
        /// </summary>
        /// <param name="inherit">Should we look at the attributes inherited by this class?.</param>
        /// <param name="inAssemblies">Assemblies to search.</param>
        /// <returns>A Type Array where each type is the class that has the attribute.</returns>
		public static Type[] GetAllTypesOfAttribute<T>(bool inherit = true, params Assembly[] inAssemblies) where T : Attribute
		{
			List<Type> types = new List<Type>();

			// An empty assembly list yields an empty array, never null.
			if (inAssemblies.Length > 0)
			{
				Type attType = typeof(T);
				
				foreach (Assembly assembly in inAssemblies)
				{
					// If GetTypes throws for an assembly, that assembly adds nothing and the
					// search goes on with the next one. The Where filter runs inside this try,
					// since AddRange enumerates it here.
					try
					{
						// With inherit set, a class also matches when the attribute is declared on
						// one of its base classes.
						types.AddRange(assembly.GetTypes().Where((Type t) => t.IsDefined(attType, inherit)));
	
					}
					catch // Assembly errors
					{
					}
				}
			}
			
			return types.ToArray();
		}

        /// <summary>
        /// Searches the Current App Domain for Assemblies containing classes with the given attribute type and builds a Dictionary with the Class type and the attribute defined on it.
        /// </summary>
        /// <param name="inherit">Should we look at the attributes inherited by this class?.</param>
        /// <returns>A Dictionary with the Class Type as it's key and the attribute as the value.</returns>
		public static Dictionary<Type, T[]> GetTypeAttributeMap<T>(bool inherit = true) where T : Attribute
		{
			return GetTypeAttributeMap<T>(inherit, AppDomain.CurrentDomain.GetAssemblies());
		}
		
        /// <summary>
        /// Searches the given Assemblies for classes with the given attribute type and builds a Dictionary with the Class type and the attribute defined on it.
        /// </summary>
        /// <param name="inherit">Should we look at the attributes inherited by this class?.</param>
        /// <param name="inAssemblies">Assemblies to search.</param>
        /// <returns>A Dictionary with the Class Type as it's key and the attribute as the value.</returns>
		public static Dictionary<Type, T[]> GetTypeAttributeMap<T>(bool inherit = true, params Assembly[] inAssemblies) where T : Attribute
		{
			Dictionary<Type, T[]> map = new Dictionary<Type, T[]>();
			
			// Passing the same assembly twice yields repeated types. The indexer assignment below
			// overwrites them instead of throwing on a duplicate key.
			Type[] types = GetAllTypesOfAttribute<T>(inherit, inAssemblies);
			if (types.Length > 0)
			{
				Type attType = typeof(T);
                for (int i = 0; i < types.Length; i++)
				{
                    // GetCustomAttributes returns object[], so the Where/Select turns it into T[].
                    // With inherit set, the array also holds attributes from base classes, so it
                    // can have more than one element.
                    map[types[i]] = types[i].GetCustomAttributes(attType, inherit).Where((a) => a is T).Select((a) => a as T).ToArray();
				}
			}
			
			return map;
		}

        /// <summary>
        /// Searches MethodInfos of a type for MethodBase with the given attribute.
        /// </summary>
        /// <param name="inType">Where to search for methods with an attribute of type T.</param>
        /// <param name="inherit">Should we also look at methods with inherited attributes of type T?.</param>
        /// <returns>A MethodInfo Array where each index re-presents a method on the Type indicated by inType that has the Attribute Type indicated by T.</returns>
		public static MethodInfo[] GetMethodsWithAttribute<T>(Type inType, bool inherit = true) where T : Attribute
		{
			// DeclaredOnly is absent, so methods a type inherits are searched as well as its own.
			return GetMethodsWithAttribute<T>(inType, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, inherit);
		}

        /// <summary>
        /// Searches MethodInfos of a type for MethodBase with the given attribute.
        /// </summary>
        /// <param name="inType">Where to search for methods with an attribute of type T.</param>
        /// <param name="wBindingFlags">How to look for those methods.</param>
        /// <param name="inherit">Should we also look at methods with inherited attributes of type T?.</param>
        /// <returns>A MethodInfo Array where each index re-presents a method on the Type indicated by inType that has the Attribute Type indicated by T.</returns>
		public static MethodInfo[] GetMethodsWithAttribute<T>(Type inType, BindingFlags wBindingFlags, bool inherit = true) where T : Attribute
		{
			if (inType != null)
			{
				MethodInfo[] methods = inType.GetMethods(wBindingFlags);
				
				// Matching uses "is T", so attributes deriving from T count too.
				return methods.Where((MethodInfo m) => m.GetCustomAttributes(inherit).Any((a) => a is T)).ToArray();
			}
			
			// A null type gives an empty array, so callers can check Length without a null test.
			return new MethodInfo[]{};
		}

        /// <summary>
        /// Gets the type method info map for method attributes.
        /// </summary>
        /// <returns>The type method info map for method attributes.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
		public static Dictionary<Type, MethodInfo[]> GetTypeMethodInfoMapForMethodAttributes<T>() where T : Attribute
		{
			return GetTypeMethodInfoMapForMethodAttributes<T>(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static, true);
		}

        /// <summary>
        /// Gets a map of Types that have methods with the given attribute.
        /// </summary>
        /// <returns>The type method info map for method attributes.</returns>
        /// <param name="inherit">Should we also look at methods with inherited attributes of type T?.</param>
        /// <param name="wBindingFlags">How to look for those methods.</param>
		public static Dictionary<Type, MethodInfo[]> GetTypeMethodInfoMapForMethodAttributes<T>(BindingFlags wBindingFlags, bool inherit) where T : Attribute
		{
			return GetTypeMethodInfoMapForMethodAttributes<T>(wBindingFlags, inherit, AppDomain.CurrentDomain.GetAssemblies());
		}

        /// <summary>
        /// Gets a map of Types that have methods with the given attribute.
        /// </summary>
        /// <returns>The type method info map for method attributes.</returns>
        /// <param name="inherit">Should we also look at methods with inherited attributes of type T?.</param>
        /// <param name="wBindingFlags">How to look for those methods.</param>
        /// <param name="inAssemblies">Assemblies to search.</param>  
        public static Dictionary<Type, MethodInfo[]> GetTypeMethodInfoMapForMethodAttributes<T>(BindingFlags wBindingFlags, bool inherit, params Assembly[] inAssemblies) where T : Attribute
		{
			Dictionary<Type, MethodInfo[]> map = new Dictionary<Type, MethodInfo[]>();
			// A null or empty assembly list gives an empty map.
			if (inAssemblies != null && inAssemblies.Length > 0 )
			{
				
				foreach (Assembly assembly in inAssemblies)
				{
					Type[] types;
					try
					{
						// An assembly whose types cannot be loaded is skipped as a whole.
						types = assembly.GetTypes(); // returns classes and structs
					}
					catch // Assembly errors
					{
						continue;
					}
					foreach (Type type in types)
					{
						// Every type of every assembly is scanned, so the cost grows with the
						// total count of types and methods.
						MethodInfo[] methods =GetMethodsWithAttribute<T>(type, wBindingFlags, inherit);
						if (methods.Length > 0)
						{
							// Only types with at least one matching method get an entry. A
							// repeated assembly just rewrites the same keys.
							map[type] = methods;
						}
					}
				}
			}

			return map;
		}


		#region Debug Reflection

        /// <summary>
        /// Debug all the Methods, Constuctors, Members, Fields and Properties on a Type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAll(Type onType)
		{
			// Output order is constructors, methods, members, fields, then properties. The members
			// section repeats items the other sections also list.
			DebugAllConstructors(onType);
			DebugAllMethods(onType);
			DebugAllMembers(onType);
			DebugAllFields(onType);
			DebugAllProperties(onType);
		}

        /// <summary>
        /// Debug all methods on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAllMethods(Type onType)
		{
			// The header goes out through LogError even for a null type. Each section heading goes
			// out through LogWarning and each item through Log.
			Debug.LogError("DebugAllMethods: "+ (onType == null ? "<NULL>" :onType.ToString()));
			if (onType != null)
			{
				// Each call combines one visibility flag with one of Static or Instance.
				// GetMethods returns nothing unless both groups are present, so four calls cover
				// every case.
				DebugMethods(onType, BindingFlags.Public	| BindingFlags.Static, "Public Static");
				DebugMethods(onType, BindingFlags.Public	| BindingFlags.Instance, "Public Instance");
				DebugMethods(onType, BindingFlags.NonPublic	| BindingFlags.Static, "NonPublic Static");
				DebugMethods(onType, BindingFlags.NonPublic	| BindingFlags.Instance, "NonPublic Instance");
			}
		}

        /// <summary>
        /// Debug all constructors on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAllConstructors(Type onType)
		{
			Debug.LogError("DebugAllConstructors: "+ (onType == null ? "<NULL>" :onType.ToString()));
			if (onType != null)
			{
				// A static constructor is private, so it only shows up under the NonPublic Static
				// call.
				DebugConstructors(onType, BindingFlags.Public	| BindingFlags.Static, "Public Static");
				DebugConstructors(onType, BindingFlags.Public	| BindingFlags.Instance, "Public Instance");
				DebugConstructors(onType, BindingFlags.NonPublic	| BindingFlags.Static, "NonPublic Static");
				DebugConstructors(onType, BindingFlags.NonPublic	| BindingFlags.Instance, "NonPublic Instance");
			}
		}

        /// <summary>
        /// Debug all properties on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAllProperties(Type onType)
		{
			Debug.LogError("DebugAllProperties: "+ (onType == null ? "<NULL>" :onType.ToString()));
			if (onType != null)
			{
				DebugProperties(onType, BindingFlags.Public	| BindingFlags.Static, "Public Static");
				DebugProperties(onType, BindingFlags.Public	| BindingFlags.Instance, "Public Instance");
				DebugProperties(onType, BindingFlags.NonPublic	| BindingFlags.Static, "NonPublic Static");
				DebugProperties(onType, BindingFlags.NonPublic	| BindingFlags.Instance, "NonPublic Instance");
			}
		}

        /// <summary>
        /// Debug all fields on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAllFields(Type onType)
		{
			Debug.LogError("DebugAllFields: "+ (onType == null ? "<NULL>" :onType.ToString()));
			if (onType != null)
			{
				DebugFields(onType, BindingFlags.Public	| BindingFlags.Static, "Public Static");
				DebugFields(onType, BindingFlags.Public	| BindingFlags.Instance, "Public Instance");
				DebugFields(onType, BindingFlags.NonPublic	| BindingFlags.Static, "NonPublic Static");
				DebugFields(onType, BindingFlags.NonPublic	| BindingFlags.Instance, "NonPublic Instance");
			}
		}

        /// <summary>
        /// Debug all the members on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
		public static void DebugAllMembers(Type onType)
		{
			Debug.LogError("DebugAllMembers: "+ (onType == null ? "<NULL>" :onType.ToString()));
			if (onType != null)
			{
				// GetMembers covers every member kind, including the methods, constructors, fields
				// and properties listed by the other sections.
				DebugMembers(onType, BindingFlags.Public	| BindingFlags.Static, "Public Static");
				DebugMembers(onType, BindingFlags.Public	| BindingFlags.Instance, "Public Instance");
				DebugMembers(onType, BindingFlags.NonPublic	| BindingFlags.Static, "NonPublic Static");
				DebugMembers(onType, BindingFlags.NonPublic	| BindingFlags.Instance, "NonPublic Instance");
			}
		}

        /// <summary>
        /// Debug all Properties on Type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
        /// <param name="withBindingAttributes">How to find thos properties.</param>
        /// <param name="startMessage">Display a special message before the debug data is written.</param>
		public static void DebugProperties(Type onType, BindingFlags withBindingAttributes, string startMessage = null)
		{
			if (onType != null)
			{
				if (!string.IsNullOrEmpty(startMessage)) 
				{
					Debug.LogWarning (startMessage);
				}
				
				PropertyInfo[] props = onType.GetProperties(withBindingAttributes);
				if (props != null)
				{
					foreach (PropertyInfo prop in props)
					{
						if (prop != null)
						{
							Debug.Log (prop.Name + 
								"\nType:" + prop.PropertyType + 
								"\nCanRead" + prop.CanRead +
   								"\nCanWrite" + prop.CanWrite +
								"\nDeclaringType" + prop.DeclaringType +
								"\n-+-+-+-+-+-+-+-+-"
							);
						}
					}
				}
			}
		}
		
        /// <summary>
        /// Debug all Methods on type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
        /// <param name="withBindingAttributes">How to find thos methods.</param>
        /// <param name="startMessage">Display a special message before the debug data is written.</param>
		public static void DebugMethods(Type onType, BindingFlags withBindingAttributes, string startMessage = null)
		{
		 	if (onType != null)
			{
				if (!string.IsNullOrEmpty(startMessage)) 
				{
					Debug.LogWarning (startMessage);
				}
				
				MethodInfo[] methods = onType.GetMethods(withBindingAttributes);
				if (methods != null)
				{
					foreach (MethodInfo method in methods)
					{
						if (method != null)
						{
							ParameterInfo[] infos = method.GetParameters();
							string debugParameters = string.Empty;
							if (infos != null && infos.Length > 0)
							{
								for (int i = 0; i < infos.Length; i++)
								{
									if (infos[i] != null)
									{
										// Every parameter is prefixed with ", ". The leading pair
										// is cut afterwards: ", A a, B b" becomes "A a, B b".
										debugParameters += ", " + infos[i];
									}
								}
								// Strips the leading ", " added by the first parameter.
								debugParameters = debugParameters.Remove(0, 2);
							}
							Debug.Log (method.Name +  "("+debugParameters+")"+
	                      		"\nReturnType:" + method.ReturnType +
								"\n-+-+-+-+-+-+-+-+-"
							);
						}
					}
				}
			}
		}

        /// <summary>
        /// Debug all Constructors on Type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
        /// <param name="withBindingAttributes">How to find thos constructors.</param>
        /// <param name="startMessage">Display a special message before the debug data is written.</param>
		public static void DebugConstructors(Type onType, BindingFlags withBindingAttributes, string startMessage = null)
		{
			if (onType != null)
			{
				if (!string.IsNullOrEmpty(startMessage)) 
				{
					Debug.LogWarning (startMessage);
				}
				ConstructorInfo[] constructors = onType.GetConstructors(withBindingAttributes);
				if (constructors != null)
				{
					foreach (ConstructorInfo constructor in constructors)
					{
						if (constructor != null)
						{
							ParameterInfo[] infos = constructor.GetParameters();
							string debugParameters = string.Empty;
							if (infos != null && infos.Length > 0)
							{
								for (int i = 0; i < infos.Length; i++)
								{
									if (infos[i] != null)
									{
										debugParameters += ", " + infos[i];
									}
								}
								debugParameters = debugParameters.Remove(0, 2);
							}
							// Name is ".ctor" for instance constructors and ".cctor" for the
							// static one.
							Debug.Log (constructor.Name +  "("+debugParameters+")"+
								"\n-+-+-+-+-+-+-+-+-"
							);
						}
					}
				}
			}
		}

        /// <summary>
        /// Debug all Fields on Type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
        /// <param name="withBindingAttributes">How to find thos fields.</param>
        /// <param name="startMessage">Display a special message before the debug data is written.</param>
		public static void DebugFields(Type onType, BindingFlags withBindingAttributes, string startMessage = null)
		{
			if (onType != null)
			{
				if (!string.IsNullOrEmpty(startMessage)) 
				{
					Debug.LogWarning (startMessage);
				}
				
				FieldInfo[] fields = onType.GetFields(withBindingAttributes);
				if (fields != null)
				{
					foreach (FieldInfo field in fields)
					{
						if (field != null)
						{
							Debug.Log (field.Name + 
	                      		"\nType:" + field.FieldType + 
								"\nIsLiteral:" + field.IsLiteral +
								"\n-+-+-+-+-+-+-+-+-"
							);
						}
					}
				}
			}
		}

        /// <summary>
        /// Debug all members on Type.
        /// </summary>
        /// <param name="onType">Type to debug.</param>
        /// <param name="withBindingAttributes">How to find thos members.</param>
        /// <param name="startMessage">Display a special message before the debug data is written.</param>
		public static void DebugMembers(Type onType, BindingFlags withBindingAttributes, string startMessage = null)
		{
		 	if (onType != null)
			{
				if (!string.IsNullOrEmpty(startMessage)) 
				{
					Debug.LogWarning (startMessage);
				}
				
				MemberInfo[] members = onType.GetMembers(withBindingAttributes);
				if (members != null)
				{
					foreach (MemberInfo member in members)
					{
						if (member != null)
						{
							Debug.Log (member.Name + 
								"\nType:" + member.MemberType + 
								"\n-+-+-+-+-+-+-+-+-"
							);
						}
					}
				}
			}
		}
		#endregion
	}
}
