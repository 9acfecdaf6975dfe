// Stands in for the Unity player: plays the game's first scene, LoadingScene (or the scene named as an argument, as the
// editor plays the open scene), through the Unity stand-in's frame loop, and takes a user's commands, one a line, from
// standard input or from the file named as an argument (a NAME may be NAME#N, the N-th of that name, from 0):
//   wait SECONDS | click NAME | drag NAME X Y | hold NAME SECONDS | type NAME TEXT | slide NAME VALUE
//   | call TYPE METHOD [ARGS] | key KEYCODE | show | quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	static readonly Assembly game = typeof(MyScene).Assembly;

	public static int Main(string[] args)
	{
		// [COMMANDS_FILE] [SCENE], in either order: an argument naming a scene class is the scene
		string scene = args.FirstOrDefault(s => game.GetType(s) is Type t && typeof(MyScene).IsAssignableFrom(t)) ?? "LoadingScene";
		string file = args.FirstOrDefault(s => s != scene);
		TextReader input = file != null ? File.OpenText(file) : Console.In;
		// the game's server is the stand-in on this machine unless a setting says otherwise
		if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:5080");
		SceneManager.LoadScene(scene);
		Engine.Step();
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			try
			{
				if (!Run(line) || Application.isQuitting) break;
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + (e.InnerException ?? e).Message);
			}
		}
		Application.Quit();
		return 0;
	}

	// Runs one command; false ends the session.
	static bool Run(string line)
	{
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// an argument with spaces in quotes: call HeroInfoDialog didLeftClickFriend "Friend 0"
		string[] a = System.Text.RegularExpressions.Regex.Matches(line, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
		// the object named by the words before the last n
		Func<int, GameObject> named = n => Find(string.Join(" ", a.Skip(1).Take(a.Length - 1 - n)));
		switch (w[0])
		{
			case "wait":
				Engine.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "click":
				GameObject go = Engine.FindActive(line.Substring(6).Trim());
				if (go == null) Console.WriteLine("no active object named " + line.Substring(6).Trim());
				else { Engine.Click(go); Engine.Step(); }
				break;
			case "drag":
				Engine.Drag(named(2), new Vector3(Number(a[a.Length - 2]), Number(a[a.Length - 1])));
				break;
			case "hold":
				Engine.Hold(named(1), Number(a[a.Length - 1]));
				break;
			case "type":
				// the field clicked, its text set as typing sets it (onValueChanged), then the edit ended (onEndEdit)
				InputField field = Find(a[1]).GetComponent<InputField>();
				Engine.Click(field.gameObject);
				Engine.Step();
				// Unlike typing in the Unity player, the whole text lands at once, so
				// onValueChanged fires once rather than once per character.
				field.text = string.Join(" ", a.Skip(2));
				field.onEndEdit.Invoke(field.text);
				Engine.Step();
				break;
			case "slide":
				// Setting value fires onValueChanged once, whereas a handle dragged in the Unity
				// player fires it at each change of value.
				named(1).GetComponent<Slider>().value = Number(a[a.Length - 1]);
				Engine.Step();
				break;
			case "call":
				Call(a[1], a[2], a.Skip(3).ToArray());
				Engine.Step();
				break;
			case "key":
				Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
				Engine.Step();
				break;
			case "show":
				Show();
				break;
			case "quit":
				Application.Quit();
				return false;
			default:
				Console.WriteLine("unknown command: " + w[0]);
				break;
		}
		return true;
	}

	static GameObject Find(string name) => Engine.FindActive(name) ?? throw new Exception("no active object named " + name);

	static float Number(string s) => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);

	// What a button wired in a scene does: the public method of the live component of that class.
	static void Call(string typeName, string methodName, string[] args)
	{
		Type type = game.GetType(typeName) ?? throw new Exception("no class " + typeName);
		// a component of that very class before one of a subclass (ItemListDialog, not ItemMakerDialog; DrawBoardDialog, not
		// DrawTshirtDialog), one on the screen before one in a hidden dialog
		Component target = Live(type).OrderBy(c => c.GetType() != type).ThenBy(c => InHiddenDialog(c.transform)).FirstOrDefault() ?? throw new Exception("no live " + typeName);
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
			.Where(m => m.Name == methodName && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
			.OrderBy(m => m.GetParameters().Length).FirstOrDefault() ?? throw new Exception("no method " + typeName + "." + methodName);
		ParameterInfo[] ps = method.GetParameters();
		object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		object result = method.Invoke(method.IsStatic ? null : target, values);
		if (method.ReturnType != typeof(void) && !(result is System.Collections.IEnumerator)) Console.WriteLine("= " + result);
	}

	static object Convert(string s, Type t)
	{
		if (t.IsEnum) return Enum.Parse(t, s, true);
		// a colour as a colour picker gives it: R,G,B from 0 to 1
		if (t == typeof(Color))
		{
			float[] v = s.Split(',').Select(Number).ToArray();
			return new Color(v[0], v[1], v[2]);
		}
		// a block's handler wired in the scene gets the block: the active object of that name
		if (t == typeof(Transform) || t == typeof(GameObject))
		{
			GameObject go = Find(s);
			return t == typeof(Transform) ? go.transform : go;
		}
		return System.Convert.ChangeType(s, t, System.Globalization.CultureInfo.InvariantCulture);
	}

	static IEnumerable<Component> Live(Type type)
	{
		return Engine.ActiveObjects().SelectMany(go => go.GetComponents<Component>()).Where(c => type.IsInstanceOfType(c));
	}

	// What the screen shows: the active scene, the open dialogs, the text of each active Text and TextMesh, the sprite of what
	// can be clicked.
	static void Show()
	{
		Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
		foreach (MyDialog dlg in Live(typeof(MyDialog)).Cast<MyDialog>().Where(d => d.isVisible()))
			Console.WriteLine("dialog: " + dlg.name + " (" + dlg.GetType().Name + ")");
		foreach (Text text in Live(typeof(Text)).Cast<Text>().Where(t => !string.IsNullOrEmpty(t.text) && !InHiddenDialog(t.transform)))
			Console.WriteLine("text: " + Path(text.transform) + ": " + text.text.Replace("\n", " / "));
		foreach (Slider s in Live(typeof(Slider)).Cast<Slider>().Where(s => !InHiddenDialog(s.transform)))
			Console.WriteLine("slider: " + Path(s.transform) + ": " + s.value);
		foreach (Toggle t in Live(typeof(Toggle)).Cast<Toggle>().Where(t => !InHiddenDialog(t.transform)))
			Console.WriteLine("toggle: " + Path(t.transform) + ": " + (t.isOn ? "on" : "off"));
		foreach (TextMesh tm in Live(typeof(TextMesh)).Cast<TextMesh>().Where(t => !string.IsNullOrEmpty(t.text)))
			Console.WriteLine("text: " + Path(tm.transform) + ": " + tm.text.Replace("\n", " / "));
		// what a user can click that shows a picture (a Button, a world object taking the click): the sprite's name
		foreach (GameObject go in Engine.ActiveObjects().Where(g => g.GetComponents<Component>().Any(c => c is Button || Engine.IsWorld(c)) && !InHiddenDialog(g.transform)))
		{
			Sprite sprite = go.GetComponentsInChildren<Component>().Select(c => (c as Image)?.sprite ?? (c as SpriteRenderer)?.sprite).FirstOrDefault(sp => sp != null && !string.IsNullOrEmpty(sp.name));
			if (sprite != null) Console.WriteLine("sprite: " + Path(go.transform) + ": " + sprite.name);
		}
	}

	// a hidden dialog stays active, shrunk to nothing
	static bool InHiddenDialog(Transform t)
	{
		// walk up by hand: GetComponentInParent would give a placeholder a new MyDialog
		for (; t != null; t = t.parent)
			foreach (MyDialog dlg in t.GetComponents<MyDialog>())
				return !dlg.isVisible();
		return false;
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : t.parent.name + "/" + t.name;
	}
}
