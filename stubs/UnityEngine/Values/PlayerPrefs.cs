// Stands in for Unity: UnityEngine.PlayerPrefs, kept in <persistentDataPath>/playerprefs.json (written at each change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static readonly JsonSerializerOptions opts = new JsonSerializerOptions { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
		static Store store;
		static string loadedFrom;

		static string filePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		// re-read the file when the data folder changed (tests point GAME_DATA_DIR elsewhere)
		static Store prefs { get { if (store == null || loadedFrom != filePath) Reload(); return store; } }

		public static void Reload()
		{
			loadedFrom = filePath;
			store = null;
			// A missing file, or one whose JSON does not parse, leaves empty prefs, and the next
			// Set or Save then overwrites that file.
			try { if (File.Exists(loadedFrom)) store = JsonSerializer.Deserialize<Store>(File.ReadAllText(loadedFrom), opts); }
			catch (JsonException e) { System.Console.Error.WriteLine("PlayerPrefs: unreadable " + loadedFrom + ": " + e.Message); }
			if (store == null) store = new Store();
		}

		public static void Save()
		{
			Store s = prefs;
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(s, opts));
		}

		static Store forSet(string key) { Store s = prefs; s.ints.Remove(key); s.floats.Remove(key); s.strings.Remove(key); return s; }

		public static void SetInt(string key, int value) { forSet(key).ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { forSet(key).floats[key] = value; Save(); }
		public static void SetString(string key, string value) { forSet(key).strings[key] = value ?? ""; Save(); }

		public static int GetInt(string key, int defaultValue = 0) => prefs.ints.TryGetValue(key, out int v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => prefs.floats.TryGetValue(key, out float v) ? v : defaultValue;
		// like Unity's native side, a null default comes back as an empty string
		public static string GetString(string key, string defaultValue = "") => prefs.strings.TryGetValue(key, out string v) ? v : defaultValue ?? "";

		public static bool HasKey(string key) { Store s = prefs; return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { forSet(key); Save(); }
		public static void DeleteAll() { store = new Store(); loadedFrom = filePath; Save(); }
	}
}
