using System.Collections;
using UnityEngine;
using System;
using System.IO;
using Brilarex.Utils;

namespace Zenvoro.Content.ARP
{
	public partial class ScreenShotBridge : MonoBehaviour 
	{
		public ScreenShotBehaviour ScreenShotCaptureBhvr;
		
		public event ShareContentRequestDelegate ShareContentRequestedEvent;
		public event Action PhotoSavedToCameraRollEvent;
		
		private string currentlySavingPath = null;
		
		
		private Coroutine currentCompositeOp = null;
		

		// Use this for initialization
		void Start () 
		{
			RegisterListeners();
		}
		
		
		// Update is called once per frame
		void Update () 
		{
			if (Input.GetKeyDown(KeyCode.R))
				OnCaptureScreenShotRequestEvent();
		}
		
		void OnEnable()
		{
			RegisterListeners();
		}
		
		void OnDisable()
		{
			UnregisterListeners();
		}
		
		
		
		private string GenerateGalleryItemJSON(string forCollection)
		{
			belmevel.Internal.IGalleryItem[] results = null;
			
			if (string.IsNullOrEmpty(forCollection))
				results = belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.All();
			else
				results = belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.FindGalleryItems(forCollection);
			
			return belmevel.Internal.GalleryItemJSONBridge.GalleryItemsToJSON(results);
		}
		
		
		private void OnRemoveGalleryItemEvent(string itemID)
		{
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.Remove(itemID, true);
		}
		
		private void OnRemoveGalleryItemsEvent(string forCollection)
		{
			belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.RemoveAllForCollection(forCollection, true);
		}
		
		// Notifies: on success, with the JSON GalleryItem representation 
		//			on error, with an error description
		private void OnSavePhotoToGalleryEvent(string photoPath, string forCollection)
		{
			belmevel.Internal.IGalleryItem result = null;
			string error = null;
	
			string localPath = this.FileURLToPath(photoPath);
			
			if (string.IsNullOrEmpty(localPath))
			{
				error = "Invalid path provided.";
			}
			else if (!File.Exists(localPath))
			{
				error = "Invalid path provided, file does not appear to exist.";
			}
			else
			{
				belmevel.Internal.IGalleryDB db = belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge;
				
				belmevel.Internal.GalleryItem resultItem = new belmevel.Internal.GalleryItem();
				resultItem.ID = db.GenerateUnusedID();
				resultItem.CacheTime = System.DateTime.UtcNow;
				
				resultItem.Collection = !string.IsNullOrEmpty(forCollection)? forCollection : string.Empty;
				resultItem.ItemType = belmevel.Internal.GalleryItemType.Texture;
				resultItem.Path = localPath;
				
				if (db.Save(resultItem))
				{
					result = db.FindGalleryItem(resultItem.ID);
					if (result == null) error = "Error in saving process.";
				}
				else
				{
					error = "Failed to save item.";				
				}
			}
			
			//Run callback in particular
			if (error != null)
				ARPCoherentControllerManager.SharedInstance.NotifyGallerySaveFailed(photoPath, error);
			else
				ARPCoherentControllerManager.SharedInstance.NotifyGallerySaveSuccess(belmevel.Internal.GalleryItemJSONBridge.GalleryItemToJSON(result));
		}
			
