// Stands in for Unity's player loop: the frame loop (Engine), Time, coroutines and yield instructions, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Invocation> invokes = new List<Invocation>();
		static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		static long serialCounter;
		static bool inFrame, endPhase;
		static string pendingScene;
		internal static string sceneName = "";

		internal sealed class Invocation { internal MonoBehaviour owner; internal string method; internal float due, rate; }
		internal sealed class Hooks { internal Action update, fixedUpdate, lateUpdate; }

		// each frame after coroutines/Invoke, before LateUpdate (tweens hang on it)
		public static event Action onTweenUpdate;

		internal static void register(GameObject go) { go.serial = ++serialCounter; objects.Add(go); }

		public static void Step()
		{
			inFrame = true;
			Time.beginFrame();
			Input.beginFrame();
			runStarts();
			// FixedUpdate and the 2D physics step run exactly once each frame here, whatever
			// fixedDeltaTime is. Unity runs them as many times per frame, possibly none, as fixed
			// steps fit into the elapsed time.
			each(h => h.fixedUpdate);
			Physics2D.step();
			each(h => h.update);
			runCoroutines(false);
			runInvokes();
			try { onTweenUpdate?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
			each(h => h.lateUpdate);
			endPhase = true;
			runCoroutines(true);
			endPhase = false;
			for (int i = 0; i < destroyQueue.Count; i++)
				if (destroyQueue[i].Value <= Time.time + 1e-4f) { Object o = destroyQueue[i].Key; destroyQueue.RemoveAt(i--); destroyNow(o); }
			Input.endFrame();
			inFrame = false;
			if (pendingScene != null) { string s = pendingScene; pendingScene = null; loadSceneNow(s); }
		}

		public static void Run(float seconds)
		{
			float end = Time.unscaledTime + seconds - 0.0001f;
			do Step(); while (Time.unscaledTime < end);
		}

		public static void Reset()
		{
			// OnDestroy may make new objects (singletons): destroy until none is left
			for (int i = 0; i < 5 && objects.Count > 0; i++)
				foreach (GameObject go in objects.ToArray()) if (go.transform._parent == null) destroyNow(go);
			foreach (GameObject go in objects) go.destroyed = true;
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			pendingScene = null; sceneName = ""; inFrame = endPhase = false;
			Time.reset(); Input.reset(); Resources.cache.Clear();
			EventSystem.s_current = null;
			Application.ResetQuit();
		}

		// the active object of that name, "a/b" = an object b whose parent is a; the most recently made first;
		// "name#N" = the N-th (from 0) of them in the order they stand in the hierarchy
		public static GameObject FindActive(string name)
		{
			int h = name.LastIndexOf('#'), n = -1;
			if (h > 0 && int.TryParse(name.Substring(h + 1), out n)) name = name.Substring(0, h); else n = -1;
			string[] parts = name.Split('/');
			var found = (n < 0 ? objects : objects.Where(g => g.transform._parent == null).SelectMany(inHierarchy)).Where(go => go.activeInHierarchy && named(go, parts));
			return n < 0 ? found.LastOrDefault() : found.ElementAtOrDefault(n);
		}
		static bool named(GameObject go, string[] parts)
		{
			if (go.name != parts[parts.Length - 1]) return false;
			Transform t = go.transform._parent;
			int i = parts.Length - 2;
			for (; i >= 0 && t != null && t.go.name == parts[i]; i--) t = t._parent;
			return i < 0;
		}
		static IEnumerable<GameObject> inHierarchy(GameObject go) => new[] { go }.Concat(go.transform.children.ToArray().SelectMany(t => inHierarchy(t.go)));

		public static IEnumerable<GameObject> ActiveObjects() => objects.Where(g => g.activeInHierarchy).ToList();

		public static void PressKey(KeyCode key) => Input.pendingKeys.Add(key);

		// a mouse click: pressed and released on the object (mouse state for the next frame)
		public static void Click(GameObject go)
		{
			go = press(go);
			if (go == null) return;
			Input.pendingClick = true;
			release(go, true);
		}

		// the mouse held down on the object that long, then released there
		public static void Hold(GameObject go, float seconds)
		{
			go = press(go);
			if (go == null) return;
			Input.pendingPress = true;
			float end = Time.unscaledTime + seconds - 0.0001f;
			for (Step(); Time.unscaledTime < end; Step()) mouse(go, "OnMouseDrag");
			Input.pendingRelease = true;
			release(go, true);
			Step();
		}

		// pressed on the object, the mouse moved to the world point (on a UI object: the screen point) over a few frames,
		// released there
		public static void Drag(GameObject go, Vector3 world)
		{
			go = press(go);
			if (go == null) return;
			Input.pendingPress = true;
			Step();
			Vector3 from = Input.mousePosition;
			for (int i = 1; i <= 10; i++)
			{
				mouseAt(world);
				Input.mousePosition = Vector3.Lerp(from, Input.mousePosition, i / 10f);
				mouse(go, "OnMouseDrag");
				Step();
			}
			Input.pendingRelease = true;
			release(go, false);
			Step();
		}

		static PointerEventData pressed;

		// as Unity's pointer: the press goes to the nearest parent that handles it (a Text inside a Button: the Button),
		// which is selected; the pointer is over UI only under a Canvas (a UI component stands only under one in a scene;
		// the placeholders set none above them), never on a world object
		static GameObject press(GameObject go)
		{
			if (go == null || !go.activeInHierarchy) return null;
			for (Transform t = go.transform; t != null; t = t._parent)
				if (t.go.components.Any(c => (c is IPointerClickHandler || c is IPointerDownHandler) && (!(c is Behaviour b) || b.isActiveAndEnabled) || IsWorld(c))) { go = t.go; break; }
			EventSystem.current.SetSelectedGameObject(go);
			bool ui = false;
			for (Transform t = go.transform; t != null && !go.components.Any(IsWorld) && !ui; t = t._parent)
				ui = t.go.components.Any(c => c is Canvas || c is UIBehaviour);
			EventSystem.current.pointerOverUI = ui;
			mouseAt(go.transform.position);
			pressed = new PointerEventData(EventSystem.current) { position = Input.mousePosition, pointerPress = go };
			pointer<IPointerDownHandler>(go, h => h.OnPointerDown(pressed));
			mouse(go, "OnMouseDown");
			return go;
		}
		// OnMouse* reach a world object: one with a collider (a behaviour handling a click stands on one in the world)
		public static bool IsWorld(Component c) => c is Collider2D || c is Collider || (c is MonoBehaviour && find(c.GetType(), "OnMouseUpAsButton") != null);

		// released: OnMouseUp; still over the object, OnMouseUpAsButton and a pointer click
		static void release(GameObject go, bool over)
		{
			pressed.position = Input.mousePosition;
			pointer<IPointerUpHandler>(go, h => h.OnPointerUp(pressed));
			mouse(go, "OnMouseUp");
			if (!over) return;
			mouse(go, "OnMouseUpAsButton");
			pointer<IPointerClickHandler>(go, h => h.OnPointerClick(pressed));
		}

		static void mouse(GameObject go, string m)
		{
			foreach (Component c in go.components.ToArray()) if (c is MonoBehaviour mb && mb.isActiveAndEnabled) call(mb, m);
		}

		// over UI the point stands in screen pixels, in the world it is seen through the camera
		static void mouseAt(Vector3 point)
		{
			Camera cam = Object.FindObjectOfType<Camera>();
			Input.mousePosition = cam != null && !EventSystem.current.pointerOverUI ? cam.WorldToScreenPoint(point) : point;
		}
		// as Unity's event system: the first object up the parents that handles the event gets it
		static void pointer<T>(GameObject go, Action<T> send)
		{
			for (Transform t = go.transform; t != null; t = t._parent)
			{
				var hs = t.go.components.OfType<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
				if (hs.Count == 0) continue;
				foreach (T h in hs) try { send(h); } catch (Exception e) { Debug.LogException(e); }
				return;
			}
		}

		#region lifecycle
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// the method of that name on the most derived class that declares one
		internal static MethodInfo find(Type type, string name)
		{
			if (!methodCache.TryGetValue(type, out var d)) methodCache[type] = d = new Dictionary<string, MethodInfo>();
			if (d.TryGetValue(name, out MethodInfo mi)) return mi;
			for (Type t = type; mi == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				mi = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
			return d[name] = mi;
		}

		internal static object callByName(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo mi = find(mb.GetType(), name);
			if (mi == null) return null;
			try { return mi.Invoke(mb, mi.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}

		internal static void call(MonoBehaviour mb, string name, object arg = null)
		{
			if (callByName(mb, name, arg) is IEnumerator e && !mb.destroyed) startCoroutine(mb, e);
		}

		static Action hook(MonoBehaviour mb, string name)
		{
			MethodInfo mi = find(mb.GetType(), name);
			if (mi == null || mi.GetParameters().Length != 0) return null;
			if (mi.ReturnType == typeof(void)) return (Action)mi.CreateDelegate(typeof(Action), mb);
			// An Update, FixedUpdate or LateUpdate that returns IEnumerator is started as a new
			// coroutine every frame here; Unity does not run these methods as coroutines and logs
			// an error instead.
			return () => call(mb, name);
		}

		internal static void wake(MonoBehaviour mb)
		{
			if (!mb.awoken) { mb.awoken = true; call(mb, "Awake"); }
			if (!mb.destroyed && mb._enabled && !mb.enableCalled && mb.go.activeInHierarchy) { mb.enableCalled = true; call(mb, "OnEnable"); }
		}

		static void disable(MonoBehaviour mb)
		{
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			call(mb, "OnDisable");
		}

		internal static void enabledChanged(MonoBehaviour mb)
		{
			if (mb._enabled) wake(mb); else disable(mb);
		}

		internal static void activationChanged(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.destroyed || go.activeInHierarchy != active) continue;
				if (active) wake(mb);
				else { mb.StopAllCoroutines(); disable(mb); }
			}
			foreach (Transform t in go.transform.children.ToArray())
				if (t.go._activeSelf && !t.go.destroyed) activationChanged(t.go, active);
		}

		static void runStarts()
		{
			for (int round = 0; round < 20; round++)
			{
				var pending = behaviours.Where(b => !b.started && !b.destroyed && b.isActiveAndEnabled).ToList();
				if (pending.Count == 0) return;
				foreach (MonoBehaviour b in pending)
					if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; call(b, "Start"); }
			}
		}

		static void each(Func<Hooks, Action> which)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (!mb.started || mb.destroyed || !mb._enabled || !mb.go.activeInHierarchy) continue;
				if (mb.hooks == null) mb.hooks = new Hooks { update = hook(mb, "Update"), fixedUpdate = hook(mb, "FixedUpdate"), lateUpdate = hook(mb, "LateUpdate") };
				Action a = which(mb.hooks);
				if (a == null) continue;
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
		}

		static void runInvokes()
		{
			foreach (Invocation inv in invokes.ToArray())
			{
				if (!invokes.Contains(inv)) continue;
				if (inv.owner.destroyed) { invokes.Remove(inv); continue; }
				if (Time.time + 1e-4f < inv.due) continue;
				if (inv.rate < 0) invokes.Remove(inv); else inv.due += Math.Max(inv.rate, 0.0001f);
				callByName(inv.owner, inv.method);
			}
		}

		internal static void onApplication(string method, object arg)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.isActiveAndEnabled) call(mb, method, arg);
		}
		#endregion

		#region coroutines
		internal static Coroutine startCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.go == null || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = mb, root = routine };
			c.stack.Push(routine);
			coroutines.Add(c);
			advance(c);
			return c;
		}

		// runs the coroutine until it yields something to wait for
		static void advance(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Debug.LogException(ex); c.stop(); return; }
				if (c.done) return;
				if (!moved)
				{
					c.stack.Pop();
					if (c.stack.Count == 0) c.stop();
					continue;
				}
				object y = top.Current;
				c.readyFrame = Time.frameCount + 1;
				if (y is CustomYieldInstruction ci) { c.custom = ci; return; }
				if (y is IEnumerator e) { c.stack.Push(e); continue; }
				if (y is Coroutine sub) { if (sub.done) continue; c.waitFor = sub; return; }
				if (y is WaitForSeconds w) { c.waitUntil = Time.time + w.seconds; return; }
				if (y is WaitForEndOfFrame) { c.endOfFrame = true; if (!endPhase) c.readyFrame = Time.frameCount; return; }
				return;
			}
		}

		static void runCoroutines(bool atEnd)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.endOfFrame != atEnd || Time.frameCount < c.readyFrame) continue;
				if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.stop(); continue; }
				if (Time.time + 1e-4f < c.waitUntil || (c.waitFor != null && !c.waitFor.done)) continue;
				if (c.custom != null)
				{
					bool wait;
					try { wait = c.custom.keepWaiting; } catch (Exception e) { Debug.LogException(e); c.stop(); continue; }
					if (wait) continue;
				}
				c.waitFor = null; c.custom = null; c.endOfFrame = false; c.waitUntil = 0;
				advance(c);
			}
		}
		#endregion

		#region destroy and scenes
		internal static void scheduleDestroy(Object obj, float t) => destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));

		internal static void destroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				destroyTree(go);
				go.transform._parent?.children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
				destroyComponent(c);
				c.go?.components.Remove(c);
			}
			else obj.destroyed = true;
		}

		static void destroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) destroyComponent(c);
			go.destroyed = true;
			foreach (Transform t in go.transform.children.ToArray()) if (!t.go.destroyed) destroyTree(t.go);
			objects.Remove(go);
		}

		static void destroyComponent(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				mb.StopAllCoroutines();
				mb.CancelInvoke();
				disable(mb);
				if (mb.awoken) call(mb, "OnDestroy");
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		// LoadScene inside a frame takes effect at the end of that frame; outside a frame (player start, tests) at once
		internal static void loadScene(string name)
		{
			// Unity completes a scene load in the next frame. Here, within a frame, the old scene
			// goes at the end of this frame's Step, after the end-of-frame coroutines and the
			// destroy queue.
			if (inFrame) pendingScene = name; else loadSceneNow(name);
		}

		static void loadSceneNow(string name)
		{
			foreach (GameObject go in objects.ToArray())
				if (go.transform._parent == null && !go.dontDestroy && !go.isAsset && !go.destroyed) destroyNow(go);
			sceneName = name;
			Time.timeSinceLevelLoad = 0;
			// A scene has no saved contents here. It is a new root object named after the scene,
			// holding the component class of the same name that Placeholders.findComponentType
			// returns; Unity instead loads the objects saved in the scene.
			Type t = Placeholders.findComponentType(name);
			GameObject root = new GameObject(name, true, true);
			if (t != null) root.AddComponent(t);
			else Debug.LogError("Scene '" + name + "' has no class of that name");
		}
		#endregion
	}

	public class Time
	{
		/// <summary>
		/// Every frame advances exactly this step, scaled by timeScale, so time runs the same way
		/// on each run; Unity's deltaTime is the measured duration of the previous frame.
		/// </summary>
		public const float step = 1f / 60f;
		public static float deltaTime { get; private set; } = step;
		public static float unscaledDeltaTime { get; private set; } = step;
		/// <summary>
		/// fixedDeltaTime starts at 1/60 s here, while Unity's default is 0.02 s.
		/// </summary>
		public static float fixedDeltaTime { get; set; } = step;
		static double clock, unscaledClock, levelClock;
		public static float time => (float)clock;
		public static float unscaledTime => (float)unscaledClock;
		public static float timeSinceLevelLoad { get { return (float)levelClock; } internal set { levelClock = value; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void beginFrame()
		{
			frameCount++;
			unscaledDeltaTime = step;
			deltaTime = step * timeScale;
			clock += (double)step * timeScale;
			unscaledClock += step;
			levelClock += (double)step * timeScale;
		}
		internal static void reset()
		{
			deltaTime = unscaledDeltaTime = fixedDeltaTime = step;
			clock = unscaledClock = levelClock = 0;
			timeScale = 1f;
			frameCount = 0;
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done, endOfFrame;
		internal int readyFrame;
		internal float waitUntil;
		internal Coroutine waitFor;
		internal CustomYieldInstruction custom;
		internal void stop() { done = true; Engine.coroutines.Remove(this); }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public void Reset() { }
	}
}
