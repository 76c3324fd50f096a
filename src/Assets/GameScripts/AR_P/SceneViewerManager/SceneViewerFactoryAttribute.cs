using UnityEngine;
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace Zenvoro.Content.ARP
{
    /// <summary>
    /// Use to mark class that represents ISceneViewer for a particular Viewmap/View Type.  
    /// 
    /// The value represents the ViewMap mapped to the MonoBehavior class. This allows 
    /// a specialized ISceneViewer to react to different View Types from the Viewmap (e.g. a 
    /// proper ViewMap might have a simple ModelView and nested as a ContentView)
    /// </summary>
    [System.AttributeUsageAttribute(AttributeTargets.Class, Inherited = true, AllowMultiple = true)]
    public sealed class SceneViewerFactoryAttribute : System.Attribute
    {
        private readonly ViewType type;

        /// <summary>
        /// Create the factory attribute.
        /// </summary>
        /// <param name="type">The ViewMap Type handled.</param>
        public SceneViewerFactoryAttribute( ViewType type )
        {
            this.type = type;
        }

        /// <summary>
        /// The view type handled.
        /// </summary>
        public ViewType Type
        {
            get { return this.type; }
        }

        /// <summary>
        /// Query all ScenViewerFactory types in currently loaded assemblies, via reflection (expensive!).
        /// </summary>
        public static Type[] GetAllTypesWith()
        {
            // This reflects over every type in every loaded assembly on each call, so callers
            // should keep the result rather than call it repeatedly.
            return GetAllTypesWithAttribute<SceneViewerFactoryAttribute>( true, AppDomain.CurrentDomain.GetAssemblies() );
        }

        public static Dictionary<Type, SceneViewerFactoryAttribute[]> GetMappedTypes()
        {
            return GetTypeAttributeMap<SceneViewerFactoryAttribute>( true, AppDomain.CurrentDomain.GetAssemblies() );
        }

        public static SceneViewerFactoryAttribute[] GetAll()
        {
            // Flattens every attribute from every mapped type, so the same ViewType can appear
            // more than once.
            return GetMappedTypes().SelectMany( m => m.Value ).ToArray();
        }

        public static Dictionary<ViewType, Type> GenerateTypeMap()
        {
            var typeMap = new Dictionary<ViewType, Type>();
            var allMappedTypes = GetMappedTypes();
            foreach ( var typeMapping in allMappedTypes )
            {
                foreach ( var typeAttribute in typeMapping.Value )
                {
                    // The first type seen for a ViewType wins, and later types declaring the same
                    // ViewType are ignored without notice. Which one is first depends on assembly
                    // and type enumeration order.
                    if( !typeMap.ContainsKey( typeAttribute.Type ) )
                    {
                        typeMap[typeAttribute.Type] = typeMapping.Key;
                    }
                }
            }
            return typeMap;
        }

        #region Utility Functions

        private static Type[] GetAllTypesWithAttribute<T>( bool inherit = true, params Assembly[] inAssemblies ) where T : System.Attribute
        {
            var types = new List<Type>();
            if ( inAssemblies.Length > 0 )
            {
                var attrType = typeof( T );
                foreach ( var assembly in inAssemblies )
                {
                    try
                    {
                        // If GetTypes throws for an assembly, that whole assembly contributes no
                        // types, including any that could have loaded.
                        types.AddRange( assembly.GetTypes().Where( ( t ) => t.IsDefined( attrType, inherit ) ) );
                    }
                    catch
                    {
                        /* suppress dynamic assembly issues */
                    }
                }
            }
            return types.ToArray();
        }

        private static Dictionary<Type, T[]> GetTypeAttributeMap<T>( bool inherit = true, params Assembly[] inAssemblies ) where T : System.Attribute
        {
            var typeMap = new Dictionary<Type, T[]>();
            var typesWithAttr = GetAllTypesWithAttribute<T>( inherit, inAssemblies );
            if ( typesWithAttr.Length > 0 )
            {
                var attrType = typeof( T );
                for ( var i = 0; i < typesWithAttr.Length; i++ )
                {
                    // A type can carry several attributes (AllowMultiple), so it can map to
                    // several ViewTypes. With inherit true, attributes declared on base classes
                    // are included too.
                    typeMap[typesWithAttr[i]] = typesWithAttr[i].GetCustomAttributes(attrType, inherit).Where( a => a is T ).Select( a => a as T ).ToArray();
                }
            }
            return typeMap;
        }

        #endregion

    }
}
