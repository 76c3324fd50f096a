// Stand-in for the Unity engine: objects, game objects, components, transforms and behaviours.
// Objects live in the scene kept by Engine; a destroyed object compares equal to null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		static int nextID = 1;
		readonly int instanceID = nextID++;
		string objName = "";
		internal bool destroyed;

		public string name { get { return this.objName; } set { this.objName = value ?? ""; } }
		public int GetInstanceID() { return this.instanceID; }
		public override string ToString() { return string.Format("{0} ({1})", this.name, this.GetType().FullName); }
		public override int GetHashCode() { return this.instanceID; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }

		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

		internal virtual void DestroyNow() { this.destroyed = true; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) {
			if (!obj) return;
			// Throws here, whereas Unity logs an error and leaves the Transform in place.
			if (obj is Transform) throw new InvalidOperationException("Can't destroy Transform component");
			Engine.DestroyLater(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored here and any object is destroyed at once; Unity refuses
		/// to destroy an asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (obj) obj.DestroyNow(); }
		public static void DontDestroyOnLoad(Object target) {
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static Object Instantiate(Object original) {
			if (original is GameObject go) return go.Clone(null);
			if (original is Component c) {
				GameObject copy = c.gameObject.Clone(null);
				int index = Array.IndexOf(c.gameObject.components.ToArray(), c);
				return copy.components[index];
			}
			if (original is ICloneableAsset a) return a.CloneAsset();
			throw new ArgumentException("Can't instantiate " + original);
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
		public static Object[] FindObjectsOfType(Type type) {
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects()) {
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components) if (c && type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	internal interface ICloneableAsset { Object CloneAsset(); }

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad, isPrefab;
		bool selfActive = true;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) {
			this.name = name;
			Engine.Register(this);
			this.AddComponent(typeof(Transform));
			foreach (Type t in components) this.AddComponent(t);
		}

		public Transform transform { get { return (Transform)this.components[0]; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return this.selfActive; } }
		public bool activeInHierarchy {
			get {
				if (this.destroyed || this.isPrefab || !this.selfActive) return false;
				Transform p = this.transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (value == this.selfActive) return;
			bool before = this.activeInHierarchy;
			this.selfActive = value;
			if (before != this.activeInHierarchy) this.ActivationChanged(!before);
		}

		internal void ActivationChanged(bool nowActive) {
			foreach (Component c in this.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (!mb) continue;
				if (nowActive) mb.Wake();
				else if (mb.enabled && mb.awoken) mb.CallDisable();
			}
			foreach (Transform child in this.transform.children.ToArray()) {
				if (child.gameObject.selfActive) child.gameObject.ActivationChanged(nowActive);
			}
		}

		public Component AddComponent(Type type) {
			if (type == typeof(Transform) && this.components.Count > 0) return this.transform;
			foreach (object attr in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				var req = (RequireComponent)attr;
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 }) {
					if (t != null && this.GetComponent(t) == null) this.AddComponent(t);
				}
			}
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			this.components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null && this.activeInHierarchy) mb.Wake();
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)this.AddComponent(typeof(T)); }

		public Component GetComponent(Type type) { return this.components.FirstOrDefault(c => c && type.IsInstanceOfType(c)); }
		public T GetComponent<T>() { return (T)(object)this.GetComponent(typeof(T)); }
		public Component[] GetComponents(Type type) { return this.components.Where(c => c && type.IsInstanceOfType(c)).ToArray(); }
		public T[] GetComponents<T>() { return this.components.Where(c => c && c is T).Cast<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return this.transform.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return this.transform.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName, object value) { this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) {
			bool received = false;
			foreach (Component c in this.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (!mb) continue;
				MethodInfo m = Engine.FindMethod(c.GetType(), methodName);
				if (m == null) continue;
				received = true;
				m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			if (!received && options == SendMessageOptions.RequireReceiver) {
				Debug.LogError(string.Format("SendMessage {0} has no receiver!", methodName));
			}
		}

		public static GameObject Find(string name) {
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains("/")) {
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject root in Engine.SceneObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy)) {
					Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			return Engine.SceneObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}
		public static GameObject CreatePrimitive(PrimitiveType type) {
			// Adds no collider and gives an empty Mesh named after the type; Unity also adds a
			// matching collider and uses its built-in primitive mesh.
			var go = new GameObject(type.ToString(), typeof(MeshFilter), typeof(MeshRenderer));
			go.GetComponent<MeshFilter>().mesh = new Mesh { name = type.ToString() };
			return go;
		}

		internal override void DestroyNow() {
			if (this.destroyed) return;
			foreach (Transform child in this.transform.children.ToArray()) child.gameObject.DestroyNow();
			bool wasActive = this.activeInHierarchy;
			foreach (Component c in this.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb && wasActive && mb.enabled && mb.awoken) mb.CallDisable();
			}
			foreach (Component c in this.components.ToArray()) {
				var mb = c as MonoBehaviour;
				if (mb && mb.awoken) mb.CallDestroy();
				c.destroyed = true;
			}
			Transform p = this.transform.parent;
			if (p != null) p.children.Remove(this.transform);
			this.destroyed = true;
			Engine.Unregister(this);
		}

		internal GameObject Clone(Transform parent) {
			var map = new Dictionary<object, object>();
			GameObject copy = this.CloneTree(parent, map);
			foreach (object o in map.Values) {
				if (!(o is Component c)) continue;
				for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType) {
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						object v = f.GetValue(c);
						if (v != null && map.TryGetValue(v, out object mapped)) f.SetValue(c, mapped);
					}
				}
			}
			if (copy.isPrefab) copy.isPrefab = false;
			copy.name = this.name + "(Clone)";
			if (copy.activeInHierarchy) copy.ActivationChanged(true);
			return copy;
		}

		GameObject CloneTree(Transform parent, Dictionary<object, object> map) {
			var copy = new GameObject(this.name) { selfActive = false, layer = this.layer, tag = this.tag };
			map[this] = copy;
			map[this.transform] = copy.transform;
			copy.transform.CopyFrom(this.transform);
			if (parent != null) copy.transform.SetParent(parent, false);
			foreach (Component c in this.components.Skip(1)) {
				Component cc = c.CloneComponent();
				cc.Attach(copy);
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in this.transform.children) child.gameObject.CloneTree(copy.transform, map);
			copy.selfActive = this.selfActive;
			return copy;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public class Component : Object {
		GameObject owner;

		internal void Attach(GameObject go) { this.owner = go; }
		internal virtual Component CloneComponent() {
			var c = (Component)this.MemberwiseClone();
			if (c is MonoBehaviour mb) mb.ResetRuntimeState();
			return c;
		}

		public GameObject gameObject { get { return this.owner; } }
		public Transform transform { get { return this.owner.transform; } }
		public new string name { get { return this.owner.name; } set { this.owner.name = value; } }
		public string tag { get { return this.owner.tag; } set { this.owner.tag = value; } }

		public Component GetComponent(Type type) { return this.owner.GetComponent(type); }
		public T GetComponent<T>() { return this.owner.GetComponent<T>(); }
		public Component[] GetComponents(Type type) { return this.owner.GetComponents(type); }
		public void SendMessage(string methodName, object value) { this.owner.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { this.owner.SendMessage(methodName, value, options); }

		internal override void DestroyNow() {
			if (this.destroyed) return;
			var mb = this as MonoBehaviour;
			if (mb && mb.awoken) {
				if (mb.enabled && this.owner.activeInHierarchy) mb.CallDisable();
				mb.CallDestroy();
			}
			this.owner.components.Remove(this);
			this.destroyed = true;
		}

		// legacy shortcuts
		public AudioSource audio { get { return this.GetComponent<AudioSource>(); } }
	}

	public class Transform : Component, IEnumerable {
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentT;
		Vector3 localPos = Vector3.zero, localScl = Vector3.one;
		Quaternion localRot = Quaternion.identity;

		internal void CopyFrom(Transform t) { this.localPos = t.localPos; this.localRot = t.localRot; this.localScl = t.localScl; }

		public Transform parent { get { return this.parentT; } set { this.SetParent(value, true); } }
		public void SetParent(Transform p, bool worldPositionStays) {
			Vector3 pos = this.position;
			Quaternion rot = this.rotation;
			bool wasActive = this.gameObject.activeInHierarchy;
			if (this.parentT != null) this.parentT.children.Remove(this);
			this.parentT = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) { this.position = pos; this.rotation = rot; }
			if (wasActive != this.gameObject.activeInHierarchy) this.gameObject.ActivationChanged(!wasActive);
		}
		public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
		public int childCount { get { return this.children.Count; } }
		public Transform GetChild(int index) { return this.children[index]; }
		public IEnumerator GetEnumerator() { return this.children.ToList().GetEnumerator(); }
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				t = t.children.FirstOrDefault(c => c.gameObject.name == part);
				if (t == null) return null;
			}
			return t;
		}
		public Transform FindChild(string path) { return this.Find(path); }

		public Vector3 localPosition { get { return this.localPos; } set { this.localPos = value; } }
		public Quaternion localRotation { get { return this.localRot; } set { this.localRot = value; } }
		public Vector3 localScale { get { return this.localScl; } set { this.localScl = value; } }
		public Vector3 lossyScale { get { return this.parentT == null ? this.localScl : Vector3.Scale(this.parentT.lossyScale, this.localScl); } }

		public Vector3 position {
			get { return this.parentT == null ? this.localPos : this.parentT.TransformPoint(this.localPos); }
			set { this.localPos = this.parentT == null ? value : this.parentT.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return this.parentT == null ? this.localRot : this.parentT.rotation * this.localRot; }
			set { this.localRot = this.parentT == null ? value : Quaternion.Inverse(this.parentT.rotation) * value; }
		}
		public Vector3 forward { get { return this.rotation * Vector3.forward; } set { this.rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return this.rotation * Vector3.up; } }

		public Vector3 TransformPoint(Vector3 p) { return this.position + this.rotation * Vector3.Scale(this.lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 s = this.lossyScale;
			Vector3 v = Quaternion.Inverse(this.rotation) * (p - this.position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}

		public new Component GetComponentInChildren(Type type) {
			foreach (Transform t in this.Walk(false)) {
				Component c = t.gameObject.GetComponent(type);
				if (c) return c;
			}
			return null;
		}
		public new T GetComponentInChildren<T>() { return (T)(object)this.GetComponentInChildren(typeof(T)); }
		public new T[] GetComponentsInChildren<T>(bool includeInactive) {
			return this.Walk(includeInactive).SelectMany(t => t.gameObject.GetComponents<T>()).ToArray();
		}
		IEnumerable<Transform> Walk(bool includeInactive) {
			if (!includeInactive && !this.gameObject.activeInHierarchy) yield break;
			yield return this;
			foreach (Transform c in this.children.ToArray()) foreach (Transform t in c.Walk(includeInactive)) yield return t;
		}
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		public bool enabled {
			get { return this.isEnabled; }
			set {
				if (value == this.isEnabled) return;
				this.isEnabled = value;
				var mb = this as MonoBehaviour;
				if (mb == null || !mb.awoken || !this.gameObject.activeInHierarchy) return;
				if (value) mb.CallEnable(); else mb.CallDisable();
			}
		}
		public bool isActiveAndEnabled { get { return this.isEnabled && this.gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();

		internal void ResetRuntimeState() {
			this.awoken = false;
			this.started = false;
			this.coroutines = new List<Coroutine>();
		}

		/// <summary>Awake and OnEnable; while a level is built they wait until all its objects are there, as in a scene load.</summary>
		internal void Wake() {
			if (Engine.wakeAfterLoad != null) { Engine.wakeAfterLoad.Add(this); return; }
			if (!this.awoken) this.DoAwake();
			if (this.enabled && this) this.CallEnable();
		}
		internal void DoAwake() { this.awoken = true; Engine.Call(this, "Awake"); }
		internal void CallEnable() { Engine.Call(this, "OnEnable"); }
		internal void CallDisable() {
			this.coroutines.Clear();
			Engine.Call(this, "OnDisable");
		}
		internal void CallDestroy() {
			this.coroutines.Clear();
			Engine.Call(this, "OnDestroy");
		}

		/// <summary>
		/// Starts even when the game object is inactive; Unity logs an error and starts nothing in
		/// that case.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine) {
			if (routine == null) throw new ArgumentNullException("routine");
			var co = new Coroutine(this, routine);
			this.coroutines.Add(co);
			co.Step();
			return co;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }

	}
}
