// Stands in for Unity: Input (fed by Engine.PressKey/Click), Debug (to standard output), SceneManager, Resources, TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public class Input
	{
		internal static HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>(), releaseNext = new HashSet<KeyCode>();
		internal static bool pendingClick, pendingPress, pendingRelease;	// a click; a press held until a release
		static bool mouseDown, mouseHeld, mouseUp, mouseReleaseNext;

		// a press is down in the frame after it was asked for, up in the frame after that
		internal static void beginFrame()
		{
			up = releaseNext;
			held.ExceptWith(up);
			down = new HashSet<KeyCode>(pendingKeys);
			held.UnionWith(down);
			releaseNext = new HashSet<KeyCode>(down);
			pendingKeys.Clear();
			mouseUp = mouseReleaseNext || pendingRelease;
			if (mouseUp) mouseHeld = false;
			mouseDown = pendingClick || pendingPress;
			if (mouseDown) mouseHeld = true;
			mouseReleaseNext = pendingClick;
			pendingClick = pendingPress = pendingRelease = false;
		}
		internal static void endFrame() { down.Clear(); up.Clear(); mouseDown = mouseUp = false; }
		internal static void reset()
		{
			pendingKeys.Clear(); down.Clear(); held.Clear(); up.Clear(); releaseNext.Clear();
			pendingClick = pendingPress = pendingRelease = mouseDown = mouseHeld = mouseUp = mouseReleaseNext = false;
			mousePosition = Vector3.zero;
		}

		public static bool GetKeyDown(KeyCode key) => down.Contains(key) || (key == KeyCode.Mouse0 && mouseDown);
		public static bool GetKey(KeyCode key) => held.Contains(key) || (key == KeyCode.Mouse0 && mouseHeld);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key) || (key == KeyCode.Mouse0 && mouseUp);
		/// <summary>
		/// Buttons 1 and 2 always read false here, while Unity reports them.
		/// </summary>
		public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
		public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
		public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
		public static Vector3 mousePosition { get; internal set; }
		/// <summary>
		/// Always 0, and GetTouch gives a default Touch, unlike Unity, which reports the touches
		/// present.
		/// </summary>
		public static int touchCount => 0;
		public static Touch GetTouch(int index) => default;
		/// <summary>
		/// Both axis reads give 0 for any name, while Unity returns the axis value and throws for
		/// an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) => 0f;
		public static float GetAxisRaw(string axisName) => 0f;
		// the default input manager: Fire1 is mouse 0 or left ctrl, Fire2 (mouse 1) left alt
		public static bool GetButtonDown(string buttonName) => buttonName == "Fire1" ? GetKeyDown(KeyCode.Mouse0) || GetKeyDown(KeyCode.LeftControl) : buttonName == "Fire2" && GetKeyDown(KeyCode.LeftAlt);
		/// <summary>
		/// Names other than Fire1 and Fire2 give false here, where Unity throws, and Fire2 never
		/// checks mouse 1.
		/// </summary>
		public static bool GetButtonUp(string buttonName) => buttonName == "Fire1" ? GetKeyUp(KeyCode.Mouse0) || GetKeyUp(KeyCode.LeftControl) : buttonName == "Fire2" && GetKeyUp(KeyCode.LeftAlt);
	}

	public class Debug
	{
		/// <summary>
		/// Always true here, while in Unity it is true only in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild => true;
		static void write(string prefix, object message) => Console.Out.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		public static void Log(object message) => write("", message);
		/// <summary>
		/// The context object is ignored in every overload, while Unity uses it to point at the
		/// object the message concerns.
		/// </summary>
		public static void Log(object message, Object context) => write("", message);
		public static void LogWarning(object message) => write("Warning: ", message);
		public static void LogWarning(object message, Object context) => write("Warning: ", message);
		public static void LogError(object message) => write("Error: ", message);
		public static void LogError(object message, Object context) => write("Error: ", message);
		public static void LogException(Exception exception) => write("Exception: ", exception);
		public static void LogException(Exception exception, Object context) => write("Exception: ", exception);
		public static void LogFormat(string format, params object[] args) => write("", string.Format(format, args));
	}

	public class TextAsset : Object
	{
		readonly string m_text;
		public TextAsset() : this("") { }
		public TextAsset(string text) { m_text = text ?? ""; }
		public string text => m_text;
		public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(m_text);
		public override string ToString() => m_text;
	}

	// Resources/<path>.json|.txt beside the program gives a TextAsset; anything else a blank placeholder of the asked type
	public class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] exts = { ".json", ".txt" };

		static string file(string path) => exts.Select(e => Path.Combine(AppContext.BaseDirectory, "Resources", path + e)).FirstOrDefault(File.Exists);

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = path + "|" + type.FullName;
			if (cache.TryGetValue(key, out Object o) && o != null) return o;
			string f = type.IsAssignableFrom(typeof(TextAsset)) ? file(path) : null;
			string name = path.Substring(path.LastIndexOf('/') + 1);
			if (f != null) o = new TextAsset(File.ReadAllText(f)) { name = name };
			// the game's sound folders hold audio clips (untyped Load gives the asset's own type)
			else if (type == typeof(Object) && (path.StartsWith("Sounds/") || path.StartsWith("BGMs/"))) o = new AudioClip { name = name };
			else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				// a prefab: a blank GameObject that is not in the scene
				var go = new GameObject(name, true, true) { isAsset = true };
				Placeholders.types();
				if (SceneContent.prefab.TryGetValue(name, out Action<GameObject> content)) content(go);
				o = type == typeof(Object) || type == typeof(GameObject) ? go : (Object)go.GetComponent(type);
			}
			else
			{
				try { o = (Object)Activator.CreateInstance(type, true); o.name = name; }
				catch (Exception) { o = null; }
			}
			if (o != null) cache[key] = o;
			return o;
		}
		public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).OfType<T>().ToArray();
		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
		public static Object[] LoadAll(string path, Type type)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (!type.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(dir)) return new Object[0];
			return Directory.GetFiles(dir).Where(p => exts.Contains(Path.GetExtension(p))).OrderBy(p => p)
				.Select(p => Load(path.TrimEnd('/') + "/" + Path.GetFileNameWithoutExtension(p), type)).ToArray();
		}
		/// <summary>
		/// Both unload calls do nothing here, unlike Unity, which frees the assets.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
		public static void UnloadUnusedAssets() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		/// <summary>
		/// Even a default Scene reports loaded and valid here, unlike Unity, where a default Scene
		/// is not valid.
		/// </summary>
		public bool isLoaded => true;
		public bool IsValid() => true;
		public GameObject[] GetRootGameObjects() => Engine.objects.Where(g => g.transform.parent == null && !g.isAsset).ToArray();
	}

	public class SceneManager
	{
		public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
		// destroys every root object not kept by DontDestroyOnLoad, then makes a root `sceneName` with the component of that class
		public static void LoadScene(string sceneName) => Engine.loadScene(sceneName);
		/// <summary>
		/// The mode is ignored, so Additive replaces the scene as Single does, unlike Unity, which
		/// keeps the current scene's objects.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.loadScene(sceneName);
	}
}
