using System;
using System.Collections;

using UnityEngine;

using eldalio.Operations;

namespace Zenvoro.Content
{
	/// <summary>
	/// Asset bundle load delegate.
	/// </summary>
	public delegate void AssetBundleLoadDelegate<T>(T loadedObj, string error)
		where T : UnityEngine.Object;

	/// <summary>
	/// Asset bundle bridge.
	/// Acts as a bridge between the bundle for various AssetBundle methods, for easier integration into eldalio.Operations.
	/// </summary>
	public interface IAssetBundleBridge
	{
		#region === Get/Set Fields ===

		/// <summary>
		/// Gets the bundle.
		/// </summary>
		/// <value>The bundle.</value>
		AssetBundle Bundle
		{
			// Direct access to the wrapped AssetBundle. Calls made on it go around this bridge.
			get;
		}

		/// <summary>
		/// Gets the name of the bundle.
		/// </summary>
		/// <value>The name of the bundle.</value>
		string BundleName
		{
			// The name can be read without going through Bundle.
			get;
		}

		/// <summary>
		/// These are methods declared among the fields. The generic form is constrained to
		/// UnityEngine.Object types.
		/// </summary>
		string[] GetAllObjectNames<T>() where T : UnityEngine.Object;
		/// <summary>
		/// The form with no type argument.
		/// </summary>
		string[] GetAllObjectNames();
		/// <summary>
		/// Kept apart from the generic form for GameObject, matching LoadGameObject and
		/// LoadAllGameObjects.
		/// </summary>
		string[] GetAllGameObjectNames();
		#endregion

		#region === Methods ===

		#region === Get Objects ===

		#region === Load Objects Async ===

		/// <summary>
		/// Loads the object async operation.
		/// </summary>
		/// <returns>The object async operation.</returns>
		/// <param name="name">Name.</param>
		/// <param name="loadedCB">Loaded CB.</param>
		System.Collections.IEnumerator LoadObjectAsyncOperation<T>(string name, AssetBundleLoadDelegate<T> loadedCB)
			where T : UnityEngine.Object;

		/// <summary>
		/// Counterpart of the generic overload without a type argument, with the callback typed to
		/// UnityEngine.Object. Results and errors both arrive through loadedCB.
		/// </summary>
		System.Collections.IEnumerator LoadObjectAsyncOperation(string name, AssetBundleLoadDelegate<UnityEngine.Object> loadedCB);

		/// <summary>
		/// Loads the game object async operation.
		/// </summary>
		/// <returns>The game object async operation.</returns>
		/// <param name="name">Name.</param>
		/// <param name="loadedCB">Loaded CB.</param>
		System.Collections.IEnumerator LoadGameObjectAsyncOperation(string name, AssetBundleLoadDelegate<UnityEngine.GameObject> loadedCB);
		#endregion

		#region === Load Objects ===

		/// <summary>
		/// Loads the object.
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="name">Name.</param>
		T LoadObject<T>(string name)
			where T : UnityEngine.Object;
		
		/// <summary>
		/// Loads the object.
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="name">Name.</param>
		UnityEngine.Object LoadObject(string name);

		/// <summary>
		/// Loads the game object.
		/// </summary>
		/// <returns>The game object.</returns>
		/// <param name="name">Name.</param>
		GameObject LoadGameObject(string name);
		#endregion

		#region === Load Main Asset ===

		/// <summary>
		/// Gets the name of the main asset.
		/// </summary>
		/// <returns>The main asset name.</returns>
		string GetMainAssetName();

		/// <summary>
		/// Loads the main asset.
		/// </summary>
		/// <returns>The main asset.</returns>
		UnityEngine.Object LoadMainAsset();

		/// <summary>
		/// Loads the main asset async operation.
		/// </summary>
		/// <returns>The main asset async operation.</returns>
		/// <param name="loadedCB">Loaded CB.</param>
		System.Collections.IEnumerator LoadMainAssetAsyncOperation(AssetBundleLoadDelegate<UnityEngine.Object> loadedCB);
		#endregion

		#region === Load All ===

		/// <summary>
		/// Loads all objects.
		/// </summary>
		/// <returns>The all objects.</returns>
		T[] LoadAllObjects<T>() where T : UnityEngine.Object;
		
		/// <summary>
		/// Loads all objects.
		/// </summary>
		/// <returns>The all objects.</returns>
		UnityEngine.Object[] LoadAllObjects();

		/// <summary>
		/// Loads all game objects.
		/// </summary>
		/// <returns>The all game objects.</returns>
		GameObject[] LoadAllGameObjects();
		#endregion
		#endregion

		/// <summary>
		/// Unload the specified unloadAllLoadedObjects.
		/// </summary>
		/// <param name="unloadAllLoadedObjects">Unload all loaded objects.</param>
		void Unload(bool unloadAllLoadedObjects);
		#endregion
	}
}
