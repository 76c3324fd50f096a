/*
 * Declares video contracts in layers. A read-only status carries lifecycle events and playback and
 * size properties. A controllable video adds load, unload, play, pause and stop, and makes the
 * position settable. A controller adds an internal state update. A 3D video adds a texture and
 * flip flags. A renderer maps textures onto materials.
 */
using UnityEngine;

namespace Zenvoro.Content.Video {
	public delegate void VideoSequenceDelegate();

	public interface IVideoStatus {
		event VideoSequenceDelegate VideoReadyEvent;
		event VideoSequenceDelegate VideoStartedEvent;
		event VideoSequenceDelegate VideoPlayedEvent;
		event VideoSequenceDelegate VideoPausedEvent;
		event VideoSequenceDelegate VideoStoppedEvent;
		event VideoSequenceDelegate VideoFinishedEvent;

		string VideoPath { get; }
		bool IsLoading { get; }
		bool VideoReady { get; }
		bool VideoFinished { get; }
		string Error { get; }

		bool IsPlaying { get; }
		bool IsPaused { get; }
		bool IsStopped { get; }

		float VideoDuration { get; }
		float CurrentPlaybackPosition { get; }
		float CurrentRelativePlaybackPosition { get; }

		int VideoWidth { get; }
		int VideoHeight { get; }
		float VideoAspectRatio { get; }
	}

	public interface IVideo : IVideoStatus {
		void LoadVideo(string atPath);
		void UnloadVideo();

		/// <summary>
		/// Only PlayRequest returns a bool, and it also takes a canResume flag.
		/// </summary>
		bool PlayRequest(bool canResume);
		void PauseRequest();
		void StopRequest();

		/// <summary>
		/// The new keyword redeclares the status getters with setters, so seeking is available
		/// through IVideo and not through IVideoStatus.
		/// </summary>
		new float CurrentPlaybackPosition { get; set; }
		new float CurrentRelativePlaybackPosition { get; set; }
	}

	public interface IVideoController : IVideo {
		void UpdateInternalState();
	}

	public interface I3DVideo : IVideo {
		Texture VideoTexture { get; set; }
		bool TextureFlipX { get; }
		bool TextureFlipY { get; }
	}

	/// <summary>
	/// Each map pairs one material with one texture, plus a scale and an offset.
	/// </summary>
	public interface IMaterialTextureMap {
		Material Mat { get; set; }
		Texture Tex { get; set; }
		Vector2 TexScale { get; set; }
		Vector2 TexOffset { get; set; }
	}

	public interface I3DVideoRenderer {
		IMaterialTextureMap[] MaterialMaps { get; set; }
		Material[] Materials { get; }

		void AddMap(IMaterialTextureMap map);
		void RemoveMap(IMaterialTextureMap map);
		void ClearMaps();
	}
}
