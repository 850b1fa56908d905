// Stand-in for Unity's object model: Object (null semantics, Destroy, Instantiate), GameObject,
// Component, Behaviour, MonoBehaviour (coroutines, messages), Transform and the attributes the game uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string _name = "";
		internal bool destroyed, isAsset;

		public virtual string name { get { return _name; } set { _name = value; } }

		// a destroyed object compares equal to null, as in Unity
		public static bool operator ==(Object a, Object b)
		{
			bool anull = (object)a == null || a.destroyed, bnull = (object)b == null || b.destroyed;
			return anull || bnull ? anull && bnull : ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return o != null; }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return base.GetHashCode(); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj != null)
				EngineHost.destroys.Add(new KeyValuePair<Object, double>(obj, EngineHost.now + t));
		}
		public static void DestroyImmediate(Object obj) { EngineHost.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.persistent = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in EngineHost.components)
				if (type.IsInstanceOfType(c) && c.Live)
					return c;
			return null;
		}

		public static Object Instantiate(Object original)
		{
			Transform t = original is GameObject ? ((GameObject)original).transform : ((Component)original).transform;
			return Instantiate(original, t.position, t.rotation);
		}

		// copies the whole tree with its components' fields; references into the tree point to the copies
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject src = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var pairs = new List<Component>();
			GameObject copy = CopyTree(src, map, pairs);
			copy.name = src.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			foreach (Component c in pairs)
				CopyFields(c, (Component)map[c], map);
			EngineHost.AwakeTree(copy);
			return map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<Component> pairs)
		{
			GameObject g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
			g._active = src._active;
			Transform a = src.transform, b = g.transform;
			b.localPosition = a.localPosition;
			b.localRotation = a.localRotation;
			b.localScale = a.localScale;
			map[src] = g;
			map[a] = b;
			foreach (Component c in src.components) {
				if (c is Transform)
					continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				map[c] = n;
				pairs.Add(c);
			}
			foreach (Transform child in a.children) {
				Transform ct = CopyTree(child.gameObject, map, pairs).transform;
				ct._parent = b;
				b.children.Add(ct);
			}
			return g;
		}

		static readonly Dictionary<Type, List<FieldInfo>> fieldcache = new Dictionary<Type, List<FieldInfo>>();

		// every instance field below Component, except MonoBehaviour's own bookkeeping
		static List<FieldInfo> Fields(Type type)
		{
			List<FieldInfo> list;
			if (!fieldcache.TryGetValue(type, out list)) {
				list = new List<FieldInfo>();
				for (Type t = type; t != typeof(Component); t = t.BaseType)
					if (t != typeof(MonoBehaviour))
						list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
				fieldcache[type] = list;
			}
			return list;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			// Copies private and non-serialized fields as well, whereas Unity's Instantiate
			// carries over only serialized fields and leaves the others at their defaults in the
			// clone.
			foreach (FieldInfo f in Fields(src.GetType()))
				f.SetValue(dst, Remap(f.GetValue(src), map));
			if (dst is Renderer)
				((Renderer)dst).own = false; // the copy makes its own material copies on first use
		}

		static object Remap(object v, Dictionary<Object, Object> map)
		{
			Object o = v as Object, m;
			if ((object)o != null)
				return map.TryGetValue(o, out m) ? m : o;
			Array a = v as Array;
			if (a != null && a.Rank == 1) {
				a = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType)
					for (int i = 0; i < a.Length; i++)
						a.SetValue(Remap(a.GetValue(i), map), i);
				return a;
			}
			IList l = v as IList;
			if (l != null && v.GetType().IsGenericType) {
				IList n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l)
					n.Add(Remap(e, map));
				return n;
			}
			// A plain class instance falls through here and is shared with the original, unlike
			// Unity, which gives the clone its own copy of a serializable class held in a field.
			return v;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool _active = true, persistent;
		public string tag = "Untagged";
		public int layer;
		public Transform transform { get; private set; }

		public GameObject() : this("New Game Object") {}
		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			Attach(transform);
			EngineHost.objects.Add(this);
		}
		public GameObject(string name, params Type[] components) : this(name)
		{
			foreach (Type t in components)
				AddComponent(t);
		}

		// own flag; the object is live when it and all its ancestors are active
		public bool active {
			get { return _active; }
			set {
				if (_active != value) {
					_active = value;
					EngineHost.OnActiveChanged(this);
				}
			}
		}

		internal bool IsLive {
			get { return !destroyed && !isAsset && _active && ((object)transform._parent == null || transform._parent.gameObject.IsLive); }
		}

		public void SetActiveRecursively(bool state)
		{
			SetTree(state);
			EngineHost.OnActiveChanged(this);
		}
		void SetTree(bool state)
		{
			_active = state;
			foreach (Transform t in transform.children)
				t.gameObject.SetTree(state);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			components.Add(c);
			if (!isAsset)
				EngineHost.components.Add(c);
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in r.types)
					if (GetComponent(req) == null)
						AddComponent(req == typeof(Collider) ? typeof(BoxCollider) : req);
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
				EngineHost.AwakeIfLive(b);
			return c;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		// calls the method of that name (any visibility, 0 or 1 parameter) on every script of the object
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && EngineHost.Send((MonoBehaviour)c, methodName, value))
					received = true;
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Compares the whole name only, so a path containing '/' finds nothing here, unlike Unity,
		/// which walks such a path down the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject g in EngineHost.objects)
				if (g.name == name && g.IsLive)
					return g;
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// A tag that is not defined just matches nothing here, unlike Unity, which throws for
			// an undefined tag.
			return EngineHost.objects.FindAll(g => g.tag == tag && g.IsLive).ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		internal bool Live { get { return !destroyed && go.IsLive; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }

		public T GetComponent<T>() where T : Component { return go.GetComponent<T>(); }
		public Component GetComponent(Type type) { return go.GetComponent(type); }
		public void SendMessage(string methodName, object value = null) { go.SendMessage(methodName, value); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field, so changing it calls no OnEnable or OnDisable, unlike Unity, which calls
		/// them when a script is enabled or disabled.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool didAwake, didStart;
		internal int awakeFrame;

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineHost.StartCoroutine(this, routine, null); }

		// runs the named method (any visibility) as a coroutine that StopCoroutine(name) can stop
		public Coroutine StartCoroutine(string methodName)
		{
			MethodInfo m = EngineHost.Methods(GetType(), methodName)[0];
			return EngineHost.StartCoroutine(this, (IEnumerator)m.Invoke(this, null), methodName);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in EngineHost.coroutines)
				if (c.owner == this && c.name == methodName)
					c.done = true;
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal bool done;
		internal int frame;     // the frame of its last step; it resumes in a later one
		internal double until;  // and not before this time (WaitForSeconds)
	}

	public sealed class WaitForSeconds
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Transform : Component
	{
		internal Transform _parent;
		internal readonly List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Vector3 position {
			get { return (object)_parent == null ? localPosition : _parent.TransformPoint(localPosition); }
			set { localPosition = (object)_parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return (object)_parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = (object)_parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		internal Vector3 lossyScale {
			get { return (object)_parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		// setting it keeps the world position, rotation and scale
		public Transform parent {
			get { return _parent; }
			set {
				if (ReferenceEquals(value, _parent))
					return;
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if ((object)_parent != null)
					_parent.children.Remove(this);
				_parent = value;
				if ((object)_parent != null)
					_parent.children.Add(this);
				position = p;
				rotation = r;
				localScale = (object)_parent == null ? s : Divide(s, _parent.lossyScale);
				EngineHost.OnActiveChanged(gameObject);
			}
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(up, value) * rotation; }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 w = localPosition + localRotation * Vector3.Scale(localScale, p);
			return (object)_parent == null ? w : _parent.TransformPoint(w);
		}

		internal Vector3 InverseTransformPoint(Vector3 p)
		{
			if ((object)_parent != null)
				p = _parent.InverseTransformPoint(p);
			return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
		}

		static Vector3 Divide(Vector3 v, Vector3 s)
		{
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public int childCount { get { return children.Count; } }
		public int GetChildCount() { return children.Count; }
		public Transform GetChild(int index) { return children[index]; }
		public Transform FindChild(string name) { return Find(name); }

		// a direct child by name; a path with '/' walks down
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				t = t.children.Find(c => c.name == part);
				if ((object)t == null)
					return null;
			}
			return t;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type[] types;
		public RequireComponent(params Type[] types) { this.types = types; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute {}
}
