// Stand-in for Coherent UI Mobile: the HTML view component (CoherentUIView), its view and listener. The page is
// played on the console (UnityEngine.ConsoleInput): each event the app triggers is printed as one line
// "EventName arg1 arg2" (strings with spaces in JSON quotes, objects as JSON; an event repeated unchanged every
// frame is printed once); each line typed "EventName arg1 arg2" raises the page event registered under that name
// or calls the bound call, whose return value is printed as "Name returned value". After the view is created
// its page loads: FinishLoad (after ReadyForBindings) when the page file exists, else FailLoad; both are printed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using UnityEngine;
using Coherent.UI.Mobile;

namespace Coherent.UI.Mobile {

	/// <summary>
	/// CoherentUIView.Start makes its View, hands it to OnViewCreated and loads Page. View.Load
	/// drops any earlier bindings and lets an intercepting listener redirect or deny the request,
	/// then finishes or fails. Typed lines reach every view's Receive through ReadPageLine. All of
	/// this runs synchronously in this stub: Load returns only after FinishLoad or FailLoad has
	/// been raised, whereas Coherent UI loads the page asynchronously and reports the result on a
	/// later frame.
	/// </summary>
	public struct HTTPHeader { }

	public class URLResponse {
		internal bool Denied;
		internal string Redirect;
		public void AllowRequest() { this.Denied = false; }
		public void DenyRequest() { this.Denied = true; }
		public void RedirectRequest(string url) { this.Redirect = url; }
	}

	public class UnityViewListener {
		public event Action<int, string, bool, int, HTTPHeader[]> FinishLoad;
		public event Action<int, string, bool, string> FailLoad;
		public event Action<string, URLResponse> URLRequest;
		public event Action<int, string, bool> BindingsReleased;

		internal void RaiseFinishLoad(string path) { if (this.FinishLoad != null) this.FinishLoad(0, path, true, 200, new HTTPHeader[0]); }
		internal void RaiseFailLoad(string path, string error) { if (this.FailLoad != null) this.FailLoad(0, path, true, error); }
		internal void RaiseBindingsReleased(string path) { if (this.BindingsReleased != null) this.BindingsReleased(0, path, true); }
		internal URLResponse RaiseURLRequest(string url) {
			var response = new URLResponse();
			if (this.URLRequest != null) this.URLRequest(url, response);
			return response;
		}
	}

	public class View {
		readonly CoherentUIView owner;
		readonly Dictionary<string, List<Delegate>> events = new Dictionary<string, List<Delegate>>();
		readonly Dictionary<string, Delegate> calls = new Dictionary<string, Delegate>();
		readonly Dictionary<string, KeyValuePair<string, int>> lastPrinted = new Dictionary<string, KeyValuePair<string, int>>();
		bool intercept;
		string path;

		internal View(CoherentUIView owner) { this.owner = owner; }

		internal bool ReadyForBindings { get; private set; }

		public string GetCurentViewPath() { return this.path ?? string.Empty; }
		public void InterceptURLRequests(bool intercept) { this.intercept = intercept; }
		/// <summary>
		/// ExecuteScript only prints the script here, whereas Coherent UI runs it as JavaScript in
		/// the page.
		/// </summary>
		public void ExecuteScript(string script) { ConsoleInput.WriteLine("ExecuteScript " + Format(script)); }

		public void Load(string url) {
			if (this.ReadyForBindings) {
				this.ReadyForBindings = false;
				this.events.Clear();
				this.calls.Clear();
				this.owner.Listener.RaiseBindingsReleased(this.path);
			}
			if (this.intercept) {
				URLResponse response = this.owner.Listener.RaiseURLRequest(url);
				if (response.Redirect != null) { this.Load(response.Redirect); return; }
				if (response.Denied) { this.Fail(url, "request denied"); return; }
			}
			this.path = url;
			string file = FilePath(url);
			if (file != null && !File.Exists(file)) { this.Fail(url, "no such file: " + file); return; }
			this.ReadyForBindings = true;
			this.owner.RaiseReadyForBindings(url);
			ConsoleInput.WriteLine("FinishLoad " + Format(url));
			this.owner.Listener.RaiseFinishLoad(url);
		}

		void Fail(string url, string error) {
			ConsoleInput.WriteLine("FailLoad " + Format(url) + " " + Format(error));
			this.owner.Listener.RaiseFailLoad(url, error);
		}

