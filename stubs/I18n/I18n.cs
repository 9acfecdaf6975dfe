// Stands in for the Mgl I18n plug-in: the locales the game names, the current locale (kept), and text look-up.
// A text comes from the locale file Resources "Locales/<locale>" (a JSON object: key -> text) where one exists,
// else it is the key itself; format arguments are applied with string.Format.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Mgl
{
	public class I18n
	{
		static readonly string[] locales = { "en", "zh-TW", "zh-CN" };
		static string locale = locales[0];
		static Dictionary<string, string> texts;
		static readonly I18n instance = new I18n();

		public static I18n Instance { get { return instance; } }

		public static string[] GetLocaleArray() { return (string[])locales.Clone(); }

		public static string GetLocale() { return locale; }

		// no locale: the first one (en)
		public static void SetLocale(string newLocale = null) {
			locale = string.IsNullOrEmpty(newLocale) ? locales[0] : newLocale;
			texts = null;
		}

		public string __(string key, params object[] args) {
			if (texts == null) texts = load(locale);
			string text;
			if (key == null || !texts.TryGetValue(key, out text)) text = key;
			return args != null && args.Length > 0 && text != null ? string.Format(text, args) : text;
		}

		static Dictionary<string, string> load(string loc) {
			TextAsset file = Resources.Load<TextAsset>("Locales/" + loc);
			if (file == null || string.IsNullOrEmpty(file.text)) return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
		}
	}
}
