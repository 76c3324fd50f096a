/*
 * Syncs channels, one coroutine per channel, inside a component that keeps two ID sets. The
 * downloading set stops duplicate syncs of the same channel, and the cancelled set is a flag that
 * the coroutine checks on each step. A channel's own manifest downloads first, then each scene's
 * manifest, and the first failure ends the sync. Each scene entry is saved as soon as its manifest
 * succeeds; the channel entry is saved only when every part has succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using belmevel.Internal;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Syncs channels: the channel's manifest, then each scene's manifest, then the channel entry.
	/// Download status in the completed events: 1 when files were updated, 0 when all were up to date.
	/// </summary>
	public class ChannelDownloadManager : MonoBehaviour, IChannelDownloadManager
	{
		public event SyncManagerChannelSyncStartedDelegate ChannelSyncStartedEvent;
		public event SyncManagerChannelSyncProgressDelegate ChannelSyncProgressEvent;
		public event SyncManagerChannelSyncCompletedDelegate ChannelSyncCompletedEvent;
		public event SyncManagerChannelSyncFailedDelegate ChannelSyncFailedEvent;
		public event SyncManagerChannelSyncCancelledDelegate ChannelSyncCancelledEvent;
		public event SyncManagerChannelObjectDownloadStartedDelegate ChannelObjectDownloadStartedEvent;
		public event SyncManagerChannelObjectDownloadCompletedDelegate ChannelObjectDownloadCompletedEvent;
		public event SyncManagerChannelObjectDownloadFailedDelegate ChannelObjectDownloadFailedEvent;
		public event SyncManagerChannelElementDownloadStartedDelegate ChannelElementDownloadStartedEvent;
		public event SyncManagerChannelElementDownloadCompletedDelegate ChannelElementDownloadCompletedEvent;
		public event SyncManagerChannelElementDownloadFailedDelegate ChannelElementDownloadFailedEvent;

		/// <summary>
		/// Holds the IDs of channels with a running coroutine; they are removed when it ends, fails
		/// or is cancelled.
		/// </summary>
		private HashSet<string> downloading = new HashSet<string>();
		/// <summary>
		/// Holds the IDs asked to stop; the request is only acted on while a manifest operation is
		/// being stepped.
		/// </summary>
		private HashSet<string> cancelled = new HashSet<string>();

		public bool StartDownloadingChannelRequest(IChannelCacheInfo channel, ISyncUtil syncUtil)
		{
			// HashSet.Add returns false for an ID already present, so a second request for a
			// running channel starts nothing and returns false.
			if (channel == null || syncUtil == null || string.IsNullOrEmpty(channel.ID) || !this.downloading.Add(channel.ID))
			{
				return false;
			}
			// This clears any cancel flag still set for the ID, so it cannot stop the new run at
			// its first step.
			this.cancelled.Remove(channel.ID);
			this.StartCoroutine(this.DownloadChannel(channel, syncUtil));
			return true;
		}

		public bool CancelAllChannelDownloads()
		{
			// Marks every running channel; each coroutine stops at its next step. The return value
			// says whether any was running.
			this.cancelled.UnionWith(this.downloading);
			return this.downloading.Count > 0;
		}

		public bool CancelChannelDownload(string channelID)
		{
			// Returns false for a null ID, a channel that is not running, or one already marked.
			return channelID != null && this.downloading.Contains(channelID) && this.cancelled.Add(channelID);
		}

		private IEnumerator DownloadChannel(IChannelCacheInfo channel, ISyncUtil syncUtil)
		{
			ISceneCacheInfo[] scenes = channel.Scenes ?? new ISceneCacheInfo[0];
			string error = null;
			float lastProgress = -1.0f;
			if (this.ChannelSyncStartedEvent != null) { this.ChannelSyncStartedEvent(channel); }

			// part -1 is the channel's own manifest, then one part per scene
			for (int i = -1; i < scenes.Length && error == null; i++)
			{
				// The loop ends after the first part that fails, because error is part of its
				// condition.
				ISceneCacheInfo scene = (i < 0) ? null : scenes[i];
				if (scene == null) { if (this.ChannelObjectDownloadStartedEvent != null) { this.ChannelObjectDownloadStartedEvent(channel); } }
				else if (this.ChannelElementDownloadStartedEvent != null) { this.ChannelElementDownloadStartedEvent(channel, scene); }

				ManifestDownloadOp op = new ManifestDownloadOp((scene == null) ? channel.Manifest : scene.Manifest, syncUtil);
				while (op.MoveNext())
				{
					// On cancel the current operation is disposed and no failure or completion
					// event fires. Scene entries saved earlier are kept.
					if (this.cancelled.Contains(channel.ID))
					{
						op.Dispose();
						this.downloading.Remove(channel.ID);
						this.cancelled.Remove(channel.ID);
						if (this.ChannelSyncCancelledEvent != null) { this.ChannelSyncCancelledEvent(channel); }
						yield break;
					}
					// Each part is one equal share of the total; with 3 scenes, the first scene at
					// half done gives (0 + 1 + 0.5) / 4 = 0.375.
					float progress = (i + 1 + op.Progress) / (scenes.Length + 1);
					// The progress event fires only when the value has changed since the last
					// step.
					if (progress != lastProgress && this.ChannelSyncProgressEvent != null) { this.ChannelSyncProgressEvent(channel, progress); }
					lastProgress = progress;
					yield return null;
				}

				int dlStatus = op.Updated ? 1 : 0;
				// GetBaseException gives the innermost exception's message; a non-null error ends
				// the loop and fails the whole sync.
				error = (op.Exception == null) ? null : op.Exception.GetBaseException().Message;
				if (scene == null)
				{
					if (error != null) { if (this.ChannelObjectDownloadFailedEvent != null) { this.ChannelObjectDownloadFailedEvent(channel, error); } }
					else if (this.ChannelObjectDownloadCompletedEvent != null) { this.ChannelObjectDownloadCompletedEvent(channel, dlStatus); }
				}
				else if (error != null)
				{
					if (this.ChannelElementDownloadFailedEvent != null) { this.ChannelElementDownloadFailedEvent(channel, scene, error); }
				}
				else
				{
					// Saved right after this scene succeeds, so it persists even if a later scene
					// fails.
					SceneDBEntry sceneEntry = new SceneDBEntry();
					sceneEntry.ID = scene.ID;
					sceneEntry.Name = scene.Name;
					sceneEntry.Version = scene.Version;
					sceneEntry.ManifestID = scene.Manifest.ID;
					sceneEntry.LastModified = scene.LastModifiedTime;
					syncUtil.SceneBridge.Save(sceneEntry);
					if (this.ChannelElementDownloadCompletedEvent != null) { this.ChannelElementDownloadCompletedEvent(channel, scene, dlStatus); }
				}
			}

			if (error == null)
			{
				// Reached only when every part succeeded; the entry lists the IDs of all scenes.
				ChannelDBEntry channelEntry = new ChannelDBEntry();
				channelEntry.ID = channel.ID;
				channelEntry.Name = channel.Name;
				channelEntry.Version = channel.Version;
				channelEntry.UnlockCode = channel.UnlockCode;
				channelEntry.SceneIDs = scenes.Select(s => s.ID).ToArray();
				channelEntry.ManifestID = (channel.Manifest == null) ? null : channel.Manifest.ID;
				channelEntry.LastModified = channel.LastModifiedTime;
				syncUtil.ChannelBridge.Save(channelEntry);
				if (this.ChannelSyncProgressEvent != null) { this.ChannelSyncProgressEvent(channel, 1.0f); }
			}
			// Both sets are cleared before the final event, so a handler can start a new sync of
			// the same channel.
			this.downloading.Remove(channel.ID);
			this.cancelled.Remove(channel.ID);
			if (error != null) { if (this.ChannelSyncFailedEvent != null) { this.ChannelSyncFailedEvent(channel, error); } }
			else if (this.ChannelSyncCompletedEvent != null) { this.ChannelSyncCompletedEvent(channel); }
		}
	}
}
