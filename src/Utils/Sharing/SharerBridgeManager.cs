/*
 * Hands out one cached sharer, always the Android one. Each of its methods opens a short-lived
 * handle to the Java SharerBridge class and calls a static share method on it. In the editor every
 * call returns at once, and failed JNI calls are only logged. The nested mock only writes the
 * share arguments to the log.
 */
using System;
using UnityEngine;

namespace Brilarex.Utils{
	/// <summary>
	/// serves up the most appropriate ISharer implementation.
	/// </summary>
	public class SharerBridgeManager {

		private static ISharer cachedInstance;

		#region Singleton

		public static ISharer SharedInstance {
			get {
				if (cachedInstance == null) {
					cachedInstance = new SharerBridgeManager.AndroidSharer();
				}
				
				return cachedInstance;
			}
		}
		
		/// <summary>
		/// Only drops the reference without disposing anything, so the next access builds a new
		/// sharer.
		/// </summary>
		public static void DestroySharedInstance(){
			if (cachedInstance != null) {
				cachedInstance = null;
			}
		}

		#endregion Singleton

		private class AndroidSharer : ISharer{

			#region ISharer

			public void Share(string msg){
				if (Application.isEditor) {
					return;
				}

				try {
					// The Java class handle is created for each call and released by the using
					// block.
					using (AndroidJavaClass jcla = new AndroidJavaClass ("SharerBridge")) {
						jcla.CallStatic ("attemptToShareMessage", msg);
					}
				}catch(Exception e) {
					Debug.Log ("AndroidSharer.Share: Failed to invoke: " + e.Message);
				}
			}
			public void Share(string msg, string url, string photoPath){
				if (Application.isEditor) {
					return;
				}
				
				try {
					using (AndroidJavaClass jcla = new AndroidJavaClass ("SharerBridge")) {
						// The Java method takes the photo path before the URL, the reverse of this
						// method's parameter order.
						jcla.CallStatic ("attemptToShare", msg, photoPath, url);
					}
				}catch(Exception e) {
					Debug.Log ("AndroidSharer.Share: Failed to invoke: " + e.Message);
				}
			}

			public void ShareUrl(string msg, string url){
				if (Application.isEditor) {
					return;
				}
				
				try {
					using (AndroidJavaClass jcla = new AndroidJavaClass ("SharerBridge")) {
						jcla.CallStatic ("attemptToShareURL", msg, url);
					}
				}catch(Exception e) {
					Debug.Log ("AndroidSharer.ShareUrl: Failed to invoke: " + e.Message);
				}
			}

			public void ShareImage(string msg, string photoPath){
				if (Application.isEditor) {
					return;
				}
				
				try {
					using (AndroidJavaClass jcla = new AndroidJavaClass ("SharerBridge")) {
						jcla.CallStatic ("attemptToShareImage", msg, photoPath);
					}
				}catch(Exception e) {
					Debug.Log ("AndroidSharer.ShareImage: Failed to invoke: " + e.Message);
				}
			}

			#endregion ISharer
		}

		/// <summary>
		/// Writes each argument, quoted, to the log instead of sharing it.
		/// </summary>
		private class MockSharer : ISharer{

			#region ISharer

			public void Share (string msg)
			{
				Debug.Log ("Share: '" + msg + "'");
			}
			public void Share (string msg, string url, string photoPath)
			{
				Debug.Log ("Share: '" + msg + "': '" + url + "': '" + photoPath + "'");
			}

			public void ShareUrl(string msg, string url){
				Debug.Log ("ShareUrl: '" + msg + "': '" + url + "'");
			}

			public void ShareImage(string msg, string photoPath){
				Debug.Log ("ShareImage: '" + msg + "': '" + photoPath + "'");
			}
			#endregion ISharer
		}
	}

}
