// Stand-in for Vuforia's VideoPlayback sample player (VideoPlayerHelper): nothing is decoded. Loading reads
// the MP4 header for the length (mvhd) and the picture size (tkhd); playing is a clock over that length.
using System;
using System.IO;
using UnityEngine;

public class VideoPlayerHelper {
	public enum MediaState { REACHED_END, PAUSED, STOPPED, PLAYING, READY, NOT_READY, ERROR, PLAYING_FULLSCREEN }
	public enum MediaType { ON_TEXTURE }

	string filename;
	bool inited;
	MediaState state = MediaState.NOT_READY;
	float length, position, playStartedAt = -1f;
	int width, height;

	bool Playing { get { return this.state == MediaState.PLAYING || this.state == MediaState.PLAYING_FULLSCREEN; } }
	float Position { get { return this.playStartedAt < 0f ? this.position : Math.Min(this.length, this.position + Time.realtimeSinceStartup - this.playStartedAt); } }

	public void SetFilename(string filename) { this.filename = filename; }
	public bool Init() { this.inited = true; return true; }
	public bool Deinit() { this.inited = false; this.state = MediaState.NOT_READY; this.playStartedAt = -1f; return true; }

	public bool Load(string filename, MediaType requestedType, bool playOnTextureImmediately, float seekPosition) {
		filename = filename ?? this.filename;
		if (!this.inited || !File.Exists(filename)) return false;
		this.length = 0f;
		this.width = this.height = 0;
		try {
			using (FileStream s = File.OpenRead(filename)) this.ReadBoxes(s, s.Length);
		}
		catch (IOException) { }
		this.state = this.length > 0f ? MediaState.READY : MediaState.ERROR;
		this.position = seekPosition;
		if (playOnTextureImmediately && this.state == MediaState.READY) this.Play(false, seekPosition);
		return true;
	}

	public bool IsPlayableOnTexture() { return this.state != MediaState.ERROR && this.width > 0; }
	public bool SetVideoTextureID(int textureID) { return this.inited; }
	public MediaState GetStatus() { this.Tick(); return this.state; }
	/// <summary>
	/// This only refreshes and returns the status, and no frame ever reaches a texture.
	/// SetVideoTextureID above only reports whether Init ran, whereas the sample's player copies
	/// the newest frame into the texture it was given.
	/// </summary>
	public MediaState UpdateVideoData() { return this.GetStatus(); }
	public float GetLength() { return this.length; }
	public float GetCurrentPosition() { this.Tick(); return this.Position; }
	public int GetVideoWidth() { return this.width; }
	public int GetVideoHeight() { return this.height; }

	public bool Play(bool fullScreen, float seekPosition) {
		if (!this.inited || this.state == MediaState.NOT_READY || this.state == MediaState.ERROR) return false;
		this.position = Math.Max(0f, Math.Min(this.length, seekPosition));
		this.playStartedAt = Time.realtimeSinceStartup;
		this.state = fullScreen ? MediaState.PLAYING_FULLSCREEN : MediaState.PLAYING;
		return true;
	}

	public bool Pause() {
		if (!this.Playing) return false;
		this.position = this.Position;
		this.playStartedAt = -1f;
		this.state = MediaState.PAUSED;
		return true;
	}

	public bool Stop() {
		if (!this.Playing && this.state != MediaState.PAUSED && this.state != MediaState.REACHED_END) return false;
		this.position = 0f;
		this.playStartedAt = -1f;
		this.state = MediaState.STOPPED;
		return true;
	}

	public bool SeekTo(float position) {
		if (this.state == MediaState.NOT_READY || this.state == MediaState.ERROR) return false;
		this.position = Math.Max(0f, Math.Min(this.length, position));
		if (this.playStartedAt >= 0f) this.playStartedAt = Time.realtimeSinceStartup;
		return true;
	}

	void Tick() {
		if (this.Playing && this.Position >= this.length) {
			this.position = this.length;
			this.playStartedAt = -1f;
			this.state = MediaState.REACHED_END;
		}
	}

	/// <summary>Walks the MP4 boxes: moov/mvhd gives the duration, the first trak/tkhd with a size the picture.</summary>
	void ReadBoxes(Stream s, long end) {
		while (s.Position + 8 <= end) {
			long at = s.Position, size = ReadUInt(s, 4);
			string type = new string(new[] { (char)s.ReadByte(), (char)s.ReadByte(), (char)s.ReadByte(), (char)s.ReadByte() });
			if (size == 1) size = ReadUInt(s, 8); else if (size == 0) size = end - at;
			if (size < 8 || at + size > end) return;
			int version = type == "mvhd" || type == "tkhd" ? s.ReadByte() : 0;
			if (type == "moov" || type == "trak") this.ReadBoxes(s, at + size);
			else if (type == "mvhd") {
				s.Seek(version == 1 ? 19 : 11, SeekOrigin.Current);
				long scale = ReadUInt(s, 4), duration = ReadUInt(s, version == 1 ? 8 : 4);
				if (scale > 0) this.length = (float)duration / scale;
			}
			else if (type == "tkhd" && this.width == 0) {
				s.Seek((version == 1 ? 35 : 23) + 52, SeekOrigin.Current);
				this.width = (int)(ReadUInt(s, 4) >> 16);
				this.height = (int)(ReadUInt(s, 4) >> 16);
			}
			s.Position = at + size;
		}
	}

	static long ReadUInt(Stream s, int bytes) {
		long v = 0;
		for (int i = 0; i < bytes; i++) {
			int b = s.ReadByte();
			if (b < 0) throw new EndOfStreamException();
			v = (v << 8) | (uint)b;
		}
		return v;
	}
}
