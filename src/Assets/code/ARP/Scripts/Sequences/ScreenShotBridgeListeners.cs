/*
 * Connects the bridge's handlers to the shared page controller's screenshot, sharing and gallery
 * events and to the capture behaviour's saved event, and disconnects them again.
 */
namespace Zenvoro.Content.ARP
{
	public partial class ScreenShotBridge
	{
		private void RegisterListeners()
		{
			// Unsubscribing first means a second call does not attach each handler twice; removing
			// a handler that is not attached does nothing.
			UnregisterListeners();

			IARPCoherentController controller = ARPCoherentControllerManager.SharedInstance;
			controller.CaptureScreenShotRequestEvent += this.OnCaptureScreenShotRequestEvent;
			controller.SaveScreenShotToCameraRollRequestEvent += this.OnSaveScreenShotToCameraRollRequestEvent;
			controller.CompositeScreenShotRequestEvent += this.OnCompositeScreenShotRequestEvent;
			controller.ShareContentRequestEvent += this.OnShareContentRequestEvent;
			controller.SavePhotoToGalleryEvent += this.OnSavePhotoToGalleryEvent;
			controller.RemoveGalleryItemEvent += this.OnRemoveGalleryItemEvent;
			controller.RemoveGalleryItemsEvent += this.OnRemoveGalleryItemsEvent;
			// The callback is assigned rather than added, so it replaces any earlier one, and
			// unregistering sets it back to null.
			controller.Callback_GetGalleryItems = this.GenerateGalleryItemJSON;

			// Without a capture behaviour, only the page events are connected.
			if (this.ScreenShotCaptureBhvr != null)
				this.ScreenShotCaptureBhvr.OnDidSaveScreenShotEvent += this.OnScreenshotCaptured;
		}

		private void UnregisterListeners()
		{
			IARPCoherentController controller = ARPCoherentControllerManager.SharedInstance;
			controller.CaptureScreenShotRequestEvent -= this.OnCaptureScreenShotRequestEvent;
			controller.SaveScreenShotToCameraRollRequestEvent -= this.OnSaveScreenShotToCameraRollRequestEvent;
			controller.CompositeScreenShotRequestEvent -= this.OnCompositeScreenShotRequestEvent;
			controller.ShareContentRequestEvent -= this.OnShareContentRequestEvent;
			controller.SavePhotoToGalleryEvent -= this.OnSavePhotoToGalleryEvent;
			controller.RemoveGalleryItemEvent -= this.OnRemoveGalleryItemEvent;
			controller.RemoveGalleryItemsEvent -= this.OnRemoveGalleryItemsEvent;
			controller.Callback_GetGalleryItems = null;

			if (this.ScreenShotCaptureBhvr != null)
				this.ScreenShotCaptureBhvr.OnDidSaveScreenShotEvent -= this.OnScreenshotCaptured;
		}
	}
}
