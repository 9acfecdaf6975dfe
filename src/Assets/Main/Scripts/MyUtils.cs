/*
 * Static helpers for a Unity game, grouped by region: logging, texts per locale, random numbers,
 * dates, files, loading from Resources, building and editing UI and world objects, layout math and
 * timed effects. Most object helpers look for one component after another in a fixed order and act
 * on the first one found. That order is TextMesh before Text, SpriteRenderer before Image or
 * Graphic, and Renderer before Canvas; when none is there, they do nothing. State is shared
 * through static fields: a sprite-sheet cache, a list of debug markers, the downloaded locale
 * texts, the original scales of popping labels, and one lazily created Runner object that hosts
 * every timed effect, download and delayed call. initLocale has to run before getString can return
 * downloaded texts, and MyUtilsExtensions forwards a subset of the helpers as extension methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

// The game's common helpers: texts (I18n), random numbers, dates, files, sprites and UI objects, layout, delayed calls.
public static class MyUtils {
	/// <summary>
	/// A callback with no arguments and no result, used for button clicks, downloads and delayed
	/// calls.
	/// </summary>
	public delegate void MyCallback();

	/// <summary>
	/// HH is the 24-hour clock; every format and parse below uses the invariant culture, so the
	/// same string comes out whatever the device's language.
	/// </summary>
	private const string TIMESTAMP_FORMAT = "yyyy-MM-dd HH:mm:ss";
	private const string DATE_FORMAT = "yyyy-MM-dd";
	/// <summary>
	/// The directory constants are paths under a Resources folder, joined with a name without
	/// extension as Resources.Load expects.
	/// </summary>
	private const string SPRITE_DIR = "Sprites/";
	private const string DEFAULT_SPRITE_SHEET = "main_atlas";
	private const string PREFAB_DIR = "Prefabs/";
	private const string EFFECTS_PACK_DIR = "Prefabs/EffectsPack/";
	private const string MATERIAL_DIR = "Materials/";
	private const string ANIMATOR_DIR = "Animations/";
	private const string FONT_NAME = "Fonts/default";

	/// <summary>
	/// Sprites of each sheet, loaded once by getSpriteFromSheet and kept for the rest of the run,
	/// keyed by sheet name; an empty result is cached too, so a missing sheet is not searched
	/// again.
	/// </summary>
	private static Dictionary<string, Sprite[]> spriteSheets = new Dictionary<string, Sprite[]>();
	/// <summary>
	/// Markers made by createCheckPoint, destroyed together by clearAllTempObjects.
	/// </summary>
	private static List<GameObject> tempObjects = new List<GameObject>();

	#region log
	public static void log(string str) {
		Debug.Log(str);
	}

	public static void logWarning(string str) {
		Debug.LogWarning(str);
	}

	public static void logError(string str) {
		Debug.LogError(str);
	}

	/// <summary>
	/// Puts a trailing comma after every pair: {a: 1, b: 2} logs as "{ a: 1, b: 2, }" and an empty
	/// dictionary as "{ }".
	/// </summary>
	public static void logDictionary<K, V>(Dictionary<K, V> dic) {
		StringBuilder sb = new StringBuilder("{");
		foreach (KeyValuePair<K, V> pair in dic) {
			sb.Append(" " + pair.Key + ": " + pair.Value + ",");
		}
		log(sb.Append(" }").ToString());
	}
	#endregion

	#region i18n
	/// <summary>
	/// Set only when a downloaded language file was read; getString compares it with the I18n
	/// locale before using customTexts.
	/// </summary>
	private static string customLocale;
	private static Dictionary<string, string> customTexts;

	// the locale the player chose (null: the system language); a language downloaded into Language.getDirPath()
	// is read from its file (a JSON object key -> text)
	public static void initLocale(string langCode) {
		// Null or empty falls back to the device language as mapped by getSystemLocale.
		if (string.IsNullOrEmpty(langCode)) {
			langCode = getSystemLocale();
		}
		// Cleared first, so a language without a readable file leaves no texts of the previous
		// language behind.
		customLocale = null;
		customTexts = null;
		// Default languages come from Mgl.I18n itself; any other one needs its file, and readFile
		// gives null when the file is missing.
		string content = Language.isDefault(langCode) ? null : readFile(Language.getFilePath(langCode));
		if (content != null) {
			JsonData json = JsonMapper.ToObject(content);
			customTexts = new Dictionary<string, string>();
			foreach (string key in json.Keys) {
				// The explicit cast turns each JSON value into a string; the keys are the same
				// ones getString is asked for.
				customTexts[key] = (string)json[key];
			}
			customLocale = langCode;
		} else if (!Language.isDefault(langCode)) {
			// A language that is neither default nor downloaded falls back to the first locale in
			// I18n's list.
			langCode = Mgl.I18n.GetLocaleArray()[0];
		}
		Mgl.I18n.SetLocale(langCode);
	}

	private static string getSystemLocale() {
		// Only the Chinese variants are told apart; every other system language maps to English.
		switch (Application.systemLanguage) {
		case SystemLanguage.ChineseTraditional:
			return "zh-TW";
		case SystemLanguage.ChineseSimplified:
		case SystemLanguage.Chinese:
			return "zh-CN";
		default:
			return "en";
		}
	}

	// the text of the key in the current locale, {0}, {1}... filled with args
	public static string getString(string key, params object[] args) {
		string text;
		// The downloaded text is used only while its locale is still the active one. A null key
		// skips the lookup, which TryGetValue would reject with an exception, and a key missing
		// from the file falls through to I18n.
		if (customTexts == null || customLocale != Mgl.I18n.GetLocale() || key == null || !customTexts.TryGetValue(key, out text)) {
			text = Mgl.I18n.Instance.__(key);
		}
		// Without args the text is returned as it is, so a text containing braces is only passed
		// to string.Format when args are given.
		if (args != null && args.Length > 0) {
			text = string.Format(text, args);
		}
		return text;
	}
	#endregion

	#region random
	// true with a chance of percent %
	public static bool chance(int percent) {
		// randomInt(100) gives 0..99, so chance(30) is true for 30 of the 100 values, chance(0) is
		// never true and chance(100) always is.
		return randomInt(100) < percent;
	}

	// 0 .. max-1
	public static int randomInt(int max) {
		// The int overload of Random.Range leaves out max.
		return UnityEngine.Random.Range(0, max);
	}

	// min .. max (both included)
	public static int randomIntWithin(int min, int max) {
		// max + 1 turns the exclusive upper bound into an inclusive one: randomIntWithin(1, 6) is
		// a die roll.
		return UnityEngine.Random.Range(min, max + 1);
	}

	public static float random(float max) {
		// The float overloads of Random.Range can return max itself, unlike the int one.
		return UnityEngine.Random.Range(0f, max);
	}

	public static float randomWithin(float min, float max) {
		return UnityEngine.Random.Range(min, max);
	}

	public static void shuffle<T>(List<T> list) {
		// Walks from the end, swapping each item with one at or before it (j in 0..i); a list of 0
		// or 1 items is left as it is. For 3 items, i=2 picks j in 0..2, then i=1 picks j in 0..1.
		for (int i = list.Count - 1; i > 0; i--) {
			int j = randomInt(i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static List<K> getKeyList<K, V>(Dictionary<K, V> dic) {
		// A copy of the keys, so the dictionary can be changed while the list is in use.
		return new List<K>(dic.Keys);
	}
	#endregion

	#region time
	public static DateTime getNowDate() {
		// Local time, so stored timestamps are in the device's time zone.
		return DateTime.Now;
	}

	public static string getNow(string format = TIMESTAMP_FORMAT) {
		return getTimestamp(getNowDate(), format);
	}

	public static string getTimestamp(DateTime date, string format = TIMESTAMP_FORMAT) {
		return date.ToString(format, CultureInfo.InvariantCulture);
	}

	public static DateTime parseTimestamp(string str, string format = TIMESTAMP_FORMAT) {
		// ParseExact needs the string to match the format exactly and throws a FormatException
		// otherwise.
		return DateTime.ParseExact(str, format, CultureInfo.InvariantCulture);
	}

	public static string getTimestampDate(DateTime date) {
		return getTimestamp(date, DATE_FORMAT);
	}

	public static DateTime parseTimestampDate(string str) {
		return parseTimestamp(str, DATE_FORMAT);
	}

	// seconds from 'from' to 'to'
	public static int getDiffSeconds(DateTime from, DateTime to) {
		// The cast drops the fraction toward zero: 1.9 seconds gives 1, and a 'to' before 'from'
		// gives a negative count.
		return (int)(to - from).TotalSeconds;
	}

	public static int getElapsedSeconds(DateTime date) {
		return getDiffSeconds(date, getNowDate());
	}

	public static double getElapsedMilliSeconds(DateTime date) {
		return (getNowDate() - date).TotalMilliseconds;
	}

	// 3725 -> "1h 2m 5s" (no seconds when bShowSeconds is false, unless under a minute)
	public static string getTimeStringShort(int seconds, bool bShowSeconds = true) {
		// Negative input is shown as 0s.
		if (seconds < 0) {
			seconds = 0;
		}
		// d, h, m and s split the total: 90061 gives 1, 1, 1, 1.
		int d = seconds / 86400;
		int h = seconds % 86400 / 3600;
		int m = seconds % 3600 / 60;
		int s = seconds % 60;
		List<string> parts = new List<string>();
		if (d > 0) {
			parts.Add(d + "d");
		}
		if (h > 0) {
			parts.Add(h + "h");
		}
		// Minutes are dropped once there are days, so 90061 shows as "1d 1h".
		if (m > 0 && d == 0) {
			parts.Add(m + "m");
		}
		// Seconds appear only under an hour, or when nothing else was added. So 3725 gives "1h
		// 2m", and 125 gives "2m 5s" (or "2m" without bShowSeconds). Without bShowSeconds, 0 gives
		// "0s" and 45 gives "45s".
		if ((bShowSeconds && d == 0 && h == 0) || parts.Count == 0) {
			parts.Add(s + "s");
		}
		return string.Join(" ", parts.ToArray());
	}

	// seconds of the day -> "08:30" / "08:30:15", with " AM"/" PM" on a 12-hour clock
	public static string getClockTimeString(int seconds, bool bShowSeconds, bool b12Hour) {
		// Wraps any count into one day, negatives too: -60 becomes 86340, that is 23:59.
		seconds = (seconds % 86400 + 86400) % 86400;
		int h = seconds / 3600;
		int m = seconds % 3600 / 60;
		int s = seconds % 60;
		string suffix = string.Empty;
		if (b12Hour) {
			// Hours 0..11 are AM; h % 12 then maps both 0 and 12 to 12, so 45015 seconds
			// (12:30:15) shows as "12:30 PM" and 0 as "12:00 AM".
			suffix = (h < 12) ? " AM" : " PM";
			h = h % 12;
			if (h == 0) {
				h = 12;
			}
		}
		// Hours and minutes always have two digits, also on the 12-hour clock: "08:30 AM".
		string str = h.ToString("00") + ":" + m.ToString("00");
		if (bShowSeconds) {
			str += ":" + s.ToString("00");
		}
		return str + suffix;
	}
	#endregion

	#region string
	// per-mille value -> "12.5%"
	public static string getPercentageValueStr(int value, int decimals = 1) {
		// value is in tenths of a percent: 125 gives "12.5%" and 1000 gives "100.0%".
		return (value / 10f).ToString("F" + decimals, CultureInfo.InvariantCulture) + "%";
	}

	public static string getRomanNumberString(int number) {
		// Greedy from the largest value down, with the subtractive pairs (900, 400, 90...) as
		// steps of their own: 1994 takes M, CM, XC, IV to give "MCMXCIV". Zero or a negative
		// number gives an empty string.
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < values.Length; i++) {
			while (number >= values[i]) {
				number -= values[i];
				sb.Append(numerals[i]);
			}
		}
		return sb.ToString();
	}

	public static string removeCRLF(string str) {
		return str.Replace("\r", string.Empty).Replace("\n", string.Empty);
	}

	// "RRGGBBAA"
	public static string Color2Hex(Color color) {
		// The implicit conversion to Color32 turns each 0..1 channel into a byte, so opaque red
		// gives "FF0000FF".
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
	}

	// "RRGGBB" or "RRGGBBAA", with or without '#'
	public static Color Hex2Color(string hex) {
		// Without '#' the string is read from its first character, each pair of hex digits being
		// one channel.
		hex = hex.TrimStart('#');
		byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
		// Without an alpha pair the colour is opaque.
		byte a = (hex.Length >= 8) ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;
		return new Color32(r, g, b, a);
	}
	#endregion

	#region device
	public static string getCurrVersion() {
		return Application.version;
	}

	public static bool isAndroid() {
		return Application.platform == RuntimePlatform.Android;
	}

	public static bool isIOS() {
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}

	public static bool isNetworkAvailable() {
		return Application.internetReachability != NetworkReachability.NotReachable;
	}

	public static void openURL(string url) {
		Application.OpenURL(url);
	}
	#endregion

	#region file
	public static string readFile(string path) {
		// null for a missing file; initLocale and loadPNG2Sprite check for it.
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static void writeFile(string path, string content) {
		// Creates any missing directories first, so writing into a new folder works; an existing
		// file is overwritten.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllText(path, content);
	}

	public static byte[] readBinaryFile(string path) {
		return File.Exists(path) ? File.ReadAllBytes(path) : null;
	}

	public static void writeBinaryFile(string path, byte[] bytes) {
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.WriteAllBytes(path, bytes);
	}

	public static void deleteFile(string path) {
		if (File.Exists(path)) {
			File.Delete(path);
		}
	}

	public static void deleteDir(string path) {
		if (Directory.Exists(path)) {
			// true removes everything inside the directory as well.
			Directory.Delete(path, true);
		}
	}

	public static long getFileSize(string path) {
		// A missing file counts as 0 bytes.
		return File.Exists(path) ? new FileInfo(path).Length : 0;
	}
	#endregion

	#region resources
	// a sprite of a sprite sheet under Resources/Sprites (the main sheet when none is named), else a single sprite file
	public static Sprite getSpriteFromSheet(string spriteName, string sheetName = null) {
		if (sheetName == null) {
			sheetName = DEFAULT_SPRITE_SHEET;
		}
		Sprite[] sprites;
		// The first request for a sheet loads all of its sprites and caches the array.
		if (!spriteSheets.TryGetValue(sheetName, out sprites)) {
			sprites = Resources.LoadAll<Sprite>(SPRITE_DIR + sheetName);
			spriteSheets[sheetName] = sprites;
		}
		// The first sprite with a matching name wins.
		foreach (Sprite sp in sprites) {
			if (sp.name == spriteName) {
				return sp;
			}
		}
		// When the sheet has no such sprite, the name is tried as a sprite file of its own
		// directly under Sprites/; the result is null if that fails too.
		return Resources.Load<Sprite>(SPRITE_DIR + spriteName);
	}

	public static GameObject getPrefab(string name, bool bFromEffectsPackDir = false) {
		// Particle effects live in their own directory; everything else comes from Prefabs/.
		return Resources.Load<GameObject>((bFromEffectsPackDir ? EFFECTS_PACK_DIR : PREFAB_DIR) + name);
	}

	public static Sprite loadPNG2Sprite(string path) {
		byte[] bytes = readBinaryFile(path);
		if (bytes == null) {
			return null;
		}
		// The 2x2 size is a placeholder: LoadImage replaces it with the image's own size.
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(bytes);
		// 100 pixels per world unit, with the pivot in the middle as set by loadTexture2Sprite.
		return loadTexture2Sprite(tex, 100);
	}

	public static Sprite loadTexture2Sprite(Texture2D tex, float pixelsPerUnit) {
		// The whole texture becomes the sprite, with its pivot at the centre.
		return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
	}

	public static Texture2D readTextureFromSprite(Sprite sprite) {
		Rect rc = sprite.rect;
		// Copies only the sprite's rect, so a sprite cut from an atlas gives a texture of just
		// that sprite; GetPixels needs the source texture to be readable.
		Texture2D tex = new Texture2D((int)rc.width, (int)rc.height);
		tex.SetPixels(sprite.texture.GetPixels((int)rc.x, (int)rc.y, (int)rc.width, (int)rc.height));
		tex.Apply();
		return tex;
	}

	public static Texture2D createNewTexture(Vector2 size, Color? color = null) {
		Texture2D tex = new Texture2D((int)size.x, (int)size.y);
		Color[] pixels = new Color[tex.width * tex.height];
		// Every pixel gets the same colour, MyColor.transparent when none is given.
		Color c = color ?? MyColor.transparent;
		for (int i = 0; i < pixels.Length; i++) {
			pixels[i] = c;
		}
		tex.SetPixels(pixels);
		tex.Apply();
		return tex;
	}

	public static Texture2D resizeTexture(Texture2D src, int width, int height) {
		Texture2D tex = new Texture2D(width, height);
		Color[] pixels = new Color[width * height];
		for (int y = 0; y < height; y++) {
			for (int x = 0; x < width; x++) {
				// Nearest-neighbour sampling with integer division: shrinking a 4-wide texture to
				// 2 takes source columns 0 and 2.
				pixels[y * width + x] = src.GetPixel(x * src.width / width, y * src.height / height);
			}
		}
		tex.SetPixels(pixels);
		tex.Apply();
		return tex;
	}

	// downloads an image into the object's Image / SpriteRenderer
	public static void getWebImage(string url, GameObject imgObj, MyCallback onSuccess, MyCallback onFail) {
		// Returns at once; the callbacks run later, from a coroutine on the shared runner.
		getRunner().StartCoroutine(getWebImageRoutine(url, imgObj, onSuccess, onFail));
	}

	private static IEnumerator getWebImageRoutine(string url, GameObject imgObj, MyCallback onSuccess, MyCallback onFail) {
		UnityWebRequest req = UnityWebRequest.Get(url);
		yield return req.SendWebRequest();
		// On any failure only onFail runs, and no sprite is changed.
		if (req.result != UnityWebRequest.Result.Success) {
			if (onFail != null) {
				onFail();
			}
			yield break;
		}
		Texture2D tex = new Texture2D(2, 2);
		tex.LoadImage(req.downloadHandler.data);
		// A null imgObj still downloads and calls onSuccess.
		if (imgObj != null) {
			// changeSprite picks the Image or SpriteRenderer, or adds a SpriteRenderer to a world
			// object that has neither.
			changeSprite(imgObj, loadTexture2Sprite(tex, 100));
		}
		if (onSuccess != null) {
			onSuccess();
		}
	}
	#endregion

	#region creating objects
	public static GameObject createImageGameObject(Sprite sprite) {
		GameObject go = new GameObject(sprite != null ? sprite.name : "Image");
		go.AddComponent<RectTransform>();
		Image img = go.AddComponent<Image>();
		img.sprite = sprite;
		// SetNativeSize sizes the rect to the sprite's pixels; a null sprite keeps the default
		// rect size.
		if (sprite != null) {
			img.SetNativeSize();
		}
		return go;
	}

	public static GameObject createImageGameObject(string spriteName, string sheetName = null) {
		return createImageGameObject(getSpriteFromSheet(spriteName, sheetName));
	}

	public static GameObject createSpriteGameObject(Sprite sprite) {
		GameObject go = new GameObject(sprite != null ? sprite.name : "Sprite");
		go.AddComponent<SpriteRenderer>().sprite = sprite;
		return go;
	}

	public static GameObject createSpriteGameObject(string spriteName, string sheetName = null) {
		return createSpriteGameObject(getSpriteFromSheet(spriteName, sheetName));
	}

	public static GameObject createTextGameObject(string text, Color color, int fontSize = 24, TextAnchor anchor = TextAnchor.MiddleLeft) {
		GameObject go = new GameObject("Text");
		go.AddComponent<RectTransform>();
		Text txt = go.AddComponent<Text>();
		// Every label gets the font at Fonts/default under Resources.
		txt.font = Resources.Load<Font>(FONT_NAME);
		txt.text = text;
		txt.color = color;
		txt.fontSize = fontSize;
		txt.alignment = anchor;
		return go;
	}

	public static GameObject createUITextObject(string text, Color color, int fontSize = 24) {
		return createTextGameObject(text, color, fontSize, TextAnchor.MiddleCenter);
	}

	// a world-space text (TextMesh) at pos
	public static GameObject createTextMeshGameObject(string text, Vector2 pos, Color color, int fontSize, float characterSize = 0.1f) {
		GameObject go = new GameObject("TextMesh");
		// The position is in world space, not inside a canvas.
		go.transform.position = pos;
		go.AddComponent<MeshRenderer>();
		TextMesh tm = go.AddComponent<TextMesh>();
		tm.text = text;
		tm.color = color;
		tm.fontSize = fontSize;
		tm.characterSize = characterSize;
		tm.anchor = TextAnchor.MiddleCenter;
		return go;
	}

	// a panel with an icon on the left and a text on its right, height high
	public static GameObject createImageTextPanel(string name, float height, Sprite sprite, string text, Color? textColor = null) {
		GameObject panel = new GameObject(name);
		// The panel is 4 heights wide, split into an icon square and a label 3 heights wide. With
		// height 40 the panel is 160x40, centred on 0, so it spans -80..80.
		panel.AddComponent<RectTransform>().sizeDelta = new Vector2(height * 4, height);
		GameObject icon = createImageGameObject(sprite);
		icon.name = "Image";
		icon.transform.SetParent(panel.transform, false);
		icon.GetComponent<RectTransform>().sizeDelta = new Vector2(height, height);
		// Centred at -1.5 heights, the icon covers the panel's leftmost height: -80..-40 for
		// height 40.
		icon.transform.localPosition = new Vector2(-height * 1.5f, 0);
		// The font size is 80 % of the height, 32 for height 40; MyColor.textColor is used when no
		// colour is given.
		GameObject lbl = createTextGameObject(text, textColor ?? MyColor.textColor, (int)(height * 0.8f), TextAnchor.MiddleLeft);
		lbl.transform.SetParent(panel.transform, false);
		lbl.GetComponent<RectTransform>().sizeDelta = new Vector2(height * 3, height);
		// A label 3 heights wide centred at 0.5 heights covers the rest, -40..80 for height 40, so
		// icon and label tile the panel exactly.
		lbl.transform.localPosition = new Vector2(height * 0.5f, 0);
		return panel;
	}

	public static GameObject createUIPanel(Color color, Transform parent = null) {
		GameObject go = new GameObject("Panel");
		go.AddComponent<RectTransform>();
		go.AddComponent<Image>().color = color;
		if (parent != null) {
			// false keeps the panel's local values instead of its world position.
			go.transform.SetParent(parent, false);
		}
		return go;
	}

	// a panel of rc's size (bottom-left pivot) under the canvas: a coloured cover for fades
	public static GameObject createUIColorfulPanel(Rect rc, GameObject canvas) {
		// White, so any tint can be set or faded later with setColor or fadeColor.
		GameObject go = createUIPanel(Color.white, canvas.transform);
		RectTransform rt = go.GetComponent<RectTransform>();
		// A bottom-left pivot makes the anchored position the panel's bottom-left corner.
		rt.pivot = Vector2.zero;
		rt.sizeDelta = rc.size;
		return go;
	}

	public static GameObject createParticleEffectGameObject(string prefabName, Vector2 pos, Transform parent) {
		GameObject prefab = getPrefab(prefabName, true);
		// A missing prefab gives null instead of an exception.
		if (prefab == null) {
			return null;
		}
		GameObject go = UnityEngine.Object.Instantiate(prefab, parent);
		// Instantiated under parent, then moved to pos in world space.
		go.transform.position = pos;
		return go;
	}

	// a marker at pos, for checking positions while developing (removed by clearAllTempObjects)
	public static void createCheckPoint(Vector2 pos) {
		// Uses the check_point sprite of the main sheet.
		GameObject go = createSpriteGameObject("check_point");
		go.transform.position = pos;
		tempObjects.Add(go);
	}

	public static void clearAllTempObjects() {
		foreach (GameObject go in tempObjects) {
			// Objects already destroyed elsewhere compare equal to null and are skipped.
			if (go != null) {
				UnityEngine.Object.Destroy(go);
			}
		}
		tempObjects.Clear();
	}
	#endregion

	#region children
	public static GameObject getChild(GameObject go, string name) {
		// Find matches a direct child by name, or a deeper descendant by a path with '/'; null
		// when nothing matches.
		Transform t = go.transform.Find(name);
		return (t != null) ? t.gameObject : null;
	}

	public static void removeAllChildren(GameObject go) {
		// Destroy only takes effect at the end of the frame, so iterating while destroying works.
		// DetachChildren then empties the list at once, so code later in the same frame sees no
		// children and a childCount of 0.
		foreach (Transform child in go.transform) {
			UnityEngine.Object.Destroy(child.gameObject);
		}
		go.transform.DetachChildren();
	}

	public static void removeAllChildren(Component c) {
		removeAllChildren(c.gameObject);
	}

	public static bool removeChild(GameObject go, string name) {
		Transform t = go.transform.Find(name);
		if (t == null) {
			return false;
		}
		// Unparenting first has the same purpose: the child leaves go at once, though it is
		// destroyed only at the end of the frame.
		t.SetParent(null);
		UnityEngine.Object.Destroy(t.gameObject);
		return true;
	}

	public static void hideAllChildren(GameObject go) {
		// Only direct children are switched off; their own children stay active but are hidden
		// with them.
		foreach (Transform child in go.transform) {
			child.gameObject.SetActive(false);
		}
	}
	#endregion

	#region text and sprite
	// the text of its TextMesh, else of its (UI) Text
	public static void changeText(GameObject go, string text) {
		TextMesh tm;
		// TextMesh wins when both are present; an object with neither is left as it is.
		if (go.TryGetComponent(out tm)) {
			tm.text = text;
			return;
		}
		Text txt = go.GetComponent<Text>();
		if (txt != null) {
			txt.text = text;
		}
	}

	public static void changeText(Component c, string text) {
		changeText(c.gameObject, text);
	}

	public static void changeTextWithKey(GameObject go, string key) {
		changeText(go, getString(key));
	}

	public static void changeTextWithKey(Component c, string key) {
		changeText(c.gameObject, getString(key));
	}

	public static void changeChildText(GameObject go, string text, string childName) {
		// Nothing happens when the child is missing.
		Transform child = go.transform.Find(childName);
		if (child != null) {
			changeText(child.gameObject, text);
		}
	}

	public static string getTextFromComponent(Component c) {
		TextMesh tm;
		if (c.TryGetComponent(out tm)) {
			return tm.text;
		}
		Text txt = c.GetComponent<Text>();
		// null when the object has no text component at all.
		return (txt != null) ? txt.text : null;
	}

	public static void setTextColor(GameObject go, Color color) {
		TextMesh tm;
		if (go.TryGetComponent(out tm)) {
			tm.color = color;
			return;
		}
		Text txt = go.GetComponent<Text>();
		if (txt != null) {
			txt.color = color;
		}
	}

	// a pop of the label's scale when its value changes
	public static void animateText(GameObject go) {
		// The scale peaks at 1.3 times its size halfway through 0.3 seconds.
		getRunner().StartCoroutine(scaleRoutine(go.transform, 1.3f, 0.3f));
	}

	/// <summary>
	/// These hold the scale a transform had before its first running pop, and how many pops are
	/// running on it. Overlapping pops therefore all return to that scale instead of one caught
	/// mid-pop.
	/// </summary>
	private static Dictionary<Transform, Vector3> popScales = new Dictionary<Transform, Vector3>();
	private static Dictionary<Transform, int> popCounts = new Dictionary<Transform, int>();

	private static IEnumerator scaleRoutine(Transform t, float scale, float duration) {
		Vector3 org;
		// Only the first pop of a run stores the original scale; later ones reuse it.
		if (!popScales.TryGetValue(t, out org)) {
			org = t.localScale;
			popScales[t] = org;
			popCounts[t] = 0;
		}
		popCounts[t]++;
		float time = 0f;
		while (time < duration && t != null) {
			// A half sine wave: f is 1 at the start and end and 'scale' at the midpoint, so with
			// 1.3 and 0.3 s the transform is 1.3 times its size at 0.15 s.
			float f = 1f + (scale - 1f) * Mathf.Sin(time / duration * Mathf.PI);
			t.localScale = org * f;
			time += Time.deltaTime;
			yield return null;
		}
		// Restores the exact original, since the loop stops at a frame that need not fall on the
		// end of the wave.
		if (t != null) {
			t.localScale = org;
		}
		// The last pop to finish clears the entries, so a later pop reads the scale anew.
		if (--popCounts[t] == 0) {
			popScales.Remove(t);
			popCounts.Remove(t);
		}
	}

	// the sprite of its SpriteRenderer, else of its (UI) Image; an object with neither is a sprite in the world unless it is in the UI
	public static void changeSprite(GameObject go, Sprite sprite) {
		SpriteRenderer sr;
		Image img;
		// The order is an existing SpriteRenderer first. Otherwise, with no Image and outside any
		// UI, a SpriteRenderer is added; the != null only lets the assignment sit in the
		// condition. Otherwise the Image below is used, and a UI object with no Image is left
		// unchanged.
		if (go.TryGetComponent(out sr) || (!go.TryGetComponent(out img) && !isInUI(go) && (sr = go.AddComponent<SpriteRenderer>()) != null)) {
			sr.sprite = sprite;
			return;
		}
		img = go.GetComponent<Image>();
		if (img != null) {
			img.sprite = sprite;
		}
	}

	public static void changeSprite(Component c, Sprite sprite) {
		changeSprite(c.gameObject, sprite);
	}

	// a UI object: it or a parent below the scene's root object has a RectTransform
	static bool isInUI(GameObject go) {
		// The loop stops before the root, whose own transform is not tested.
		for (Transform t = go.transform; t != null && t.parent != null; t = t.parent) {
			if (t is RectTransform) {
				return true;
			}
		}
		return false;
	}

	public static void changeChildImage(GameObject go, Sprite sprite, string childName) {
		Transform child = go.transform.Find(childName);
		if (child != null) {
			changeSprite(child.gameObject, sprite);
		}
	}

	public static void setImageFillAmount(GameObject go, float amount) {
		// Needs an Image; fillAmount only shows on an image of the Filled type.
		go.GetComponent<Image>().fillAmount = amount;
	}

	public static void changeAnimator(GameObject go, string controllerName) {
		Animator anim = go.GetComponent<Animator>();
		if (anim == null) {
			// An Animator is added when missing; a name not found under Animations/ leaves the
			// controller null.
			anim = go.AddComponent<Animator>();
		}
		anim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(ANIMATOR_DIR + controllerName);
	}
	#endregion

	#region colour and material
	// the colour of its SpriteRenderer, TextMesh or UI Graphic (Image, Text)
	public static Color getColor(GameObject go) {
		SpriteRenderer sr;
		TextMesh tm;
		Graphic g;
		// Same order as the text helpers: sprite, then TextMesh, then any UI Graphic such as Image
		// or Text.
		if (go.TryGetComponent(out sr)) {
			return sr.color;
		} else if (go.TryGetComponent(out tm)) {
			return tm.color;
		} else if (go.TryGetComponent(out g)) {
			return g.color;
		}
		// White stands for an object without a colour component.
		return Color.white;
	}

	public static void setColor(GameObject go, Color color) {
		if (!trySetColor(go, color)) {
			Image img = go.GetComponent<Image>();
			if (img != null) {
				img.color = color;
			}
		}
	}

	/// <summary>
	/// Returns whether a colour component was found and set.
	/// </summary>
	private static bool trySetColor(GameObject go, Color color) {
		SpriteRenderer sr;
		TextMesh tm;
		Graphic g;
		if (go.TryGetComponent(out sr)) {
			sr.color = color;
		} else if (go.TryGetComponent(out tm)) {
			tm.color = color;
		} else if (go.TryGetComponent(out g)) {
			g.color = color;
		} else {
			return false;
		}
		return true;
	}

	// alpha 0..1 of the object and of all its children
	public static void setOpacity(GameObject go, float opacity) {
		// The root keeps its RGB and gets only the new alpha; a root without a colour component
		// reads as white, which setColor then has nowhere to apply.
		Color c = getColor(go);
		c.a = opacity;
		setColor(go, c);
		foreach (Transform child in go.transform) {
			// Children go through trySetColor, so a child without a colour component is skipped,
			// but its own children are still reached.
			setChildrenOpacity(child.gameObject, opacity);
		}
	}

	private static void setChildrenOpacity(GameObject go, float opacity) {
		Color c = getColor(go);
		c.a = opacity;
		trySetColor(go, c);
		foreach (Transform child in go.transform) {
			setChildrenOpacity(child.gameObject, opacity);
		}
	}

	// colour from -> to over duration
	public static void fadeColor(GameObject go, Color from, Color to, float duration) {
		getRunner().StartCoroutine(fadeColorRoutine(go, from, to, duration));
	}

	private static IEnumerator fadeColorRoutine(GameObject go, Color from, Color to, float duration) {
		float time = 0f;
		while (time < duration && go != null) {
			// Lerp by the elapsed fraction: halfway through, the colour is the mean of from and
			// to. The loop ends early if the object is destroyed.
			setColor(go, Color.Lerp(from, to, time / duration));
			time += Time.deltaTime;
			yield return null;
		}
		if (go != null) {
			// Sets the exact end colour, which the last frame's fraction, still below 1, does not
			// reach.
			setColor(go, to);
		}
	}

	// shows and hides the object every interval for duration seconds
	public static void blink(GameObject go, float duration = 2f, float interval = 0.2f) {
		getRunner().StartCoroutine(blinkRoutine(go, duration, interval));
	}

	private static IEnumerator blinkRoutine(GameObject go, float duration, float interval) {
		float time = 0f;
		bool bShown = true;
		while (time < duration && go != null) {
			// Toggled before the first wait, so the object hides at once; with 2 s and 0.2 s it
			// switches 10 times and is then shown again.
			bShown = !bShown;
			setOpacity(go, bShown ? 1f : 0f);
			yield return new WaitForSeconds(interval);
			time += interval;
		}
		if (go != null) {
			setOpacity(go, 1f);
		}
	}

	// brightens the object step by step every interval and back, over duration
	public static void shineObject(GameObject go, float interval = 0.03f, float duration = 1f) {
		getRunner().StartCoroutine(shineRoutine(go, interval, duration));
	}

	private static IEnumerator shineRoutine(GameObject go, float interval, float duration) {
		Color org = getColor(go);
		float time = 0f;
		while (time < duration && go != null) {
			// PingPong makes f rise from 0 to 1 over the first half of duration and fall back over
			// the second half: with 1 s, the object is white at 0.5 s.
			float f = Mathf.PingPong(time * 2f / duration, 1f);
			setColor(go, Color.Lerp(org, Color.white, f));
			yield return new WaitForSeconds(interval);
			time += interval;
		}
		if (go != null) {
			// The colour read before starting is put back.
			setColor(go, org);
		}
	}

	public static void changeMaterial(GameObject go, string materialName = null) {
		// A null name gives a null material; a Renderer is checked before a Graphic.
		Material mat = (materialName != null) ? Resources.Load<Material>(MATERIAL_DIR + materialName) : null;
		Renderer r;
		Graphic g;
		if (go.TryGetComponent(out r)) {
			r.material = mat;
		} else if (go.TryGetComponent(out g)) {
			g.material = mat;
		}
	}

	public static void resetMaterial(GameObject go) {
		changeMaterial(go, null);
	}

	public static void resetSpriteMaterial(GameObject go) {
		go.GetComponent<SpriteRenderer>().material = null;
	}

	public static void grayscale(GameObject go) {
		changeMaterial(go, "Grayscale");
	}

	public static void grayscale(Component c) {
		grayscale(c.gameObject);
	}

	// the sprite drawn in one flat colour (a silhouette)
	public static void fillColor(GameObject go) {
		changeMaterial(go, "FillColor");
	}

	// tints the sprite's colour channels through the FxColorRGB material
	public static void setFxColorRGB(GameObject go, Color color) {
		SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
		// A new Material is copied from the FxColorRGB asset on each call, so the tint applies to
		// this object only and the asset itself stays unchanged; the object needs a
		// SpriteRenderer.
		Material mat = new Material(Resources.Load<Material>(MATERIAL_DIR + "FxColorRGB"));
		mat.color = color;
		sr.material = mat;
	}

	public static void removeFxColorRGB(GameObject go) {
		// Clearing the SpriteRenderer's material removes the tint material set by setFxColorRGB.
		resetSpriteMaterial(go);
	}
	#endregion

	#region sorting order
	// the sorting order of its renderer (sprite, text mesh) or canvas
	public static int getSortingOrder(GameObject go) {
		Renderer r;
		Canvas cv;
		// A renderer answers before a Canvas; an object with neither reads as 0.
		if (go.TryGetComponent(out r)) {
			return r.sortingOrder;
		} else if (go.TryGetComponent(out cv)) {
			return cv.sortingOrder;
		}
		return 0;
	}

	public static int getSortingOrder(Component c) {
		return getSortingOrder(c.gameObject);
	}

	public static void setSortingOrder(GameObject go, int order) {
		Renderer r;
		Canvas cv;
		if (go.TryGetComponent(out r)) {
			r.sortingOrder = order;
		} else if (go.TryGetComponent(out cv)) {
			cv.sortingOrder = order;
		}
	}

	public static void setSortingOrder(Component c, int order) {
		setSortingOrder(c.gameObject, order);
	}
	#endregion

	#region buttons
	public static void addButtonFunc(GameObject go, MyCallback func) {
		// Each call adds one more listener, so calling it twice makes one click run func twice.
		go.GetComponent<Button>().onClick.AddListener(() => func());
	}

	// not clickable; greyed (all the children when bGrayChildren, else only the child childName)
	public static void disableButton(GameObject btn, bool bGrayChildren = true, string childName = null) {
		btn.GetComponent<Button>().interactable = false;
		// The button is greyed through the Grayscale material; enableButton resets the same
		// objects.
		grayscale(btn);
		foreach (Transform child in btn.transform) {
			// Only direct children are checked; with bGrayChildren false and no childName, no
			// child is greyed.
			if (bGrayChildren || child.name == childName) {
				grayscale(child.gameObject);
			}
		}
	}

	public static void enableButton(GameObject btn, bool bGrayChildren = true, string childName = null) {
		btn.GetComponent<Button>().interactable = true;
		resetMaterial(btn);
		foreach (Transform child in btn.transform) {
			if (bGrayChildren || child.name == childName) {
				resetMaterial(child.gameObject);
			}
		}
	}

	// shows / hides a child label "HotKey" with the key's name on the button
	public static void showHotKey(GameObject btn, string key, bool bShow) {
		Transform t = btn.transform.Find("HotKey");
		// A missing label is created only when it is to be shown.
		if (t == null) {
			if (!bShow) {
				return;
			}
			// White, size 16, aligned to the top right; false keeps the button's local layout.
			GameObject lbl = createTextGameObject(key, Color.white, 16, TextAnchor.UpperRight);
			lbl.name = "HotKey";
			lbl.transform.SetParent(btn.transform, false);
			t = lbl.transform;
		}
		// An existing label gets the new key too.
		changeText(t.gameObject, key);
		t.gameObject.SetActive(bShow);
	}

	public static GameObject getSelectedGUI() {
		EventSystem es = EventSystem.current;
		return (es != null) ? es.currentSelectedGameObject : null;
	}

	public static bool isClickingGUI() {
		EventSystem es = EventSystem.current;
		// Without a pointer id, IsPointerOverGameObject checks the mouse pointer; the result is
		// false when the scene has no EventSystem.
		return es != null && es.IsPointerOverGameObject();
	}
	#endregion

	#region layout (UI)
	// size of a UI object (its rect), else of its sprite in the world (its renderer's bounds)
	public static Vector2 getBoundarySize(GameObject go) {
		SpriteRenderer sr;
		TextMesh tm;
		// A SpriteRenderer's bounds are in world units and already include scale, which
		// getActualBoundarySize relies on.
		if (go.TryGetComponent(out sr)) {
			return sr.bounds.size;
		} else if (go.TryGetComponent(out tm)) {
			// a character is about fontSize * characterSize / 10 high and half as wide
			string[] lines = Regex.Replace(tm.text ?? string.Empty, "<[^>]*>", string.Empty).Split('\n');
			int maxLen = 0;
			foreach (string line in lines) {
				maxLen = Mathf.Max(maxLen, line.Length);
			}
			float h = tm.fontSize * tm.characterSize / 10f;
			// With fontSize 50 and characterSize 0.1, h is 0.5: "Hello\nWorld!" gives 6 * 0.25 =
			// 1.5 wide and 2 * 0.5 = 1 high.
			return new Vector2(maxLen * h / 2f, lines.Length * h);
		}
		RectTransform rt = go.transform as RectTransform;
		// Any other object is measured by its RectTransform's rect, and has zero size without one.
		return (rt != null) ? rt.rect.size : Vector2.zero;
	}

	public static Vector2 getBoundarySize(Component c) {
		return getBoundarySize(c.gameObject);
	}

	// boundary size with the object's scale
	public static Vector2 getActualBoundarySize(GameObject go) {
		Vector2 size = getBoundarySize(go);
		// Sprite bounds are already scaled; TextMesh and rect sizes are multiplied by localScale,
		// the object's own scale only.
		if (go.TryGetComponent(out SpriteRenderer sr)) {
			return size;
		}
		Vector3 scale = go.transform.localScale;
		return new Vector2(size.x * scale.x, size.y * scale.y);
	}

	public static Vector2 getActualBoundarySize(Component c) {
		return getActualBoundarySize(c.gameObject);
	}

	// width of the text a label shows (its rect's width for other objects), with its scale
	public static float getActualWidth(GameObject go) {
		Text txt;
		// preferredWidth is the width the text needs, not the width of its rect.
		float w = go.TryGetComponent(out txt) ? txt.preferredWidth : getBoundarySize(go).x;
		return w * go.transform.localScale.x;
	}

	public static float getActualHeight(GameObject go) {
		Text txt;
		float h = go.TryGetComponent(out txt) ? txt.preferredHeight : getBoundarySize(go).y;
		return h * go.transform.localScale.y;
	}

	// the area of a UI object on the screen
	public static Rect getRectArea(GameObject go) {
		RectTransform rt = go.GetComponent<RectTransform>();
		Vector3 scale = rt.lossyScale;
		Vector2 size = new Vector2(rt.rect.width * scale.x, rt.rect.height * scale.y);
		// rt.position is the pivot's world point, so stepping back by pivot times size gives the
		// bottom-left corner. A 200x100 rect with pivot 0.5 at (300, 400) and scale 1 gives (200,
		// 350, 200, 100). Rotation is not taken into account.
		Vector2 pos = (Vector2)rt.position - new Vector2(rt.pivot.x * size.x, rt.pivot.y * size.y);
		return new Rect(pos, size);
	}

	public static bool isStretch(Component c) {
		RectTransform rt = c.GetComponent<RectTransform>();
		// Stretched along either axis, meaning the anchors differ in x or in y.
		return rt.anchorMin != rt.anchorMax;
	}

	public static float getRTLeft(GameObject go) {
		return (go.GetComponent<RectTransform>()).offsetMin.x;
	}

	public static float getRTBottom(GameObject go) {
		return (go.GetComponent<RectTransform>()).offsetMin.y;
	}

	public static float getRTTop(GameObject go) {
		// offsetMax counts toward the top right, so an inset from the top is stored as a negative
		// y; the minus returns it as a positive margin.
		return -(go.GetComponent<RectTransform>()).offsetMax.y;
	}

	// margins from the parent's edges of a stretched UI object
	public static void setRTLeftRight(GameObject go, float left, float right) {
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.offsetMin = new Vector2(left, rt.offsetMin.y);
		// right is negated the same way: a margin of 20 becomes an offsetMax.x of -20.
		rt.offsetMax = new Vector2(-right, rt.offsetMax.y);
	}

	public static void setRTLeftRightBottomTop(GameObject go, float left, float right, float bottom, float top) {
		RectTransform rt = go.GetComponent<RectTransform>();
		rt.offsetMin = new Vector2(left, bottom);
		rt.offsetMax = new Vector2(-right, -top);
	}

	// puts the value label right after the field label (both centred on the field's old place when bCenter)
	public static void repositionFieldAndValueLabel(GameObject field, GameObject value, float spacing, bool bCenter) {
		float fieldWidth = getActualWidth(field);
		Vector3 fieldPos = field.transform.localPosition;
		Vector3 valuePos = value.transform.localPosition;
		// The value starts spacing units after the field's right edge, measured from the field's
		// x.
		valuePos.x = fieldPos.x + fieldWidth + spacing;
		if (bCenter) {
			// shift is half the pair's width minus half the field's: field 100, spacing 10 and
			// value 60 give 85 - 50 = 35, so a field at 0 moves to -35 and the value to 75.
			float shift = (fieldWidth + spacing + getActualWidth(value)) / 2f - fieldWidth / 2f;
			fieldPos.x -= shift;
			valuePos.x -= shift;
			field.transform.localPosition = fieldPos;
		}
		value.transform.localPosition = valuePos;
	}

	public static void shiftObject(GameObject go, Vector2 offset) {
		// Local position, so the offset is in the parent's units.
		go.transform.localPosition += (Vector3)offset;
	}

	// shakes the object by angle degrees for duration, a swing every interval
	public static void shakeObject(GameObject go, float angle = 5f, float interval = 0.05f, float duration = 0.5f) {
		getRunner().StartCoroutine(shakeRoutine(go.transform, angle, interval, duration));
	}

	private static IEnumerator shakeRoutine(Transform t, float angle, float interval, float duration) {
		Quaternion org = t.localRotation;
		float time = 0f;
		int dir = 1;
		while (time < duration && t != null) {
			// Each swing is relative to the starting rotation, alternating +angle and -angle; 0.5
			// s at 0.05 s makes 10 swings.
			t.localRotation = org * Quaternion.Euler(0, 0, angle * dir);
			dir = -dir;
			yield return new WaitForSeconds(interval);
			time += interval;
		}
		if (t != null) {
			// The starting rotation is restored, even when the object stopped midway through a
			// swing.
			t.localRotation = org;
		}
	}
	#endregion

	#region world and screen
	public static Vector2 getScreenSize() {
		return new Vector2(Screen.width, Screen.height);
	}

	// the area the main camera sees, in world units
	public static Bounds getCameraBounds() {
		Camera cam = Camera.main;
		// Reads orthographicSize, half the view's height, so this fits an orthographic camera.
		// Size 5 at a 16:9 aspect gives an area 10 high and about 17.8 wide around the camera.
		float h = cam.orthographicSize * 2f;
		// z is set to 0, and the bounds have no depth.
		return new Bounds(new Vector3(cam.transform.position.x, cam.transform.position.y, 0), new Vector3(h * cam.aspect, h, 0));
	}

	public static Vector2 getWorldSize() {
		return getCameraBounds().size;
	}

	// world units per screen pixel
	public static float getPixelRatio() {
		// Orthographic size 5 on a screen 1080 pixels high gives 10 / 1080, about 0.0093.
		return Camera.main.orthographicSize * 2f / Screen.height;
	}

	// the screen (overlay canvas) position of a world position
	public static Vector3 getCanvasPos(Vector2 worldPos) {
		// Returns pixel coordinates, with z as the distance from the camera.
		return Camera.main.WorldToScreenPoint(worldPos);
	}

	public static Vector2 getMousePos() {
		return Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	// size of the sprite in the world (with the object's scale)
	public static Vector2 getSpriteActualSize(GameObject go) {
		SpriteRenderer sr;
		if (!go.TryGetComponent(out sr) || sr.sprite == null) {
			return Vector2.zero;
		}
		// Sprite pixels over pixels per unit give world units, and Abs keeps a flipped sprite's
		// size positive: 128 px at 100 per unit with scale -2 gives 2.56.
		Vector2 size = sr.sprite.rect.size / sr.sprite.pixelsPerUnit;
		Vector3 scale = go.transform.lossyScale;
		return new Vector2(size.x * Mathf.Abs(scale.x), size.y * Mathf.Abs(scale.y));
	}

	public static Vector2 getSpriteActualSize(Component c) {
		return getSpriteActualSize(c.gameObject);
	}

	public static Vector2 getCenterBottomPos(GameObject go) {
		Vector2 pos = go.transform.position;
		// Half the sprite's height below the position, which is the bottom edge when the sprite's
		// pivot is at its centre.
		return new Vector2(pos.x, pos.y - getSpriteActualSize(go).y / 2f);
	}

	public static Vector2 getColliderPosition(Component c) {
		// Needs a Collider2D; bounds.center is the centre of its box in world space.
		return c.GetComponent<Collider2D>().bounds.center;
	}

	public static Vector2 getColliderSize(Component c) {
		return c.GetComponent<Collider2D>().bounds.size;
	}

	public static Rect bounds2Rect(Bounds b) {
		return new Rect(b.min.x, b.min.y, b.size.x, b.size.y);
	}

	public static Rect getOverlapRect(Rect a, Rect b) {
		float xMin = Mathf.Max(a.xMin, b.xMin);
		float yMin = Mathf.Max(a.yMin, b.yMin);
		float xMax = Mathf.Min(a.xMax, b.xMax);
		float yMax = Mathf.Min(a.yMax, b.yMax);
		// No overlap, or rects that only touch at an edge, gives Rect.zero. (0,0,10,10) and
		// (5,5,10,10) overlap in (5,5,5,5).
		if (xMax <= xMin || yMax <= yMin) {
			return Rect.zero;
		}
		return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
	}

	// the world area an object covers: its collider, else its sprite
	private static Rect getWorldArea(GameObject area) {
		Collider2D col;
		if (area.TryGetComponent(out col)) {
			// A collider's bounds are its axis-aligned box, larger than the shape itself for a
			// rotated or round collider.
			return bounds2Rect(col.bounds);
		}
		Vector2 size = getSpriteActualSize(area);
		Vector2 pos = area.transform.position;
		// Without a collider, the sprite's size is centred on the position.
		return new Rect(pos - size / 2f, size);
	}

	public static bool isPosInsideArea(Vector2 pos, GameObject area) {
		Collider2D col;
		if (area.TryGetComponent(out col)) {
			// OverlapPoint tests the collider's real shape, not its box.
			return col.OverlapPoint(pos);
		}
		return getWorldArea(area).Contains(pos);
	}

	public static bool isPosInsideEllipse(Vector2 pos, Rect rc) {
		float rx = rc.width / 2f;
		float ry = rc.height / 2f;
		// A flat or empty rect contains no point.
		if (rx <= 0f || ry <= 0f) {
			return false;
		}
		// Scaling makes the ellipse a unit circle: in a 4x2 rect centred on the origin, (1, 0.5)
		// gives 0.25 + 0.25 = 0.5, which is inside.
		float dx = (pos.x - rc.center.x) / rx;
		float dy = (pos.y - rc.center.y) / ry;
		return dx * dx + dy * dy <= 1f;
	}

	// a random position inside the area, margin (0..1 of its size) kept from each edge
	public static Vector2 getRandomPosWithin(GameObject area, float margin = 0f) {
		Rect rc = getWorldArea(area);
		float mx = rc.width * margin;
		float my = rc.height * margin;
		// margin 0.1 on an area 10 wide draws x from xMin + 1 to xMax - 1.
		return new Vector2(randomWithin(rc.xMin + mx, rc.xMax - mx), randomWithin(rc.yMin + my, rc.yMax - my));
	}

	public static Vector2 getRandomPosWithinPolygon(GameObject area) {
		PolygonCollider2D poly = area.GetComponent<PolygonCollider2D>();
		Rect rc = bounds2Rect(poly.bounds);
		Vector2 pos = rc.center;
		// Draws points in the polygon's box and stops at the first one inside the collider, trying
		// at most 100 points; pos then holds the last point drawn.
		for (int i = 0; i < 100; i++) {
			pos = new Vector2(randomWithin(rc.xMin, rc.xMax), randomWithin(rc.yMin, rc.yMax));
			if (poly.OverlapPoint(pos)) {
				break;
			}
		}
		return pos;
	}
	#endregion

	#region geometry
	public static float getDistance(Vector2 a, Vector2 b) {
		return Vector2.Distance(a, b);
	}

	// degrees of the direction from 'from' to 'to' (0 = right, counter-clockwise)
	public static float getAngle(Vector2 from, Vector2 to) {
		// Atan2 gives -180..180: from (0,0), (0,1) is 90, (-1,0) is 180 and (0,-1) is -90.
		return Mathf.Atan2(to.y - from.y, to.x - from.x) * Mathf.Rad2Deg;
	}

	public static float angle2Radian(float angle) {
		return angle * Mathf.Deg2Rad;
	}

	public static Vector2 getPosWithAngleFromPos(Vector2 pos, float angle, float distance) {
		float r = angle2Radian(angle);
		// Angle 90 with distance 2 from (1,1) gives (1,3), up to float rounding.
		return pos + new Vector2(Mathf.Cos(r), Mathf.Sin(r)) * distance;
	}

	// the point at ratio (0..1) of the way from a to b
	public static Vector2 getPosBetween2Pos(Vector2 a, Vector2 b, float ratio) {
		return a + (b - a) * ratio;
	}

	// the point distance away from a toward b
	public static Vector2 getPosBetween2PosByDistance(Vector2 a, Vector2 b, float distance) {
		// normalized of a zero vector is zero, so a equal to b returns a; a distance longer than a
		// to b goes past b.
		return a + (b - a).normalized * distance;
	}
	#endregion

	#region coroutines
	// calls callback after delay seconds, through a coroutine on runner (or on a helper object of the current scene)
	public static Coroutine delayProcess(float delay, MyCallback callback, MonoBehaviour runner = null) {
		if (runner == null) {
			runner = getRunner();
		}
		// The Coroutine is returned so the caller can stop it on the same runner; if that runner's
		// object is destroyed first, callback never runs.
		return runner.StartCoroutine(delayRoutine(delay, callback));
	}

	private static IEnumerator delayRoutine(float delay, MyCallback callback) {
		yield return new WaitForSeconds(delay);
		// A null callback just lets the wait pass.
		if (callback != null) {
			callback();
		}
	}

	public static void stopAllCoroutines(GameObject go) {
		// Stops the coroutines of the scripts on go only; effects started on the shared runner
		// keep going.
		foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>()) {
			mb.StopAllCoroutines();
		}
	}

	// runs the helpers' coroutines; it goes with the scene, so pending calls end on a scene change
	private class Runner : MonoBehaviour {
	}

	/// <summary>
	/// Unity's == makes a destroyed runner compare as null, which getRunner checks.
	/// </summary>
	private static Runner runner;

	private static Runner getRunner() {
		// The runner object is created on first use, and again after a scene change has destroyed
		// it.
		if (runner == null) {
			runner = new GameObject("MyUtils Runner").AddComponent<Runner>();
		}
		return runner;
	}
	#endregion
}

// The helpers above called as members of the objects (go.changeText(s), transform.getBoundarySize()...).
public static class MyUtilsExtensions {
	// the game mode's potion rule: a monster asks it through its adventureScene, which is None in the arena
	public static bool isPotionDrinkable(this AdventureScene scene) {
		// scene is never read, so this also works when called on a null scene; the answer is only
		// TempData.instance.bPotionDrinkable.
		return TempData.instance.bPotionDrinkable;
	}

	public static void changeText(this GameObject go, string text) {
		MyUtils.changeText(go, text);
	}

	public static void changeSprite(this GameObject go, Sprite sprite) {
		MyUtils.changeSprite(go, sprite);
	}

	public static void changeSprite(this Component c, Sprite sprite) {
		MyUtils.changeSprite(c.gameObject, sprite);
	}

	public static void changeChildImage(this GameObject go, Sprite sprite, string childName) {
		MyUtils.changeChildImage(go, sprite, childName);
	}

	public static void fillColor(this GameObject go) {
		MyUtils.fillColor(go);
	}

	public static void resetMaterial(this GameObject go) {
		MyUtils.resetMaterial(go);
	}

	public static void grayscale(this Component c) {
		MyUtils.grayscale(c.gameObject);
	}

	public static void setColor(this GameObject go, Color color) {
		MyUtils.setColor(go, color);
	}

	public static void setOpacity(this GameObject go, float opacity) {
		MyUtils.setOpacity(go, opacity);
	}

	public static void setSortingOrder(this GameObject go, int order) {
		MyUtils.setSortingOrder(go, order);
	}

	public static void setSortingOrder(this Component c, int order) {
		MyUtils.setSortingOrder(c.gameObject, order);
	}

	/// <summary>
	/// No defaults here, unlike MyUtils.shineObject, so both values have to be given.
	/// </summary>
	public static void shineObject(this GameObject go, float interval, float duration) {
		MyUtils.shineObject(go, interval, duration);
	}

	public static void removeAllChildren(this GameObject go) {
		MyUtils.removeAllChildren(go);
	}

	public static void removeAllChildren(this Component c) {
		MyUtils.removeAllChildren(c.gameObject);
	}

	public static Vector2 getBoundarySize(this GameObject go) {
		return MyUtils.getBoundarySize(go);
	}

	public static Vector2 getBoundarySize(this Component c) {
		return MyUtils.getBoundarySize(c.gameObject);
	}

	public static float getActualWidth(this GameObject go) {
		return MyUtils.getActualWidth(go);
	}

	public static float getActualHeight(this GameObject go) {
		return MyUtils.getActualHeight(go);
	}

	public static float getRTTop(this GameObject go) {
		return MyUtils.getRTTop(go);
	}

	public static float getRTBottom(this GameObject go) {
		return MyUtils.getRTBottom(go);
	}

	public static void setRTLeftRightBottomTop(this GameObject go, float left, float right, float bottom, float top) {
		MyUtils.setRTLeftRightBottomTop(go, left, right, bottom, top);
	}

	public static void setSize(this GameObject go, Vector2 size) {
		go.SetSize(size);
	}
}