		public void RegisterForEvent(string name, Delegate handler) {
			if (!this.events.TryGetValue(name, out List<Delegate> list)) this.events[name] = list = new List<Delegate>();
			list.Add(handler);
		}

		public void BindCall(string name, Delegate handler) { this.calls[name] = handler; }

		public void TriggerEvent(string name) { this.Print(name, new object[0]); }
		public void TriggerEvent<T1>(string name, T1 a1) { this.Print(name, new object[] { a1 }); }
		public void TriggerEvent<T1, T2>(string name, T1 a1, T2 a2) { this.Print(name, new object[] { a1, a2 }); }
		public void TriggerEvent<T1, T2, T3>(string name, T1 a1, T2 a2, T3 a3) { this.Print(name, new object[] { a1, a2, a3 }); }
		public void TriggerEvent<T1, T2, T3, T4>(string name, T1 a1, T2 a2, T3 a3, T4 a4) { this.Print(name, new object[] { a1, a2, a3, a4 }); }
		public void TriggerEvent<T1, T2, T3, T4, T5>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5) { this.Print(name, new object[] { a1, a2, a3, a4, a5 }); }
		public void TriggerEvent<T1, T2, T3, T4, T5, T6>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6) { this.Print(name, new object[] { a1, a2, a3, a4, a5, a6 }); }
		public void TriggerEvent<T1, T2, T3, T4, T5, T6, T7>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7) { this.Print(name, new object[] { a1, a2, a3, a4, a5, a6, a7 }); }
		public void TriggerEvent<T1, T2, T3, T4, T5, T6, T7, T8>(string name, T1 a1, T2 a2, T3 a3, T4 a4, T5 a5, T6 a6, T7 a7, T8 a8) { this.Print(name, new object[] { a1, a2, a3, a4, a5, a6, a7, a8 }); }

		void Print(string name, object[] args) {
			var line = new StringBuilder(name);
			foreach (object a in args) line.Append(' ').Append(Format(a));
			string text = line.ToString();
			if (this.lastPrinted.TryGetValue(name, out KeyValuePair<string, int> last) && last.Key == text && last.Value >= Time.frameCount - 1) {
				this.lastPrinted[name] = new KeyValuePair<string, int>(text, Time.frameCount);
				return;
			}
			this.lastPrinted[name] = new KeyValuePair<string, int>(text, Time.frameCount);
			ConsoleInput.WriteLine(text);
		}

		/// <summary>Runs a page line on this view; false when the page registered nothing under its name.</summary>
		internal bool Receive(string name, string[] args) {
			if (!this.ReadyForBindings) return false;
			if (this.events.TryGetValue(name, out List<Delegate> handlers)) {
				foreach (Delegate d in handlers.ToArray()) Invoke(name, d, args);
				return true;
			}
			if (this.calls.TryGetValue(name, out Delegate call)) {
				bool ok;
				object result = Invoke(name, call, args, out ok);
				if (ok && call.Method.ReturnType != typeof(void)) ConsoleInput.WriteLine(name + " returned " + Format(result));
				return true;
			}
			return false;
		}

		static void Invoke(string name, Delegate d, string[] args) { bool ok; Invoke(name, d, args, out ok); }

		static object Invoke(string name, Delegate d, string[] args, out bool ok) {
			ok = false;
			System.Reflection.ParameterInfo[] ps = d.Method.GetParameters();
			var values = new object[ps.Length];
			for (int i = 0; i < ps.Length; i++) {
				Type t = ps[i].ParameterType;
				string a = i < args.Length ? args[i] : null;
				try {
					if (t == typeof(string) || t == typeof(object)) values[i] = a ?? string.Empty;
					else if (a == null) values[i] = Activator.CreateInstance(t);
					else if (t == typeof(bool)) values[i] = a == "1" || (a != "0" && bool.Parse(a));
					else values[i] = Convert.ChangeType(a, t, CultureInfo.InvariantCulture);
				}
				catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) {
					ConsoleInput.WriteLine("Bad argument for " + name + ": " + Format(a) + " is no " + t.Name);
					return null;
				}
			}
			try {
				object r = d.DynamicInvoke(values);
				ok = true;
				return r;
			}
			catch (System.Reflection.TargetInvocationException e) {
				Debug.LogException(e.InnerException);
				return null;
			}
		}

		internal static string FilePath(string url) {
			if (url == "about:blank") return null;
			int cut = url.IndexOfAny(new[] { '?', '#' });
			if (cut >= 0) url = url.Substring(0, cut);
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return Uri.UnescapeDataString(url.Substring(7));
			if (url.StartsWith("coui://uiresources/", StringComparison.OrdinalIgnoreCase)) {
				return Path.Combine(Application.dataPath, PlayerPrefs.GetString("CoherentUIResources"), Uri.UnescapeDataString(url.Substring(19)));
			}
			return url;
		}

		static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		internal static string Format(object a) {
			switch (a) {
				case null: return "null";
				case string s: return s.Length == 0 || s.Any(c => char.IsWhiteSpace(c) || c == '"') ? JsonSerializer.Serialize(s, json) : s;
				case bool b: return b ? "true" : "false";
				case IFormattable f when a.GetType().IsPrimitive: return f.ToString(null, CultureInfo.InvariantCulture);
				case Enum e: return Convert.ToInt32(e).ToString(CultureInfo.InvariantCulture);
				default: return JsonSerializer.Serialize(a, a.GetType(), json);
			}
		}

		/// <summary>Splits a console line into words; a word in double quotes is a JSON string.</summary>
		internal static List<string> Words(string line) {
			var words = new List<string>();
			for (int i = 0; i < line.Length;) {
				if (char.IsWhiteSpace(line[i])) { i++; continue; }
				int start = i;
				if (line[i] == '"') {
					for (i++; i < line.Length && line[i] != '"'; i++) if (line[i] == '\\') i++;
					i = Math.Min(i + 1, line.Length);
					try { words.Add(JsonSerializer.Deserialize<string>(line.Substring(start, i - start))); continue; }
					catch (JsonException) { }
				}
				while (i < line.Length && !char.IsWhiteSpace(line[i])) i++;
				words.Add(line.Substring(start, i - start));
			}
			return words;
		}
	}
}

