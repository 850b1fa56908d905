// Stand-in for Unity's player loop: EngineHost (the host-facing driver: frames, life cycle messages,
// coroutines, destroys, scene switches), Time, Application, Debug and Gizmos.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineHost
	{
		public static Action<string> SceneBuilder;
		public static Action<string> Output = Console.WriteLine;
		public static bool QuitRequested;
		public static Vector3 MousePosition;

		internal static readonly List<GameObject> objects = new List<GameObject>();     // scene objects, creation order
		internal static readonly List<Component> components = new List<Component>();   // their components, creation order
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		internal static string pendingScene;
		internal static int frame;
		internal static double now;
		static bool deferAwake;
		static GameObject hovered;

		public static void SetInput(IEnumerable<string> pressed, Dictionary<int, int> grid = null, Dictionary<int, string> text = null)
		{
			Input.held = new HashSet<string>(pressed ?? new string[0], StringComparer.OrdinalIgnoreCase);
			Input.grid = grid;
			Input.text = text;
		}

		// one frame: Start for new scripts, FixedUpdate, mouse events, Update, coroutines, animations,
		// LateUpdate, OnGUI, then the due destroys and a requested scene switch
		public static void Step()
		{
			frame++;
			now = frame / 60.0;
			Input.NextFrame();
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && b.didAwake && !b.didStart && b.awakeFrame < frame && Runs(b)) {
					b.didStart = true;
					Call(b, "Start");
				}
			}
			// FixedUpdate runs exactly once per frame here. Unity runs it zero or more times per
			// frame on a 0.02-second default step.
			Broadcast("FixedUpdate");
			MouseEvents();
			Broadcast("Update");
			RunCoroutines();
			foreach (Component c in components.ToArray())
				if (c is Animation && c.Live)
					((Animation)c).Advance();
			Broadcast("LateUpdate");
			GUI.NewFrame();
			Broadcast("OnGUI");
			for (int i = 0; i < destroys.Count; i++)
				if (now >= destroys[i].Value - 1e-6) {
					Object o = destroys[i].Key;
					destroys.RemoveAt(i--);
					DestroyNow(o);
				}
			Purge();
			if (pendingScene != null)
				LoadScene(pendingScene);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.done)
					continue;
				if (!c.owner.Live)
					c.done = true;
				else if (c.frame < frame && now >= c.until - 1e-6)
					Advance(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static bool Runs(MonoBehaviour b) { return b.enabled && b.Live; }

		static void Broadcast(string message)
		{
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b != null && b.didStart && Runs(b))
					Call(b, message);
			}
		}

		// OnMouseEnter/Over/Exit/Down for the collider under the mouse
		static void MouseEvents()
		{
			// Only Enter, Over, Exit and Down are sent; Unity also sends OnMouseUp, OnMouseDrag
			// and OnMouseUpAsButton.
			Camera cam = Camera.main;
			RaycastHit hit;
			GameObject over = cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit) ? hit.collider.gameObject : null;
			if (hovered != over) {
				if (hovered != null)
					Mouse(hovered, "OnMouseExit");
				if (over != null)
					Mouse(over, "OnMouseEnter");
				hovered = over;
			}
			if (over != null) {
				Mouse(over, "OnMouseOver");
				if (Input.GetMouseButtonDown(0))
					Mouse(over, "OnMouseDown");
			}
		}

		static void Mouse(GameObject g, string message)
		{
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour && Runs((MonoBehaviour)c))
					Call((MonoBehaviour)c, message);
		}

		// the scene switch: everything not kept goes, then the builder makes the new scene; Awake waits for it
		public static void LoadScene(string name)
		{
			pendingScene = null;
			foreach (GameObject g in objects.ToArray())
				if ((object)g.transform._parent == null && !g.persistent)
					DestroyNow(g);
			Purge();
			Application.loadedLevelName = name;
			Output("scene: " + name);
			deferAwake = true;
			try {
				if (SceneBuilder != null)
					SceneBuilder(name);
			} finally {
				deferAwake = false;
			}
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour)
					AwakeIfLive((MonoBehaviour)c);
		}

		public static void MakeAsset(GameObject go)
		{
			if ((object)go.transform._parent != null) {
				go.transform._parent.children.Remove(go.transform);
				go.transform._parent = null;
			}
			MarkAsset(go);
			objects.RemoveAll(g => g.isAsset);
			components.RemoveAll(c => c.gameObject.isAsset);
		}

		// its meshes and materials become assets too: Destroy leaves them alone, as Unity does
		static void MarkAsset(GameObject go)
		{
			go.isAsset = true;
			foreach (Component c in go.components) {
				c.isAsset = true;
				if (c is MeshFilter && (object)((MeshFilter)c).sharedMesh != null)
					((MeshFilter)c).sharedMesh.isAsset = true;
				if (c is MeshCollider && (object)((MeshCollider)c).sharedMesh != null)
					((MeshCollider)c).sharedMesh.isAsset = true;
				if (c is Renderer)
					foreach (Material m in ((Renderer)c).sharedMaterials)
						if ((object)m != null)
							m.isAsset = true;
			}
			foreach (Transform t in go.transform.children)
				MarkAsset(t.gameObject);
		}

		public static List<GameObject> LiveObjects()
		{
			var list = new List<GameObject>();
			foreach (GameObject g in objects)
				if ((object)g.transform._parent == null)
					AddLive(g, list);
			return list;
		}

		static void AddLive(GameObject g, List<GameObject> list)
		{
			if (!g.IsLive)
				return;
			list.Add(g);
			foreach (Transform t in g.transform.children)
				AddLive(t.gameObject, list);
		}

		public static string PathOf(GameObject go)
		{
			Transform p = go.transform._parent;
			return (object)p == null ? go.name : PathOf(p.gameObject) + "/" + go.name;
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if ((object)g.transform._parent == null)
					DestroyNow(g);
			objects.Clear();
			components.Clear();
			coroutines.Clear();
			destroys.Clear();
			pendingScene = null;
			frame = 0;
			now = 0;
			hovered = null;
			QuitRequested = false;
			MousePosition = Vector3.zero;
			Application.loadedLevelName = "";
			SetInput(null);
			Input.NextFrame();
			Input.NextFrame();
			Resources.Clear();
			PlayerPrefs.Clear();
			RenderSettings.Clear();
			Random.Reset();
		}

		internal static void OnActiveChanged(GameObject go)
		{
			if (go.IsLive)
				AwakeTree(go);
			else
				foreach (Coroutine c in coroutines)
					if (!c.owner.Live)
						c.done = true;
		}

		internal static void AwakeTree(GameObject go)
		{
			if (deferAwake || !go.IsLive)
				return;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour)
					AwakeIfLive((MonoBehaviour)c);
			foreach (Transform t in go.transform.children.ToArray())
				AwakeTree(t.gameObject);
		}

		internal static void AwakeIfLive(MonoBehaviour b)
		{
			if (deferAwake || b.didAwake || !b.Live)
				return;
			b.didAwake = true;
			b.awakeFrame = frame;
			Call(b, "Awake");
		}

		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.destroyed || o.isAsset)
				return;
			// A Transform passed here is ignored without a message, whereas Unity refuses to
			// destroy a Transform and logs an error.
			GameObject go = o as GameObject;
			Component comp = o as Component;
			if (go != null) {
				var tree = new List<GameObject>();
				Collect(go, tree);
				foreach (GameObject g in tree)
					foreach (Component c in g.components.ToArray())
						Gone(c);
				Transform p = go.transform._parent;
				if ((object)p != null)
					p.children.Remove(go.transform);
				foreach (GameObject g in tree) {
					g.destroyed = true;
					foreach (Component c in g.components)
						c.destroyed = true;
				}
			} else if (comp != null && !(comp is Transform)) {
				Gone(comp);
				comp.destroyed = true;
				comp.gameObject.components.Remove(comp);
			} else if ((object)comp == null)
				o.destroyed = true;
		}

		static void Collect(GameObject g, List<GameObject> tree)
		{
			tree.Add(g);
			foreach (Transform t in g.transform.children)
				Collect(t.gameObject, tree);
		}

		static void Gone(Component c)
		{
			// Only OnDestroy is sent, while Unity also calls OnDisable on an enabled behaviour
			// before destroying it.
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.didAwake && !b.destroyed)
				Call(b, "OnDestroy");
		}

		static void Purge()
		{
			objects.RemoveAll(g => g.destroyed);
			components.RemoveAll(c => c.destroyed);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			Coroutine c = new Coroutine { owner = owner, routine = routine, name = name };
			coroutines.Add(c);
			Advance(c);
			return c;
		}

		// runs the coroutine up to its next yield
		static void Advance(Coroutine c)
		{
			bool more = false;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				LogException(e);
			}
			if (!more) {
				c.done = true;
				return;
			}
			WaitForSeconds w = c.routine.Current as WaitForSeconds;
			c.frame = frame;
			c.until = w == null ? 0 : now + w.seconds;
		}

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();

		// the methods of that name without and with one parameter, declared anywhere in the script's hierarchy
		internal static MethodInfo[] Methods(Type type, string name)
		{
			var key = new KeyValuePair<Type, string>(type, name);
			MethodInfo[] found;
			if (!methods.TryGetValue(key, out found)) {
				found = new MethodInfo[2];
				for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
						int n = m.GetParameters().Length;
						if (m.Name == name && n < 2 && found[n] == null)
							found[n] = m;
					}
				methods[key] = found;
			}
			return found;
		}

		static void Call(MonoBehaviour b, string message)
		{
			// The returned value is dropped, so a message method written as an IEnumerator never
			// runs its body. Unity runs such a method, Start for example, as a coroutine.
			MethodInfo m = Methods(b.GetType(), message)[0];
			if (m != null)
				Invoke(m, b, null);
		}

		internal static bool Send(MonoBehaviour b, string message, object value)
		{
			MethodInfo[] ms = Methods(b.GetType(), message);
			MethodInfo m = value == null ? ms[0] ?? ms[1] : ms[1] ?? ms[0];
			if (m == null)
				return false;
			Invoke(m, b, m.GetParameters().Length == 1 ? new object[] { value } : null);
			return true;
		}

		// an exception in a script is logged and the frame goes on, as in Unity
		static void Invoke(MethodInfo m, object target, object[] args)
		{
			try {
				m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException);
			}
		}

		static void LogException(Exception e)
		{
			string trace = e.StackTrace == null ? "" : " (" + e.StackTrace.TrimStart().Split('\n')[0].Trim() + ")";
			Output("error: " + e.GetType().Name + ": " + e.Message + trace);
		}
	}

	public static class Time
	{
		public static float time { get { return (float)EngineHost.now; } }
		/// <summary>
		/// Fixed at 1/60 second to match Step's clock, instead of Unity's measured frame time;
		/// fixedDeltaTime is likewise 1/60 here rather than Unity's 0.02 default.
		/// </summary>
		public static float deltaTime { get { return 1f / 60; } }
		public static float fixedDeltaTime { get { return 1f / 60; } }
	}

	public sealed class AsyncOperation {}

	public static class Application
	{
		public static bool isEditor;
		public static bool runInBackground;
		public static string loadedLevelName { get; internal set; } = "";

		// only records the request; the switch happens at the end of the frame
		public static AsyncOperation LoadLevelAsync(string name)
		{
			EngineHost.pendingScene = name;
			return new AsyncOperation();
		}

		public static void Quit()
		{
			// Sets the flag even when isEditor is true, whereas Unity ignores Quit in the editor.
			EngineHost.Output("quit");
			EngineHost.QuitRequested = true;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.Output("log: " + message); }
		public static void LogError(object message) { EngineHost.Output("error: " + message); }
		/// <summary>
		/// Draws nothing, where Unity shows the line in the editor's Scene view; the Gizmos calls
		/// below are likewise empty.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) {}
		public static void DrawRay(Vector3 start, Vector3 dir, Color color) {}
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) {}
		public static void DrawRay(Vector3 from, Vector3 direction) {}
		public static void DrawWireCube(Vector3 center, Vector3 size) {}
		public static void DrawWireSphere(Vector3 center, float radius) {}
	}
}
