/*
 * Wraps a Unity AssetBundle behind IAssetBundleBridge. If the bundle's main asset is an
 * AssetBundleManifestScriptableObject, its manifest supplies object names and the main asset's
 * name and type; otherwise the bundle itself is queried. Synchronous loads go straight to Load and
 * LoadAll. The asynchronous overloads all funnel into LoadObjectAsyncEnumerator, which yields
 * false each frame until Unity finishes and then reports through an AssetBundleLoadDelegate as an
 * (object, error) pair. Those enumerators only make progress while the caller keeps calling
 * MoveNext, directly or as a coroutine.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zenvoro.Content;
using UnityEngine;

namespace Zenvoro.Content
{
    public class AssetBundleBridgeImpl : IAssetBundleBridge
    {
        AssetBundle assetBundle;
        /// <summary>
        /// Stays null for a null bundle, or for one whose main asset is not a manifest object; that
        /// sends the methods below down their bundle-only paths.
        /// </summary>
        IAssetBundleManifest manifest;

        public AssetBundleBridgeImpl(AssetBundle bundleToUse)
        {
            this.assetBundle = bundleToUse;
            if (this.assetBundle != null)
            {
                var manifestScObj = this.assetBundle.mainAsset as AssetBundleManifestScriptableObject;
                if (manifestScObj != null)
                {
                    manifest = manifestScObj.Manifest;
                }
            }
        }

        public override string ToString()
        {
            string str = base.ToString();
            str += string.Format("\nassetBundle={0}", (assetBundle == null) ? "null" : assetBundle.ToString());
            str += string.Format("\nmanifest={0}", (manifest == null) ? "null" : manifest.ToString());
            return str;
        }

        public AssetBundle Bundle { get { return assetBundle; } }
        public string BundleName { get { return (assetBundle == null) ? null : assetBundle.name; } }
        
        /// <summary>
        /// With a manifest, the names come from it without loading any asset. Without one, every
        /// object of type T is loaded just to read its name, and a missing bundle yields an empty
        /// array.
        /// </summary>
        public string[] GetAllObjectNames<T>() where T : UnityEngine.Object
        {
            var retVal = new List<string>();
            if (this.manifest != null)
            {
                Debug.Log("AssetBundleBridge.GetAllObjectNames: " + this.manifest.ManifestVersion + " " + this.manifest.BuildVersion + " " + this.manifest.Platform + " " + this.manifest.MainAssetName + "\n" + this.manifest.ToString());
                return manifest.GetAllObjectNames<T>();
            }
            else
            {
                var objArray = LoadAllObjects<T>();
                if (objArray != null)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        retVal.Add(objArray[i].name);
                    }
                }
            }
            return retVal.ToArray();
        }
        public string[] GetAllObjectNames()
        {
            return GetAllObjectNames<UnityEngine.Object>();
        }
        public string[] GetAllGameObjectNames()
        {
            return GetAllObjectNames<GameObject>();
        }

        /// <summary>
        /// Returns null when there is no bundle or when the loaded object is not a T, because the
        /// as cast gives null instead of throwing.
        /// </summary>
        public T LoadObject<T>(string name) where T : UnityEngine.Object
        {
            T loadedObject = default(T);
            if (assetBundle != null)
            {
                loadedObject = assetBundle.Load(name, typeof(T)) as T;
            }
            return loadedObject;
        }
        public UnityEngine.Object LoadObject(string name)
        {
            return LoadObject<UnityEngine.Object>(name);
        }
        public GameObject LoadGameObject(string name)
        {
            return LoadObject<GameObject>(name);
        }


        /// <summary>
        /// Prefers the manifest's name, then the bundle's own main asset name, and returns null
        /// when neither exists.
        /// </summary>
        public string GetMainAssetName()
        {
            if (manifest != null)
            {
                return manifest.MainAssetName;
            }
            else if (assetBundle != null && assetBundle.mainAsset != null)
            {
                return assetBundle.mainAsset.name;
            }
            return null;
        }
        public UnityEngine.Object LoadMainAsset()
        {
            if (manifest != null)
            {
                return LoadObject(manifest.MainAssetName);
            }
            else if (assetBundle != null)
            {
                return assetBundle.mainAsset;
            }
            return null;
        }
        /// <summary>
        /// With a manifest, the asset is loaded asynchronously by the manifest's name and type,
        /// yielding false once per frame of the inner load. Without one, mainAsset is read
        /// synchronously and the callback fires on the first MoveNext without any yield. In that
        /// case the error string tells apart a missing bundle from a bundle with no main asset.
        /// </summary>
        public IEnumerator LoadMainAssetAsyncOperation(AssetBundleLoadDelegate<UnityEngine.Object> loadedCB)
        {
            if (manifest != null)
            {
                var op = this.LoadObjectAsyncEnumerator(manifest.MainAssetName, manifest.MainAssetType, loadedCB);
                while (op.MoveNext())
                {
                    yield return false;
                }
            }
            else
            {
                UnityEngine.Object mainAsset = null;
                string error = null;

                if (this.assetBundle == null)
                {
                    error = "No asset bundle to load from.";
                }
                else if ((mainAsset = assetBundle.mainAsset) == null)
                {
                    error = "Asset bundle does not have main asset.";
                }

                if (loadedCB != null)
                {
                    loadedCB(mainAsset, error);
                }
            }
        }

        /// <summary>
        /// Returns an empty array rather than null when there is no bundle or LoadAll returns null;
        /// each element is cast to T.
        /// </summary>
        public T[] LoadAllObjects<T>() where T : UnityEngine.Object
        {
            var retVal = new List<T>();

            if (this.assetBundle != null)
            {
                var objArray = this.assetBundle.LoadAll(typeof(T));
                if (objArray != null)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        retVal.Add((T)objArray[i]);
                    }
                }
            }

            return retVal.ToArray();
        }
        public UnityEngine.Object[] LoadAllObjects()
        {
            return LoadAllObjects<UnityEngine.Object>();
        }
        public GameObject[] LoadAllGameObjects()
        {
            return LoadAllObjects<GameObject>();
        }

        /// <summary>
        /// Wraps the caller's typed callback in an untyped one so the shared enumerator can do the
        /// load. The cast to T runs only when the load reported no error; if the cast throws, its
        /// message becomes the error and the callback gets default(T). Each inner yield becomes one
        /// yield here, so the frame count matches the inner load.
        /// </summary>
        public IEnumerator LoadObjectAsyncOperation<T>(string name, AssetBundleLoadDelegate<T> loadedCB) where T : UnityEngine.Object
        {
            var onLoadCompleteCB = new AssetBundleLoadDelegate<UnityEngine.Object>((UnityEngine.Object cb_loadedObj, string cb_error) =>
            {
                T obj = default(T);
                string error = cb_error;
                if (string.IsNullOrEmpty(error))
                {
                    try
                    {
                        obj = (T)cb_loadedObj;
                    }
                    catch (System.Exception ex)
                    {
                        error = ex.Message;
                    }
                }
                if (loadedCB != null)
                {
                    loadedCB(obj, error);
                }
            });

            var loadOp = this.LoadObjectAsyncEnumerator(name, typeof(T), onLoadCompleteCB);
            while (loadOp.MoveNext())
            {
                yield return false;
            }
        }
        public IEnumerator LoadObjectAsyncOperation(string name, AssetBundleLoadDelegate<UnityEngine.Object> loadedCB)
        {
            return LoadObjectAsyncOperation<UnityEngine.Object>(name, loadedCB);
        }
        public IEnumerator LoadGameObjectAsyncOperation(string name, AssetBundleLoadDelegate<GameObject> loadedCB)
        {
            return LoadObjectAsyncOperation<GameObject>(name, loadedCB);
        }

        /// <summary>
        /// Does nothing without a bundle; otherwise logs this bridge's description and passes the
        /// flag through to AssetBundle.Unload.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (this.assetBundle != null)
            {
                Debug.Log(string.Format("IAssetBundleBridge.Unload() Called On #{0}", ToString()));
                this.assetBundle.Unload(unloadAllLoadedObjects);
            }
        }


        /// <summary>
        /// Calls loadedCB once, when the enumerator runs to its end, with either a non-null object
        /// and a null error or a null object and an error. For example, a missing GameObject named
        /// Hero gives the error Object "Hero" of type "GameObject" was not found.
        /// </summary>
        private IEnumerator LoadObjectAsyncEnumerator(string name, System.Type ofType, AssetBundleLoadDelegate<UnityEngine.Object> loadedCB)
        {
            AssetBundleRequest request = null;
            string error = null;
            UnityEngine.Object obj = null;

            if (assetBundle != null)
            {
                request = assetBundle.LoadAsync(name, ofType);
                // Yields false until Unity marks the AssetBundleRequest done; how often the caller
                // calls MoveNext sets how often completion is checked.
                while (!request.isDone)
                {
                    yield return false;
                }
                if (request.asset != null)
                {
                    try
                    {
                        obj = request.asset;
                    }
                    catch (System.Exception ex)
                    {
                        error = ex.Message;
                    }
                }
                else
                {
                    error = "Object \"" + name + "\" of type \"" + ofType.Name + "\" was not found.";
                }
            }
            else
            {
                error = "No asset bundle to load from.";
            }

            if (loadedCB != null)
            {
                loadedCB(obj, error);
            }
        }
    }
}
