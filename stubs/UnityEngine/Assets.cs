// Stand-in for the Unity engine: textures, materials, meshes, renderers, cameras, audio, animation,
// text assets, asset bundles and the immediate-mode GUI. Nothing is drawn or heard: these hold values.
// Texture2D keeps real pixels and encodes/decodes PNG and JPEG.
// An asset bundle file (Unity's format is not rebuilt) is text, one asset a line: each line names a game object that
// the start program made a prefab (Engine.MakePrefab); the first line is the main asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {

	public enum TextureFormat { RGB24 = 3, ARGB32 = 5, RGB565 = 7 }
	public enum FilterMode { Point, Bilinear }
	public enum TextureWrapMode { Repeat, Clamp }

	public class Texture : Object {
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		/// <summary>
		/// Returns the object's instance ID. Unity instead returns the graphics driver's handle for
		/// the texture, and this stub has no such handle.
		/// </summary>
		public int GetNativeTextureID() { return this.GetInstanceID(); }
	}

	public class Texture2D : Texture {
		Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		/// <summary>
		/// The mipmap argument is ignored and no mip levels are kept. Unity builds a mip chain when
		/// it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			this.format = format;
			this.Resize(width, height);
		}

		public TextureFormat format { get; private set; }
		public override int width { get; set; }
		public override int height { get; set; }

		public bool Resize(int width, int height) {
			this.width = width;
			this.height = height;
			this.pixels = new Color32[width * height];
			return true;
		}

		public Color32[] GetPixels32() { return (Color32[])this.pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { Array.Copy(colors, this.pixels, Math.Min(colors.Length, this.pixels.Length)); }
		public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, this.pixels.Length); i++) this.pixels[i] = colors[i]; }
		public Color GetPixel(int x, int y) {
			x = Math.Max(0, Math.Min(this.width - 1, x));
			y = Math.Max(0, Math.Min(this.height - 1, y));
			return this.pixels.Length == 0 ? Color.clear : (Color)this.pixels[y * this.width + x];
		}
		public void SetPixel(int x, int y, Color color) {
			if (x >= 0 && y >= 0 && x < this.width && y < this.height) this.pixels[y * this.width + x] = color;
		}
		/// <summary>
		/// Does nothing, because the pixels live only in this array. In Unity, Apply uploads the
		/// SetPixel changes to the GPU, and they are not drawn until it is called.
		/// </summary>
		public void Apply() { }
		/// <summary>Reads the screen, which shows nothing (rendering is plain): the area read turns opaque black.</summary>
		public void ReadPixels(Rect source, int destX, int destY) {
			for (int y = 0; y < (int)source.height; y++) for (int x = 0; x < (int)source.width; x++) this.SetPixel(destX + x, destY + y, Color.black);
		}

		/// <summary>Unity's rows run bottom to top; image files run top to bottom.</summary>
		byte[] Rows() {
			var rgba = new byte[this.width * this.height * 4];
			for (int y = 0; y < this.height; y++) {
				for (int x = 0; x < this.width; x++) {
					Color32 c = this.pixels[(this.height - 1 - y) * this.width + x];
					int o = (y * this.width + x) * 4;
					rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
				}
			}
			return rgba;
		}

		public byte[] EncodeToPNG() {
			using (var ms = new MemoryStream()) {
				new StbImageWriteSharp.ImageWriter().WritePng(this.Rows(), this.width, this.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		public bool LoadImage(byte[] data) {
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) {
				// Unity shows a red question-mark texture for data it can't read
				this.Resize(8, 8);
				return false;
			}
			this.Resize(img.Width, img.Height);
			for (int y = 0; y < img.Height; y++) {
				for (int x = 0; x < img.Width; x++) {
					int o = (y * img.Width + x) * 4;
					this.pixels[(img.Height - 1 - y) * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
				}
			}
			return true;
		}

	}

	public class RenderTexture : Texture { }

	public class Cubemap : Texture { }

	/// <summary>A camera that never delivers a frame: there is no device.</summary>
	public class WebCamTexture : Texture {
		public WebCamTexture() { this.width = 16; this.height = 16; }
		public WebCamTexture(string deviceName) : this() { this.deviceName = deviceName; }
		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) : this(deviceName) {
			this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; this.requestedFPS = requestedFPS;
		}
		public string deviceName { get; set; }
		public float requestedFPS { get; set; }
		public int requestedWidth { get; set; }
		public int requestedHeight { get; set; }
		public bool isPlaying { get; private set; }
		public int videoRotationAngle { get { return 0; } }
		public bool videoVerticallyMirrored { get { return false; } }
		public void Play() { this.isPlaying = true; }
		public void Pause() { this.isPlaying = false; }
		public void Stop() { this.isPlaying = false; }
	}

	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader with the given name, even when no shader has that name.
		/// Unity returns null in that case.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { this.shader = source.shader; foreach (var kv in source.props) this.props[kv.Key] = kv.Value; this.name = source.name; }

		public Shader shader { get; set; }
		public Texture mainTexture { get { return this.GetTexture("_MainTex"); } set { this.SetTexture("_MainTex", value); } }
		public void SetTextureOffset(string propertyName, Vector2 offset) { this.props[propertyName + "/offset"] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return this.props.TryGetValue(propertyName + "/offset", out object v) && v is Vector2 o ? o : Vector2.zero; }
		public void SetTextureScale(string propertyName, Vector2 scale) { this.props[propertyName + "/scale"] = scale; }
		public Vector2 GetTextureScale(string propertyName) { return this.props.TryGetValue(propertyName + "/scale", out object v) && v is Vector2 o ? o : Vector2.one; }

		/// <summary>Shaders are not parsed: every property a material is asked about is one it has.</summary>
		public bool HasProperty(string propertyName) { return true; }
		public void SetTexture(string propertyName, Texture texture) { this.props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return this.props.TryGetValue(propertyName, out object v) ? v as Texture : null; }
		public void SetColor(string propertyName, Color color) { this.props[propertyName] = color; }
		public Color GetColor(string propertyName) { return this.props.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { this.props[propertyName] = value; }
		public void SetVector(string propertyName, Vector4 vector) { this.props[propertyName] = vector; }
	}

	public class Mesh : Object {
		int[][] subMeshes = { new int[0] };
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Bounds bounds { get; set; }
		public int[] triangles { get { return this.subMeshes.SelectMany(t => t).ToArray(); } set { this.subMeshes = new[] { value }; } }
		public int subMeshCount {
			get { return this.subMeshes.Length; }
			set { Array.Resize(ref this.subMeshes, value); for (int i = 0; i < value; i++) this.subMeshes[i] = this.subMeshes[i] ?? new int[0]; }
		}
		public void SetTriangles(int[] triangles, int submesh) { this.subMeshes[submesh] = triangles; }
		public void RecalculateBounds() {
			if (this.vertices.Length == 0) { this.bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Vector3 min = this.vertices[0], max = this.vertices[0];
			foreach (Vector3 v in this.vertices) { min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z)); max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z)); }
			this.bounds = new Bounds((min + max) * 0.5f, max - min);
		}
		public void RecalculateNormals() {
			var n = new Vector3[this.vertices.Length];
			int[] t = this.triangles;
			for (int i = 0; i + 2 < t.Length; i += 3) {
				Vector3 face = Vector3.Cross(this.vertices[t[i + 1]] - this.vertices[t[i]], this.vertices[t[i + 2]] - this.vertices[t[i]]);
				n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
			}
			this.normals = n.Select(v => v.normalized).ToArray();
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component {
		Material[] mats = { null };
		/// <summary>
		/// Returns the stored material itself, so changes also reach sharedMaterials. Unity's
		/// renderer.material instead makes and returns a copy of the shared material.
		/// </summary>
		public Material material { get { return this.mats[0]; } set { this.mats[0] = value; } }
		/// <summary>
		/// The getter hands out the stored array, so writing to its entries changes the renderer.
		/// Unity returns a fresh array of copied materials.
		/// </summary>
		public Material[] materials { get { return this.mats; } set { this.mats = value ?? new Material[0]; if (this.mats.Length == 0) this.mats = new Material[] { null }; } }
		public Material[] sharedMaterials { get { return this.mats; } }
	}
	public class MeshRenderer : Renderer { }

	public class GUITexture : Behaviour {
		public Texture texture { get; set; }
		public Color color { get; set; } = Color.grey;
	}

	public class GUILayer : Behaviour { }

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3 }
	[Flags] public enum DepthTextureMode { None = 0 }

	public class Camera : Behaviour {
		static readonly List<Camera> cameras = new List<Camera>();
		public Camera() { cameras.Add(this); }
		internal override Component CloneComponent() { var c = (Camera)base.CloneComponent(); cameras.Add(c); return c; }

		/// <summary>
		/// When no camera is tagged MainCamera, this falls back to the enabled camera with the
		/// lowest depth. Unity returns null in that case.
		/// </summary>
		public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera") ?? allCameras.FirstOrDefault(); } }
		/// <summary>
		/// Unity's Camera.current is the camera rendering at that moment and is null outside
		/// rendering. Here it is always the same as main.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { cameras.RemoveAll(c => !c); return cameras.Where(c => c.enabled && c.gameObject.activeInHierarchy).OrderBy(c => c.depth).ToArray(); } }

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public bool orthographic { get; set; }
		public bool isOrthoGraphic { get { return this.orthographic; } set { this.orthographic = value; } }
		public float orthographicSize { get; set; } = 5f;
		/// <summary>
		/// Setting aspect is ignored, and the value always follows the screen size. In Unity, a set
		/// aspect stays until ResetAspect is called.
		/// </summary>
		public float aspect { get { return (float)Screen.width / Screen.height; } set { } }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		/// <summary>
		/// The setter is ignored. In Unity, setting pixelRect changes rect.
		/// </summary>
		public Rect pixelRect { get { return new Rect(this.rect.x * Screen.width, this.rect.y * Screen.height, this.rect.width * Screen.width, this.rect.height * Screen.height); } set { } }
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		/// <summary>Perspective mapping from pixels (x, y) and distance z to world space.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			Rect r = this.pixelRect;
			float nx = (p.x - r.x) / r.width * 2f - 1f, ny = (p.y - r.y) / r.height * 2f - 1f;
			float halfH = this.orthographic ? this.orthographicSize : p.z * (float)Math.Tan(this.fieldOfView * 0.5 * Math.PI / 180.0);
			var local = new Vector3(nx * halfH * this.aspect, ny * halfH, p.z);
			return this.transform.TransformPoint(local);
		}
	}

	public class AudioClip : Object {
		public float length { get; set; }
		public int samples { get; set; }
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 2;
	}

	/// <summary>An audio source plays as a clock over its clip's length: nothing is heard.</summary>
	public class AudioSource : Behaviour {
		float startedAt = -1f, pausedAt = -1f;
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float volume { get; set; } = 1f;
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;

		public bool isPlaying {
			get {
				if (this.startedAt < 0f || this.pausedAt >= 0f || this.clip == null) return false;
				return this.loop || Time.time - this.startedAt < this.clip.length;
			}
		}
		public void Play() { this.startedAt = Time.time; this.pausedAt = -1f; }
		public void Pause() { if (this.isPlaying) this.pausedAt = Time.time; }
		public void Stop() { this.startedAt = -1f; this.pausedAt = -1f; }
	}
	public class AudioListener : Behaviour { }

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum QueueMode { CompleteOthers = 0, PlayNow = 5 }
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	public class AnimationEvent {
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
		public float time { get; set; }
		public SendMessageOptions messageOptions { get; set; }
		public AnimationState animationState { get; internal set; }
	}

	/// <summary>A curve keeps only where it ends; nothing is sampled.</summary>
	public class AnimationCurve {
		internal float endTime;
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) { return new AnimationCurve { endTime = Math.Max(timeStart, timeEnd) }; }
	}

	public class AnimationClip : Object {
		internal readonly List<AnimationEvent> clipEvents = new List<AnimationEvent>();
		public float length { get; internal set; }
		public bool legacy { get; set; }
		public float frameRate { get; set; } = 30f;
		public WrapMode wrapMode { get; set; }
		public void AddEvent(AnimationEvent evt) { this.clipEvents.Add(evt); }
		/// <summary>The clip lasts as long as its longest curve.</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { this.length = Math.Max(this.length, curve.endTime); }
	}

	/// <summary>An animation state advances its time with the frames; nothing moves.</summary>
	public class AnimationState {
		internal float lastTime;
		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return this.clip.length; } }
		public float normalizedTime { get { return this.length > 0f ? this.time / this.length : 0f; } set { this.time = value * this.length; } }
	}

	public class Animation : Behaviour, IEnumerable {
		readonly List<AnimationState> states = new List<AnimationState>();
		readonly List<string> queue = new List<string>();

		public AnimationClip clip { get; set; }
		public WrapMode wrapMode { get; set; }
		public bool isPlaying { get { return this.states.Any(s => s.enabled); } }
		public AnimationState this[string name] { get { return this.states.FirstOrDefault(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return this.states.ToList().GetEnumerator(); }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		public void AddClip(AnimationClip clip, string newName) {
			this.RemoveClip(newName);
			this.states.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip.wrapMode });
		}
		/// <summary>Adds the frames firstFrame..lastFrame of the clip as a clip of its own, with the events that fall in them.</summary>
		public void AddClip(AnimationClip clip, string newName, int firstFrame, int lastFrame) {
			float from = firstFrame / clip.frameRate, to = lastFrame / clip.frameRate;
			var part = new AnimationClip { name = newName, frameRate = clip.frameRate, wrapMode = clip.wrapMode, length = Math.Max(0f, to - from) };
			foreach (AnimationEvent e in clip.clipEvents.Where(e => e.time >= from && e.time <= to)) {
				part.AddEvent(new AnimationEvent { functionName = e.functionName, stringParameter = e.stringParameter, floatParameter = e.floatParameter, intParameter = e.intParameter, objectReferenceParameter = e.objectReferenceParameter, messageOptions = e.messageOptions, time = e.time - from });
			}
			this.AddClip(part, newName);
		}
		public void RemoveClip(string clipName) { this.states.RemoveAll(s => s.name == clipName); }

		public bool Play(string animation) { return this.Play(animation, PlayMode.StopSameLayer); }
		public bool Play(string animation, PlayMode mode) {
			AnimationState s = this[animation];
			if (s == null) return false;
			foreach (AnimationState o in this.states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
			s.enabled = true;
			s.weight = 1f;
			s.time = 0f;
			s.lastTime = -1f;
			return true;
		}
		public AnimationState PlayQueued(string animation, QueueMode queue, PlayMode mode) {
			if (queue == QueueMode.PlayNow || !this.isPlaying) this.Play(animation, mode); else this.queue.Add(animation);
			return this[animation];
		}
		public void Stop() { foreach (AnimationState s in this.states) { s.enabled = false; s.time = 0f; } this.queue.Clear(); }
		/// <summary>
		/// Poses nothing. Unity applies the current state of every enabled animation to the object
		/// here.
		/// </summary>
		public void Sample() { }

		internal void Advance() {
			foreach (AnimationState s in this.states.ToArray()) {
				if (!s.enabled) continue;
				float from = s.time;
				s.time += Time.deltaTime * s.speed;
				foreach (AnimationEvent e in s.clip.clipEvents) {
					if (e.time > from && e.time <= s.time || e.time == 0f && s.lastTime < 0f) {
						e.animationState = s;
						this.gameObject.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
					}
				}
				s.lastTime = s.time;
				WrapMode wrap = s.wrapMode == WrapMode.Default ? this.wrapMode : s.wrapMode;
				if (s.time >= s.length) {
					if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong) { s.time %= Math.Max(s.length, 0.0001f); s.lastTime = -1f; }
					else if (wrap != WrapMode.ClampForever) {
						s.enabled = false;
						s.time = 0f;
						if (this.queue.Count > 0) { string next = this.queue[0]; this.queue.RemoveAt(0); this.Play(next); }
					}
				}
			}
		}
	}

	public class TextAsset : Object {
		public TextAsset() { }
		public TextAsset(string text) { this.text = text; }
		public string text { get; set; } = "";
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject, new() { return new T(); }
	}

	/// <summary>An asset bundle file here is text, one asset a line: the name of a game object made a prefab
	/// (Engine.MakePrefab) by the start program. The first line names the main asset; a name no prefab has is left out.</summary>
	public class AssetBundle : Object {
		internal readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
		public Object mainAsset { get; internal set; }

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) {
			var b = new AssetBundle();
			string[] names = System.Text.Encoding.UTF8.GetString(binary).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
			foreach (string name in names) {
				GameObject prefab = Engine.Prefab(name);
				if (prefab != null) b.assets[name] = prefab;
			}
			b.mainAsset = names.Length > 0 ? b.Load(names[0]) : null;
			return new AssetBundleCreateRequest { assetBundle = b };
		}
		public Object Load(string name) { return this.assets.TryGetValue(name, out Object o) ? o : null; }
		public Object Load(string name, Type type) { Object o = this.Load(name); return o != null && type.IsInstanceOfType(o) ? o : null; }
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = this.Load(name, type) }; }
		public Object[] LoadAll(Type type) { return this.assets.Values.Where(type.IsInstanceOfType).ToArray(); }
		/// <summary>
		/// The argument is ignored, so assets already loaded stay alive. Unity destroys them when
		/// the argument is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { this.assets.Clear(); this.mainAsset = null; }
	}
	public class AssetBundleRequest : AsyncOperation { public Object asset { get; internal set; } }
	public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

	/// <summary>Immediate-mode GUI: nothing is drawn and no button is ever clicked.</summary>
	public static class GUI {
		public static int depth { get; set; }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
	}

	public static class Graphics {
		/// <summary>
		/// Draws nothing, and every argument is ignored.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Material mat) { }
	}

	public static class GL {
		public static void PushMatrix() { }
		public static void PopMatrix() { }
		/// <summary>
		/// Keeps no matrix at all, so this and MultMatrix change nothing that later calls could
		/// see.
		/// </summary>
		public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
		public static void MultMatrix(Matrix4x4 mat) { }
	}
}