public class CoherentUIView : MonoBehaviour {
	static readonly Func<string, bool> pageReader = ReadPageLine;

	[SerializeField] string page = "";
	[SerializeField] int width = 1024, height = 768;
	[SerializeField] bool useCameraDimensions = true;
	int x, y;
	View view;
	UnityViewListener listener;

	public event Action<View> OnViewCreated;
	public event Action<int, string, bool> OnReadyForBindings;

	public string Page { get { return this.page; } set { this.page = value; } }
	public int Width { get { return this.width; } set { this.width = value; } }
	public int Height { get { return this.height; } set { this.height = value; } }
	public int XPos { get { return this.x; } }
	public int YPos { get { return this.y; } }
	public bool UseCameraDimensions { get { return this.useCameraDimensions; } set { this.useCameraDimensions = value; } }
	public virtual bool IsSurfaceView { get { return false; } }
	public View View { get { return this.view; } }
	public UnityViewListener Listener { get { return this.listener; } }
	public bool IsReadyForBindings { get { return this.view != null && this.view.ReadyForBindings; } }

	public void Move(int x, int y) { this.x = x; this.y = y; }
	public void Resize(int width, int height) { this.width = width; this.height = height; }

	void Awake() {
		this.view = null;
		this.listener = new UnityViewListener();
		if (!Engine.ConsoleReaders.Contains(pageReader)) Engine.ConsoleReaders.Add(pageReader);
	}

	void Start() {
		this.view = new View(this);
		if (this.OnViewCreated != null) this.OnViewCreated(this.view);
		this.view.Load(this.page);
	}

	internal void RaiseReadyForBindings(string path) {
		if (this.OnReadyForBindings != null) this.OnReadyForBindings(0, path, true);
	}

	static bool ReadPageLine(string line) {
		List<string> words = View.Words(line);
		if (words.Count == 0) return false;
		string[] args = words.Skip(1).ToArray();
		bool taken = false;
		foreach (CoherentUIView v in FindObjectsOfType<CoherentUIView>()) {
			if (v.view != null && v.view.Receive(words[0], args)) taken = true;
		}
		return taken;
	}
}

public class MobileSurfaceView : CoherentUIView {
	public override bool IsSurfaceView { get { return true; } }
	public void UpdateView() { }
}
