// Stands in for Unity's scene and prefab content: blank placeholders where the code expects content (DESIGN point 3),
// and Instantiate (a copy of a GameObject tree, references inside it pointing into the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	// What a scene or prefab file would hold where a blank placeholder is not enough, keyed "Class.field", a prefab by its
	// name. None is written here: stubs/Scenes/SceneFiles.cs, which stands for the game's scene and prefab files, declares it.
	public static class SceneContent
	{
		public static readonly HashSet<string> empty = new HashSet<string>();								// fields a scene leaves None
		public static readonly Dictionary<string, Vector2> size = new Dictionary<string, Vector2>();		// a UI field's object's size
		public static readonly Dictionary<string, int> count = new Dictionary<string, int>();				// the objects of a GameObject array
		public static readonly Dictionary<string, string> prefabComponent = new Dictionary<string, string>();	// a prefab's game component
		public static readonly Dictionary<string, Action<Component>> component = new Dictionary<string, Action<Component>>();	// what a scene sets on and below a component of that class
		public static readonly Dictionary<string, Action<GameObject>> prefab = new Dictionary<string, Action<GameObject>>();	// what a prefab holds
	}

	static class Placeholders
	{
		static readonly Assembly unity = typeof(Object).Assembly;
		static List<Type> componentTypes;

		internal static List<Type> types()
		{
			if (componentTypes != null) return componentTypes;
			try { Assembly.Load("Assembly-CSharp"); } catch (Exception) { }
			// the scene and prefab files, where they are beside the program, declare their content as they load
			try { System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(Assembly.Load("Scenes").ManifestModule.ModuleHandle); } catch (Exception) { }
			componentTypes = new List<Type>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] ts;
				try { ts = a.GetTypes(); } catch (ReflectionTypeLoadException e) { ts = e.Types.Where(t => t != null).ToArray(); }
				componentTypes.AddRange(ts.Where(t => typeof(Component).IsAssignableFrom(t) && !t.IsGenericTypeDefinition));
			}
			return componentTypes;
		}

		internal static Type findComponentType(string name)
		{
			var ts = types().Where(t => t.Name == name && !t.IsAbstract).ToList();
			return ts.FirstOrDefault(t => t.Assembly != unity) ?? ts.FirstOrDefault();
		}

		internal static Type concrete(Type t) => t.IsAbstract || t.IsInterface || t.IsGenericTypeDefinition ? null : t;
		internal static bool wantsRect(Type t) => typeof(UIBehaviour).IsAssignableFrom(t) || t == typeof(Canvas);

		internal static bool serialized(FieldInfo f) =>
			!f.IsStatic && !f.IsInitOnly && !f.IsLiteral && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
			&& !f.IsDefined(typeof(NonSerializedAttribute), true) && serializableType(f.FieldType);

		static bool serializableType(Type t)
		{
			// Unity does not serialize an array or List whose elements are themselves arrays or
			// Lists. This recursion accepts nested ones such as List<int[]>.
			if (t.IsArray) return t.GetArrayRank() == 1 && serializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return serializableType(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsGenericType || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
			return (t.IsValueType && t.Assembly == unity) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static IEnumerable<FieldInfo> fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					yield return f;
		}

		// fills the null serialized GameObject/Component fields of a component added by scene loading or to a placeholder
		internal static void fill(Component c)
		{
			GameObject go = c.gameObject;
			foreach (FieldInfo f in fields(c.GetType()))
			{
				if (!serialized(f) || f.IsDefined(typeof(HideInInspector), true)) continue;
				string key = f.DeclaringType.Name + "." + f.Name;
				if (SceneContent.empty.Contains(key)) continue;
				Type ft = f.FieldType;
				object v = f.GetValue(c);
				// Only null or destroyed references are filled; a field already holding a live
				// object is left as it is. Unity leaves an unassigned reference field null.
				if (v != null && !(v is Object uo && uo == null)) continue;
				if (ft.IsArray)
				{
					SceneContent.count.TryGetValue(key, out int n);
					Array a = Array.CreateInstance(ft.GetElementType(), ft.GetElementType() == typeof(GameObject) ? n : 0);
					for (int i = 0; i < a.Length; i++) a.SetValue(child(go, f.Name + " " + (i + 1), false).gameObject, i);
					f.SetValue(c, a);
					continue;
				}
				if (ft.IsGenericType) { f.SetValue(c, Activator.CreateInstance(ft)); continue; }
				if (ft == typeof(GameObject))
				{
					bool sized = SceneContent.size.TryGetValue(key, out Vector2 size);
					Transform t = child(go, f.Name, sized);
					if (sized) ((RectTransform)t).sizeDelta = size;
					f.SetValue(c, t.gameObject);
					continue;
				}
				if (!typeof(Component).IsAssignableFrom(ft)) continue;
				if (typeof(Transform).IsAssignableFrom(ft))
				{
					Transform t = child(go, f.Name, ft == typeof(RectTransform) || go.transform is RectTransform);
					f.SetValue(c, ft == typeof(RectTransform) ? t.go.ensureRect() : t);
					continue;
				}
				Component near = null;
				for (Transform p = go.transform._parent; p != null && near == null; p = p._parent) near = p.go.getStrict(ft);
				if (near != null) { f.SetValue(c, near); continue; }
				Type ct = choose(ft, f.Name);
				if (ct == null) continue;
				bool onChain = false;
				for (Transform p = go.transform; p != null && !onChain; p = p._parent) onChain = p.go.components.Any(x => x.GetType() == ct);
				if (onChain) continue;
				// a clickable world sprite (the game's MyObject) is a sprite in the world with a collider, not UI
				bool world = worldSprite(ct);
				Transform ch = child(go, f.Name, !world && (wantsRect(ct) || go.transform is RectTransform));
				if (world) ch.go.AddComponent(typeof(BoxCollider2D));
				f.SetValue(c, ch.go.getStrict(ct) ?? ch.go.AddComponent(ct));
			}
			if (SceneContent.component.TryGetValue(c.GetType().Name, out Action<Component> content)) content(c);
		}

		static bool worldSprite(Type t)
		{
			for (; t != null; t = t.BaseType) if (t.Name == "MyObject") return true;
			return false;
		}

		static Transform child(GameObject parent, string name, bool rect)
		{
			var g = new GameObject(name, true, rect);
			g.transform._parent = parent.transform;
			parent.transform.children.Add(g.transform);
			return g.transform;
		}

		// a base class field (or placeholder) takes the one subclass its name names (languageDlg -> LanguageDialog, tree_1 -> Tree)
		internal static Type choose(Type declared, string field)
		{
			if (SceneContent.prefabComponent.TryGetValue(field.Replace("(Clone)", ""), out string pc) && findComponentType(pc) is Type pt && declared.IsAssignableFrom(pt)) return pt;
			string f = field.TrimStart('_');
			if (f.StartsWith("m_")) f = f.Substring(2);
			f = Regex.Replace(f.Replace("(Clone)", "").ToLowerInvariant(), "[^a-z]", "").Replace("dlg", "dialog");
			if (f.Length == 0) return concrete(declared);
			var subs = types().Where(t => t != declared && declared.IsAssignableFrom(t) && concrete(t) != null).ToList();
			var exact = subs.Where(t => t.Name.ToLowerInvariant() == f).ToList();
			if (exact.Count == 1) return exact[0];
			var part = subs.Where(t => t.Name.ToLowerInvariant().Contains(f)).ToList();
			if (part.Count == 1) return part[0];
			return declared == typeof(Collider2D) ? typeof(BoxCollider2D) : concrete(declared);	// a prefab's 2D collider: a box
		}

		#region Instantiate
		internal static Object instantiate(Object original, Transform parent, bool worldStays, bool setPos, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src == null)
			{
				// An object with no GameObject, such as a ScriptableObject, gets a MemberwiseClone
				// here. Its array, list and class fields therefore stay shared with the original,
				// whereas Unity's Instantiate gives the copy its own serialized data.
				Object o = original.shallowCopy();
				o.destroyed = o.dontDestroy = false;
				o.name = original.name + "(Clone)";
				return o;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject copy = cloneTree(src, map);
			foreach (var kv in map) if (kv.Key is Component sc) copyFields(sc, (Component)kv.Value, map);
			copy.name = src.name + "(Clone)";
			Transform ct = copy.transform;
			if (parent != null)
			{
				ct._parent = parent;
				parent.children.Add(ct);
				if (worldStays) { ct.position = src.transform.position; ct.rotation = src.transform.rotation; }
			}
			if (setPos) { ct.position = pos; ct.rotation = rot; }
			foreach (Component c in map.Values.OfType<MonoBehaviour>()) Engine.behaviours.Add((MonoBehaviour)c);
			if (copy.activeInHierarchy) Engine.activationChanged(copy, true);
			return original is Component oc ? map[oc] : copy;
		}

		static GameObject cloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			var g = new GameObject(src.name, src.placeholder, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
			g._activeSelf = src._activeSelf;
			map[src] = g;
			map[src.transform] = g.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
			}
			foreach (Transform t in src.transform.children)
			{
				if (t.go.destroyed) continue;
				GameObject k = cloneTree(t.go, map);
				k.transform._parent = g.transform;
				g.transform.children.Add(k.transform);
			}
			return g;
		}

		// Unity's own components keep all their state; the game's keep their serialized fields
		static void copyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in fields(src.GetType()))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), true)) continue;
				// Fields declared by Unity's own component classes are all copied except
				// UnityEvent ones. A cloned component's events therefore keep the defaults that
				// its constructor gave them, while Unity copies an event's persistent listeners to
				// the clone.
				if (f.DeclaringType.Assembly == unity ? typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(f.FieldType) : !serialized(f)) continue;
				f.SetValue(dst, remap(f.GetValue(src), map));
			}
		}

		static object remap(object v, Dictionary<Object, Object> map)
		{
			if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
			if (v is Array a)
			{
				Array r = (Array)a.Clone();
				for (int i = 0; i < r.Length; i++) r.SetValue(remap(r.GetValue(i), map), i);
				return r;
			}
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var r = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in l) r.Add(remap(x, map));
				return r;
			}
			if (v is IDictionary d && v.GetType().IsGenericType)
			{
				var r = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in d) r[e.Key] = e.Value;
				return r;
			}
			// Any other reference, such as a [Serializable] class object held in a field, comes
			// back as the same instance, so the original and the copy share it. Unity gives the
			// copy its own instance.
			return v;
		}
		#endregion
	}
}
