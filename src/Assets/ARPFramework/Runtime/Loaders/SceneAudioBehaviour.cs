/*
 * A request to play made before the clip arrives is remembered in playRequested and honoured once
 * the clip is set; pausing or stopping clears it.
 */
using System.Collections;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// Plays an audio content: fetches the clip from its url and plays it on request (or at once with autoPlay).
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class SceneAudioBehaviour : MonoBehaviour, ISceneContentInteraction, ISceneContentInteraction_Audio
	{
		public string url;
		public bool threeD;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public bool autoPlay;
		public bool loop;
		public float volume = 1f;

		private bool playRequested;

		IEnumerator Start()
		{
			AudioSource source = this.audio;
			source.playOnAwake = false;
			source.loop = this.loop;
			source.volume = this.volume;
			source.minDistance = this.minDistance;
			source.maxDistance = this.maxDistance;
			// autoPlay counts as a request made before loading, and a PlaySound call made earlier
			// keeps its request.
			this.playRequested |= this.autoPlay;

			WWW www = new WWW(this.url);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				Debug.LogError("SceneAudioBehaviour: failed to load '" + this.url + "': " + www.error, this);
				yield break;
			}
			// If PauseSound or StopSound ran during the download, playRequested is false and the
			// clip is set without playing.
			source.clip = www.GetAudioClip(this.threeD);
			if (this.playRequested)
			{
				source.Play();
			}
		}

		public void PlaySound()
		{
			this.playRequested = true;
			// Before the clip arrives only the request is recorded; Start plays it once the clip
			// has loaded.
			if (this.audio.clip != null)
			{
				this.audio.Play();
			}
		}

		public void PauseSound()
		{
			this.playRequested = false;
			this.audio.Pause();
		}

		public void StopSound()
		{
			this.playRequested = false;
			this.audio.Stop();
		}

		public ISimpleOp GetUnloadOp()
		{
			return null;
		}
	}
}