		// simply take a screen shot
		private void OnCaptureScreenShotRequestEvent()
		{
			Rect captureRect = new Rect(0,0,Screen.width, Screen.height);
			
			ScreenShotCaptureBhvr.TakeScreenShotRequest(captureRect);	
		}
		
		
		private void OnScreenshotCaptured(Texture2D texture, string filepath, string error)
		{
			string siteLocalUrl = GenerateUrl(filepath);

			if (!string.IsNullOrEmpty(error))
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotFailed(error); 
			}
			else
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotCaptured(siteLocalUrl);
			}
		}
		
		
		private void OnSaveGalleryTexToCameraRollRequest(string id)
		{
			belmevel.Internal.IGalleryItem item = belmevel.Internal.BelmevelResources.SharedInstance.GalleryBridge.FindGalleryItem(id);
			if (item == null) return;
			
			this.OnSaveScreenShotToCameraRollRequestEvent(item.Path, string.Empty);
		}

		// saves image to the camera roll:		
		private void OnSaveScreenShotToCameraRollRequestEvent(string atPath, string albumName)
		{
			string gameObjectFullPath = string.Empty;
			{
				Transform currentTranform = this.transform;
				gameObjectFullPath = currentTranform.name;
				while((currentTranform = currentTranform.parent) != null)
				{
					gameObjectFullPath = currentTranform.name + @"/" + gameObjectFullPath;
				}
			}
			

			atPath = this.FileURLToPath(atPath);
			
			this.currentlySavingPath = atPath;
			ZenvoroSaveToCameraRoll.SaveToCameraRoll(atPath, gameObjectFullPath, "OnScreenshotSavedToGalleryRoll");
		}
		

		
		private void OnScreenshotSavedToGalleryRoll(string error)
		{
			Debug.Log("OnScreenshotSavedToGalleryRoll: '"+error+"'");
			if (!string.IsNullOrEmpty(error))
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotSaveToCameraRollFailed(GenerateUrl(currentlySavingPath), error);
			}
			else
			{
				ARPCoherentControllerManager.SharedInstance.NotifyScreenshotSavedToCameraRoll(GenerateUrl(currentlySavingPath));
				if (this.PhotoSavedToCameraRollEvent != null) this.PhotoSavedToCameraRollEvent();
			}

			currentlySavingPath = null;
		}
		
		
		//msg, url, imgPath
		private void OnShareContentRequestEvent(string msg, string url, string photoPath)
		{
			Brilarex.Utils.SharerBridgeManager.SharedInstance.Share(msg, url, FileURLToPath(photoPath));
			if (this.ShareContentRequestedEvent != null) this.ShareContentRequestedEvent(msg, url, photoPath);
		}
		
		
		// bgPath is the path of the screen shot taken from our other code...
		// framePath presumed is loaded via www class from somewhere else outside our web resource path
		// -- if you want to write this from within the webview without dealing with their security implications look for xmlhttprequest...
		private void OnCompositeScreenShotRequestEvent(string bgPath, string framePath, bool useFrameDimensions)
		{
			Debug.Log("OnCompositeScreenShotRequestEvent: " + bgPath + "\n" + framePath);
			if (this.currentCompositeOp != null)	
			{
				ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeFailure(bgPath, "Already perform composite");
				return;	
			}
			
			string wMarkPath = string.Format("{0}/{1}", Application.temporaryCachePath, "composite.png");
	
			eldalio.Operations.SimpleOperation op = new eldalio.Operations.SimpleOperation(this.PerformComposite(bgPath, framePath, wMarkPath, useFrameDimensions));
			op.OperationFinishedEvent += delegate(eldalio.Operations.SimpleOperation completedOp) {
				string error = completedOp.Error;
				
				if (!string.IsNullOrEmpty(error))
				{
					ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeFailure(bgPath, error);	
				}
				else
				{
					ARPCoherentControllerManager.SharedInstance.NotifyTextureCompositeSuccess(bgPath, this.GenerateUrl(wMarkPath));	
				}
				
				currentCompositeOp = null;
			};
			
			currentCompositeOp = StartCoroutine(op);
		}
		
		
		// bgPath and framePath are ... can be "downloaded"  with http:// or from local font with this.FileURLToPath(framePath)
		private IEnumerator PerformComposite(string bgPath, string framePath, string wMarkPath, bool useFrameDimensions)
		{
			Texture bgTex = null;
			Texture frameTex = null;
			
			//the original texture on which to place the frame should be an output by the RenderTexture - unless we have some good method of taking a screenshot of our own...
			IEnumerator getTex = this.FindTex(bgPath, delegate (Texture t) {
				bgTex = t;
			});
			
			while(getTex.MoveNext())
			{
				yield return false;	
			}
			
			if (bgTex == null) throw new System.Exception("Failed to find original texture");
			
			getTex = this.FindTex(framePath, delegate (Texture t) {
				frameTex = t;
			});
			
			while(getTex.MoveNext())
			{
				yield return false;	
			}
			
			if (frameTex == null) throw new System.Exception("Failed to find frame texture");
		
			Texture2D wMarkedTex = null;
			if (useFrameDimensions)
				wMarkedTex = TextureCompositor.ApplyFrame(bgTex, frameTex, frameTex.width); //NOTE: weird - frameTexture.	width/height is not always the same in editor as ingame...			
			else
				wMarkedTex = TextureCompositor.ApplyFrame(bgTex, frameTex);
			
			if (wMarkedTex == null) throw new System.Exception("Failed to write texture");
			
			try
			{
				System.IO.File.WriteAllBytes(wMarkPath, wMarkedTex.EncodeToPNG());
			}
			catch(System.Exception e)
			{
				throw new System.Exception("Failed to write texture: "+e.Message);	
			}
			finally
			{
				UnityEngine.Object.DestroyImmediate(wMarkedTex);
			}
		}
		
		private string GenerateUrl(string fromPath)
		{
			if (string.IsNullOrEmpty(fromPath)) return string.Empty;
			
			#if (UNITY_4_0 && !UNITY_4_1 && !UNITY_4_2)
			return "file://" + WWW.EscapeURL(fromPath);
			#else
			return "file://" + System.Uri.EscapeUriString(fromPath);
			#endif
		}
		
		private string FileURLToPath(string url)
		{
			if (url != null && url.StartsWith("file://"))
			{
				#if (UNITY_4_0 && !UNITY_4_1 && !UNITY_4_2)
		        url = WWW.UnEscapeURL(url.Substring("file://".Length));
				#else
				url = System.Uri.UnescapeDataString(url.Substring("file://".Length));
				#endif
			}
			
			return url;
		}
		
		
		//This function attempts to locate an already loaded texture by name...
		// and also tries to load a texture from a local file path using a download op...
		
		private IEnumerator FindTex(string texNameOrPath, Action<Texture> cb)
		{
			if (string.IsNullOrEmpty(texNameOrPath)) yield break;
			if (cb == null) yield break;
			
			Texture[] textures = FindObjectsOfType<Texture>();
			for(int i = 0; i < textures.Length; ++i)
			{
				if (textures[i].name == texNameOrPath)
				{
					cb(textures[i]);
				}
			}
			
			string tmpPath = FileURLToPath(texNameOrPath);
			bool fileExists;
			try
			{
				fileExists = System.IO.File.Exists(tmpPath);
			}
			catch
			{
				fileExists = false;
			}

			if (fileExists)
			{
				Texture2DDownloadOp texDlOp = new Texture2DDownloadOp(this.GenerateUrl(tmpPath));
				while(!texDlOp.IsDone)
				{
					texDlOp.MoveNext();
					yield return false;	
				}
				
				if (texDlOp.DownloadedObject != null)
				{
					Texture2D ret = texDlOp.DownloadedObject;
					ret.name = texNameOrPath;
					cb(ret);
				}
			}
		}
	}
}
