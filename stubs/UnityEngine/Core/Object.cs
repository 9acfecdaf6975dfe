// Stands in for Unity: UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour (lifecycle driven by Engine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		[NonSerialized] internal bool destroyed;
		[NonSerialized] internal bool dontDestroy;
		string _name;
		public virtual string name { get { return _name; } set { _name = value; } }

		internal static bool isNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
		// a destroyed object compares equal to null, as in Unity
		public static bool operator ==(Object a, Object b) { bool an = isNull(a), bn = isNull(b); return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !isNull(o);
		public override bool Equals(object o) => o is Object u ? this == u : (o == null && destroyed);
		public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t) { if (!isNull(obj)) Engine.scheduleDestroy(obj, t); }
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj is Component c ? c.gameObject : obj as GameObject;
			// This marks the root of the object's hierarchy, so calling it on a child or on a
			// component of a child keeps the whole tree. Unity accepts only a root object, or a
			// component on one, and logs a warning for anything else.
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		internal Object shallowCopy() => (Object)MemberwiseClone();

		public static T Instantiate<T>(T original) where T : Object => (T)Placeholders.instantiate(original, null, false, false, default, default);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Placeholders.instantiate(original, parent, false, false, default, default);
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Placeholders.instantiate(original, parent, worldPositionStays, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Placeholders.instantiate(original, null, false, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Placeholders.instantiate(original, parent, false, true, position, rotation);
		public static Object Instantiate(Object original) => Placeholders.instantiate(original, null, false, false, default, default);
		public static Object Instantiate(Object original, Transform parent) => Placeholders.instantiate(original, parent, false, false, default, default);
		public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Placeholders.instantiate(original, parent, worldPositionStays, false, default, default);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Placeholders.instantiate(original, null, false, true, position, rotation);
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Placeholders.instantiate(original, parent, false, true, position, rotation);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static Object[] FindObjectsOfType(Type type)
		{
			var res = new List<Object>();
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) res.Add(go);
				foreach (Component c in go.components) if (type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)) res.Add(c);
			}
			return res.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> components = new List<Component>();
		[NonSerialized] internal Transform _transform;
		[NonSerialized] internal bool _activeSelf = true;
		[NonSerialized] internal bool placeholder, isAsset;
		[NonSerialized] internal long serial;
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, false) { }
		public GameObject(string name, params Type[] components) : this(name, false, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool placeholder, bool rect)
		{
			this.name = name;
			this.placeholder = placeholder;
			_transform = rect ? new RectTransform() : new Transform();
			_transform.go = this;
			components.Add(_transform);
			Engine.register(this);
		}

		public Transform transform => _transform;
		public GameObject gameObject => this;
		public bool activeSelf => _activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed || !_activeSelf) return false;
				Transform p = _transform._parent;
				return p == null ? !isAsset : p.go.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value || destroyed) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (activeInHierarchy != was) Engine.activationChanged(this, !was);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform)) return ensureRect();
				return _transform;
			}
			type = Placeholders.concrete(type);
			if (type == null) return null;
			if (Placeholders.wantsRect(type)) ensureRect();
			Component c;
			try { c = (Component)Activator.CreateInstance(type, true); }
			catch (Exception e) { Debug.LogException(e.InnerException ?? e); return null; }
			c.go = this;
			components.Add(c);
			if (placeholder) Placeholders.fill(c);
			if (c is MonoBehaviour mb)
			{
				Engine.behaviours.Add(mb);
				if (activeInHierarchy) Engine.wake(mb);
			}
			return c;
		}

		internal RectTransform ensureRect()
		{
			if (_transform is RectTransform r) return r;
			r = new RectTransform();
			_transform.copyTo(r);
			components[components.IndexOf(_transform)] = r;
			_transform = r;
			return r;
		}

		internal Component getStrict(Type type)
		{
			foreach (Component c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}
		// a placeholder that lacks the type gets it (Unity types always, a game type while it has no game component)
		internal Component getLenient(Type type)
		{
			Component c = getStrict(type);
			if (c != null || !placeholder || destroyed || type.IsInterface || !typeof(Component).IsAssignableFrom(type)) return c;
			if (type.Assembly != typeof(Object).Assembly && (Physics2D.sending || components.Any(x => x.GetType().Assembly != typeof(Object).Assembly))) return null;
			type = Placeholders.choose(type, name);
			return type == null ? null : AddComponent(type);
		}

		/// <summary>
		/// In Unity, a missing component gives null. Here GetComponent, with a type argument or a
		/// Type, goes through getLenient and can add the component to a placeholder.
		/// TryGetComponent uses getStrict and never adds one.
		/// </summary>
		public T GetComponent<T>() => (T)(object)getLenient(typeof(T));
		public Component GetComponent(Type type) => getLenient(type);
		public bool TryGetComponent<T>(out T component) { component = (T)(object)getStrict(typeof(T)); return component != null; }
		public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			// When the search of this object and its children finds nothing, this falls back to
			// the lenient GetComponent. On a placeholder that can add the component, where Unity
			// would give null.
			return all.Length > 0 ? all[0] : (activeInHierarchy || includeInactive ? GetComponent<T>() : default);
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var res = new List<Component>();
			collect(this, type, includeInactive, res);
			return res.ToArray();
		}
		static void collect(GameObject go, Type type, bool inactive, List<Component> res)
		{
			if (!inactive && !go.activeInHierarchy) return;
			foreach (Component c in go.components) if (type.IsInstanceOfType(c) && !c.destroyed) res.Add(c);
			foreach (Transform t in go._transform.children.ToArray()) collect(t.go, type, inactive, res);
		}
		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t._parent)
				if (t.go.getStrict(typeof(T)) is T c) return c;
			// If neither the object nor any parent has a match, this falls back to the lenient
			// GetComponent and can add the component to a placeholder. Unity gives null in that
			// case.
			return GetComponent<T>();
		}


		// GameObject.Find: an active object of that name (or path end); a name not there gives a new placeholder root
		public static GameObject Find(string name)
		{
			GameObject go = Engine.FindActive(name.TrimStart('/'));
			if (go != null) return go;
			string[] parts = name.Trim('/').Split('/');
			// Unity gives null for a name it cannot find. Here the first part of the path becomes
			// a new placeholder root with a RectTransform, and the rest of the path is looked up
			// below it through transform.Find.
			go = new GameObject(parts[0], true, true);
			return parts.Length == 1 ? go : go.transform.Find(string.Join("/", parts.Skip(1))).gameObject;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject go;
		public GameObject gameObject => go;
		public Transform transform => go?._transform;
		public override string name { get { return go?.name; } set { if (go != null) go.name = value; } }
		public string tag { get { return go.tag; } set { go.tag = value; } }
		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (this is MonoBehaviour mb && go != null && go.activeInHierarchy) Engine.enabledChanged(mb);
			}
		}
		public bool isActiveAndEnabled => _enabled && go != null && go.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, started, enableCalled;
		[NonSerialized] internal Engine.Hooks hooks;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.startCoroutine(this, routine);
		public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
		public Coroutine StartCoroutine(string methodName, object value)
		{
			Coroutine c = Engine.callByName(this, methodName, value) is IEnumerator e ? StartCoroutine(e) : null;
			if (c != null) c.method = methodName;
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stop(); }
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this && c.root == routine) c.stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this && c.method == methodName) c.stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in Engine.coroutines.ToArray()) if (c.owner == this) c.stop(); }

		public void Invoke(string methodName, float time) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = -1 });
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.invokes.Add(new Engine.Invocation { owner = this, method = methodName, due = Time.time + time, rate = repeatRate });
		public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
		public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
		public bool IsInvoking() => Engine.invokes.Any(i => i.owner == this);
		public bool IsInvoking(string methodName) => Engine.invokes.Any(i => i.owner == this && i.method == methodName);

	}
}
