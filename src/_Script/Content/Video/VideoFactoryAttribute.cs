/*
 * Keeps a registry of video controller classes by name, so a player can be chosen at runtime from
 * a string. A class opts in by carrying this attribute with a name. The lookups scan every
 * assembly loaded in the current AppDomain on each call and cache nothing. GetTypeAttributeMap
 * builds a type-to-attributes dictionary from GetAllTypesWithAttribute, and the public helpers
 * flatten, dedupe or search that map. CreateInstanceOfType resolves a name to a type and builds it
 * with its parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenvoro.Content.Video
{
    /// <summary>
    /// Inherited = true together with the inherit: true searches means a subclass of a tagged class
    /// is found as well and reports the same name. For example, if Base has [VideoFactory("X")] and
    /// Derived : Base, both types map to "X".
    /// </summary>
    [AttributeUsage(
        AttributeTargets.Class,
        Inherited = true,
        AllowMultiple = false)]
    public sealed class VideoFactoryAttribute : Attribute
    {
        private readonly string videoTypeName;

        /// <summary>
        /// The name is stored as given, and lookups compare it with == against the requested
        /// string, so the match is exact and case-sensitive.
        /// </summary>
        public VideoFactoryAttribute(string videoTypeName)
        {
            this.videoTypeName = videoTypeName;
        }

        public string VideoTypeName
        {
            get { return this.videoTypeName; }
        }

        public static Type[] GetAllTypesWith()
        {
            // Each call reflects over all loaded assemblies again, so results include assemblies
            // loaded since the previous call.
            return GetAllTypesWithAttribute<VideoFactoryAttribute>(inherit: true, inAssemblies: AppDomain.CurrentDomain.GetAssemblies());
        }

        public static Dictionary<Type, VideoFactoryAttribute[]> GetMappedTypes()
        {
            return GetTypeAttributeMap<VideoFactoryAttribute>(inherit: true, inAssemblies: AppDomain.CurrentDomain.GetAssemblies());
        }

        public static VideoFactoryAttribute[] GetAll()
        {
            // With AllowMultiple = false each array normally holds one attribute, so this is
            // roughly one entry per tagged type, inherited ones included.
            return GetMappedTypes().SelectMany(m => m.Value).ToArray();
        }

        public static string[] GetAllVideoTypeNames()
        {
            // A list with Contains keeps the first-seen order and drops repeats, so the "X" shared
            // by a base and a derived class appears once.
            List<string> vTypeNames = new List<string>();
            VideoFactoryAttribute[] vcFactories = GetAll();

            foreach (var factory in vcFactories)
            {
                if (!vTypeNames.Contains(factory.VideoTypeName))
                {
                    vTypeNames.Add(factory.VideoTypeName);
                }
            }

            return vTypeNames.ToArray();
        }

        public static Type GetTypeForVideoTypeName(string videoTypeName)
        {
            // When nothing matches, FirstOrDefault yields a default KeyValuePair whose Key is
            // null, so callers get null rather than an exception. If several types share the name,
            // the result is whichever the dictionary enumerates first.
            return GetMappedTypes().FirstOrDefault(m => m.Value.Any(a => a.VideoTypeName == videoTypeName)).Key;
        }

        /// <summary>
        /// Returns null in three cases: no type carries the name, the type has no public
        /// parameterless constructor, or construction throws, because the catch swallows every
        /// exception.
        /// </summary>
        public static object CreateInstanceOfType(string forVideoTypeName)
        {
            try
            {
                object instance = null;

                Type videoType = GetTypeForVideoTypeName(forVideoTypeName);
                if (videoType != null)
                {
                    // This check avoids calling Activator.CreateInstance on a type that needs
                    // arguments and treats such a type as not creatable.
                    if (videoType.GetConstructor(Type.EmptyTypes) != null)
                    {
                        instance = Activator.CreateInstance(videoType);
                    }
                }

                return instance;
            }
            catch
            {
                // nop
            }

            return null;
        }

        private static Type[] GetAllTypesWithAttribute<T>(bool inherit = true, params Assembly[] inAssemblies)
            where T : Attribute
        {
            List<Type> typesWithAttribute = new List<Type>();

            if (inAssemblies.Length > 0)
            {
                Type aType = typeof(T);

                foreach (var a in inAssemblies)
                {
                    try
                    {
                        // The local function captures aType and inherit, so each type is tested
                        // with IsDefined using the same inheritance rule as the later
                        // GetCustomAttributes call.
                        bool searchAttributeOfType(Type t) { return t.IsDefined(aType, inherit); }

                        // GetTypes can throw for assemblies whose types fail to load. The catch
                        // then skips that assembly entirely, including any of its types that did
                        // load.
                        typesWithAttribute.AddRange(a.GetTypes().Where(searchAttributeOfType));
                    }
                    catch
                    {
                        // nop - just don't add this assembly
                    }
                }
            }

            return typesWithAttribute.ToArray();
        }

        private static Dictionary<Type, T[]> GetTypeAttributeMap<T>(bool inherit = true, params Assembly[] inAssemblies) where T : Attribute
        {
            Dictionary<Type, T[]> typeAttribMap = new Dictionary<Type, T[]>();
            Type[] typesWAttrib = GetAllTypesWithAttribute<T>(inherit, inAssemblies);

            if (typesWAttrib.Length > 0)
            {
                Type aType = typeof(T);
                for (int i = 0; i < typesWAttrib.Length; i++)
                {
                    // The indexer assignment makes a repeated type replace its earlier entry
                    // instead of throwing. The is/as filter narrows the object[] from
                    // GetCustomAttributes to T[].
                    typeAttribMap[typesWAttrib[i]] = typesWAttrib[i].GetCustomAttributes(aType, inherit).Where(a => a is T).Select(a => a as T).ToArray();
                }
            }

            return typeAttribMap;
        }
    }
}
