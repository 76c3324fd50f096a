using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace eldalio.Misc.Obj
{
  /// <summary>
  /// Lookups over parsed OBJ objects and MTL materials. Name comparisons are exact and
  /// case-sensitive.
  /// </summary>
  public static class ObjExtensionMethods
  {
		/// <summary>
		/// Null elements are skipped. A null collection makes Enumerable.Where throw
		/// ArgumentNullException. No match gives an empty array.
		/// </summary>
		public static IObj[] FindObjsWithName<T>(this IEnumerable<T> collection, string objName)
		where T : IObj
		{
			List<IObj> retObjs = new List<IObj>();
			retObjs.AddRange ( Enumerable.Cast<IObj>(Enumerable.ToArray<T>(
				Enumerable.Where<T>(collection, (T obj) => { return obj != null && obj.ObjName == objName; }))) );
			return retObjs.ToArray();
		}

		/// <summary>
		/// Keeps names in order of first appearance and drops empty names and duplicates.
		/// List.Contains is linear, so the cost grows with the square of the number of distinct
		/// names.
		/// </summary>
		public static string[] FindAllGroupNames<T>(IEnumerable<T> collection, bool onlyIncludeFirstGroup)
		where T : IObj
		{
			List<string> groupNames = new List<string>();
			if (collection != null)
			{
				foreach (T obj in collection)
				{
					if (obj == null) continue;
					if (obj.GroupNames == null) continue;
					for (int i=0; i<obj.GroupNames.Length; i++)
					{
						if (string.IsNullOrEmpty(obj.GroupNames[i])) continue;
						if (groupNames.Contains(obj.GroupNames[i])) continue;
						groupNames.Add (obj.GroupNames[i]);
					}
				}
			}
			return groupNames.ToArray();
		}

		/// <summary>
		/// Returns the first material with an exactly matching name. A null collection or an empty
		/// name returns null.
		/// </summary>
		public static IObjMtl FindMtl<T>(this IEnumerable<T> collection, string mtlName)
		where T : IObjMtl
		{
			if (collection == null) return null;
			if (string.IsNullOrEmpty(mtlName)) return null;
			foreach (IObjMtl mtl in collection)
			{
				if (mtl == null) continue;
				if (mtl.Name != mtlName) continue;
				return mtl;
			}
			return null;
		}

		/// <summary>
		/// Parses through collection's material names, and finds them in selectedMtls.
		/// </summary>
		/// <returns>The used mtls.</returns>
		/// <param name="collection">Collection to scan on.</param>
		/// <param name="selectedMtls">Pass all mtls here</param>
		/// <typeparam name="T">Collection element type; must implement IObj.</typeparam>
		/// <typeparam name="U">Collection of materials to search; must implement IObjMtl.</typeparam>
		public static IObjMtl[] FindUsedMtls<T,U>(this IEnumerable<T> collection, IEnumerable<U> selectedMtls)
		where T : IObj
		where U : IObjMtl
		{
			// A null material list gives an empty array. A null object collection gives no names,
			// and so also an empty array.
			List<IObjMtl> foundMtls = new List<IObjMtl>();
			if (selectedMtls != null)
			{
				string[] usedNames = collection.FindUsedMtlNames<T>();
				for (int i=0; i<usedNames.Length; i++)
				{
					// Names with no matching material are skipped. The result follows the order of
					// first use in the collection.
					IObjMtl mtl = selectedMtls.FindMtl<U>(usedNames[i]);
					if (mtl == null) continue;
					// Contains compares with Equals, so how duplicates are detected depends on the
					// IObjMtl implementation.
					if (foundMtls.Contains(mtl)) continue;
					foundMtls.Add (mtl);
				}
			}
			return foundMtls.ToArray();
		}

		/// <summary>
		/// Parses through collection's material names, include all in the ret array.
		/// </summary>
		/// <returns>The mtl names.</returns>
		/// <param name="collection">Collection.</param>
		/// <typeparam name="T">Collection element type; must implement IObj.</typeparam>
		public static string[] FindUsedMtlNames<T>(this IEnumerable<T> collection)
		where T : IObj
		{
			List<string> mtlNames = new List<string>();
			if (collection != null)
			{
				foreach (T obj in collection)
				{
					if (obj == null) continue;
					if (obj.MtlNames == null) continue;
					for (int i=0; i<obj.MtlNames.Length; i++)
					{
						if (string.IsNullOrEmpty(obj.MtlNames[i])) continue;
						if (mtlNames.Contains(obj.MtlNames[i])) continue;
						mtlNames.Add (obj.MtlNames[i]);
					}
				}
			}
			return mtlNames.ToArray();
		}

		/// <summary>
		/// Parses through all possible material texture names, and returns an array of unique instances.
		/// </summary>
		/// <returns>The all used texture names.</returns>
		/// <param name="collection">Collection of IObjMtl's to parse.</param>
		/// <typeparam name="T">Collection element type; must implement IObjMtl.</typeparam>
		public static string[] FindAllUsedTextureNames<T>(this IEnumerable<T> collection) where T : IObjMtl
		{
			List<string> textureNames = new List<string>();
			if (collection != null)
			{
				foreach (T mtl in collection)
				{
					// Null elements produce an empty array here, so they need no separate check.
					string[] newNames = mtl.FindUsedTextureNames<T>();
					for (int i=0; i<newNames.Length; i++)
					{
						if (!string.IsNullOrEmpty(newNames[i]))
						{
							if (!textureNames.Contains(newNames[i]))
							{
								textureNames.Add (newNames[i]);
							}
						}
					}

				}
			}
			return textureNames.ToArray();
		}

		/// <summary>
		/// Parses through all possible material texture names, and returns an array of unique instances
		/// for only that material.
		/// </summary>
		/// <returns>The used texture names.</returns>
		/// <param name="mtl">Mtl.</param>
		/// <typeparam name="T">Collection element type; must implement IObjMtl.</typeparam>
		public static string[] FindUsedTextureNames<T>(this T mtl) where T : IObjMtl
		{
			List<string> ret = new List<string>();
			if (mtl != null)
			{
				System.Action<string> add = (string toAdd) =>
				{
					if (!string.IsNullOrEmpty(toAdd) && !ret.Contains(toAdd))
					{
						ret.Add (toAdd);
					}
				};

				// The fixed order is ambient, diffuse, specular, shininess, transparency,
				// displacement, decal, bump.
				add.Invoke (mtl.AmbientTexName);
				add.Invoke (mtl.DiffuseTexName);
				add.Invoke (mtl.SpecTexName);
				add.Invoke (mtl.ShininessTexName);
				add.Invoke (mtl.TransparencyTexName);
				add.Invoke (mtl.DisplacementTexName);
				add.Invoke (mtl.DecalTexName);
				add.Invoke (mtl.BumpTexName);
			}
			return ret.ToArray();
		}

		/// <summary>
		/// Sets the material's textures from the loaded textures named in it.
		/// </summary>
		/// <param name="mtl">Mtl.</param>
		/// <param name="textures">Loaded textures, found by name.</param>
		public static void AttachRelevantTextures<T>(this T mtl, Texture[] textures) where T : IObjMtl
		{
			if (mtl == null || textures == null)
			{
				return;
			}
			System.Func<string, Texture> find = (string texName) =>
			{
				// Picks the first non-null texture whose name equals texName.
				return string.IsNullOrEmpty(texName) ? null : textures.FirstOrDefault(t => t != null && t.name == texName);
			};

			Texture tex;
			// Slots whose name has no loaded texture keep their current value rather than being
			// cleared.
			if ((tex = find(mtl.AmbientTexName)) != null) { mtl.AmbientTex = tex; }
			if ((tex = find(mtl.DiffuseTexName)) != null) { mtl.DiffuseTex = tex; }
			if ((tex = find(mtl.SpecTexName)) != null) { mtl.SpecTex = tex; }
			if ((tex = find(mtl.ShininessTexName)) != null) { mtl.ShininessTex = tex; }
			if ((tex = find(mtl.TransparencyTexName)) != null) { mtl.TransparencyTex = tex; }
			if ((tex = find(mtl.DisplacementTexName)) != null) { mtl.DisplacementTex = tex; }
			if ((tex = find(mtl.DecalTexName)) != null) { mtl.DecalTex = tex; }
			if ((tex = find(mtl.BumpTexName)) != null) { mtl.BumpTex = tex; }
		}
  }
}
