/*
 * Subclasses override toJSON and parseJSON, calling the base for an empty object and for the null
 * check. The static helpers convert lists and dictionaries of such objects or of plain values in
 * both directions, through toJsonValue, fromJsonValue and the key converters. Reading is lenient:
 * null elements give default values, and objects whose parseJSON fails can be left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using LitJson;

// Base of the game's data objects that are saved as JSON, with helpers that turn lists and dictionaries into JSON and back.
// Elements and values: a MyJsonObject goes through toJSON/parseJSON, an enum is written as its int value,
// strings, numbers and booleans as JSON values. Dictionary keys are written as text (an enum key as its int value).
public class MyJsonObject {

	public virtual JsonData toJSON() {
		JsonData jsonData = new JsonData();
		jsonData.SetJsonType(JsonType.Object);
		return jsonData;
	}

	public virtual bool parseJSON(JsonData jsonData) {
		// The base only rejects null, so a subclass can begin with base.parseJSON to check its
		// input.
		return (jsonData != null);
	}

	#region log
	public static void log(string str) {
		MyUtils.log(str);
	}

	public static void logWarning(string str) {
		MyUtils.logWarning(str);
	}
	#endregion

	#region list <-> json array
	public static JsonData List2JsonArray<T>(List<T> list) {
		JsonData jsonArray = new JsonData();
		jsonArray.SetJsonType(JsonType.Array);
		if (list != null) {
			foreach (T item in list) {
				jsonArray.Add(toJsonValue(item));
			}
		}
		return jsonArray;
	}

	// bSkipBroken: leave out the elements whose parseJSON fails
	public static List<T> JsonArray2List<T>(JsonData jsonArray, bool bSkipBroken = true) where T : MyJsonObject {
		List<T> list = new List<T>();
		if (jsonArray != null && jsonArray.IsArray) {
			foreach (JsonData item in jsonArray.AsArray) {
				// Null elements are skipped and never reach the list.
				if (item == null) {
					continue;
				}
				// The true argument lets T have a non-public parameterless constructor.
				T obj = (T)Activator.CreateInstance(typeof(T), true);
				bool ok = obj.parseJSON(item);
				// With bSkipBroken false, a failed object is kept as parseJSON left it, possibly
				// partly filled.
				if (ok || !bSkipBroken) {
					list.Add(obj);
				} else {
					logWarning("skip a broken " + typeof(T).Name + " data: " + item.ToJson());
				}
			}
		}
		return list;
	}

	public static List<int> JsonArray2IntList(JsonData jsonArray) {
		return jsonArray2ValueList<int>(jsonArray);
	}

	public static List<double> JsonArray2DoubleList(JsonData jsonArray) {
		return jsonArray2ValueList<double>(jsonArray);
	}

	public static List<string> JsonArray2StringList(JsonData jsonArray) {
		return jsonArray2ValueList<string>(jsonArray);
	}

	public static List<T> JsonArray2EnumList<T>(JsonData jsonArray) where T : struct, Enum {
		return jsonArray2ValueList<T>(jsonArray);
	}

	private static List<T> jsonArray2ValueList<T>(JsonData jsonArray) {
		List<T> list = new List<T>();
		if (jsonArray != null && jsonArray.IsArray) {
			foreach (JsonData item in jsonArray.AsArray) {
				// A null element becomes the type's default: 0 for int, null for string.
				list.Add((T)fromJsonValue(item, typeof(T)));
			}
		}
		return list;
	}
	#endregion

	#region dictionary <-> json object
	public static JsonData Dic2JsonObject<K, V>(Dictionary<K, V> dic) {
		JsonData jsonObj = new JsonData();
		jsonObj.SetJsonType(JsonType.Object);
		if (dic != null) {
			foreach (KeyValuePair<K, V> pair in dic) {
				// Keys that turn into the same text overwrite each other, and the last one wins.
				jsonObj[key2String(pair.Key)] = toJsonValue(pair.Value);
			}
		}
		return jsonObj;
	}

	public static Dictionary<string, int> JsonObject2Dic(JsonData jsonObj) {
		return JsonObject2Dic<string, int>(jsonObj);
	}

	public static Dictionary<K, V> JsonObject2Dic<K, V>(JsonData jsonObj) {
		Dictionary<K, V> dic = new Dictionary<K, V>();
		if (jsonObj != null && jsonObj.IsObject) {
			foreach (KeyValuePair<string, JsonData> pair in jsonObj.AsObject) {
				K key = (K)string2Key(pair.Key, typeof(K));
				object val = fromJsonValue(pair.Value, typeof(V));
				// An object value comes back null when its parseJSON fails, and that entry is
				// dropped; a value-type V gets its default instead.
				if (val == null && typeof(MyJsonObject).IsAssignableFrom(typeof(V))) {
					continue; // a broken object
				}
				// Values are assigned by key: if two texts give the same key, such as "2" and the
				// name of the enum member with value 2, the later entry wins.
				dic[key] = (V)val;
			}
		}
		return dic;
	}
	#endregion

	#region value conversion
	private static JsonData toJsonValue(object v) {
		if (v == null) {
			return null;
		}
		if (v is JsonData) {
			return (JsonData)v;
		}
		if (v is MyJsonObject) {
			return ((MyJsonObject)v).toJSON();
		}
		if (v is string) {
			return new JsonData((string)v);
		}
		if (v is bool) {
			return new JsonData((bool)v);
		}
		// Enum is tested before int, so an enum of any underlying type is stored as its number.
		// long keeps its range, and float is widened to double.
		if (v is Enum || v is int || v is short || v is byte) {
			return new JsonData(Convert.ToInt32(v));
		}
		if (v is long) {
			return new JsonData((long)v);
		}
		if (v is float || v is double) {
			return new JsonData(Convert.ToDouble(v));
		}
		// Anything else, such as a char or a decimal, is stored as invariant-culture text.
		return new JsonData(Convert.ToString(v, CultureInfo.InvariantCulture));
	}

	private static object fromJsonValue(JsonData d, Type t) {
		if (typeof(MyJsonObject).IsAssignableFrom(t)) {
			if (d == null) {
				return null;
			}
			MyJsonObject obj = (MyJsonObject)Activator.CreateInstance(t, true);
			return obj.parseJSON(d) ? obj : null;
		}
		if (t == typeof(string)) {
			return (d == null) ? null : d.AsString;
		}
		if (d == null) {
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}
		if (t.IsEnum) {
			// An object or array can't be an enum value, so it yields the enum's zero value;
			// anything else goes through string2Key.
			return (d.IsObject || d.IsArray) ? Activator.CreateInstance(t) : string2Key(d.AsString, t);
		}
		if (t == typeof(bool)) {
			return d.AsBool;
		}
		if (t == typeof(int)) {
			return d.AsInt;
		}
		if (t == typeof(long)) {
			return d.AsLong;
		}
		if (t == typeof(float)) {
			return d.AsFloat;
		}
		if (t == typeof(double)) {
			return d.AsDouble;
		}
		if (t == typeof(JsonData)) {
			return d;
		}
		// Other types are converted from the value's text with the invariant culture, so the
		// result doesn't depend on the device's locale.
		return Convert.ChangeType(d.AsString, t, CultureInfo.InvariantCulture);
	}

	private static string key2String(object key) {
		if (key is Enum) {
			// An enum key is written as its number, so a member with value 3 becomes "3".
			return Convert.ToInt32(key).ToString(CultureInfo.InvariantCulture);
		}
		return Convert.ToString(key, CultureInfo.InvariantCulture);
	}

	// an enum key may be its int value or its name
	private static object string2Key(string s, Type t) {
		if (t == typeof(string)) {
			return s;
		}
		if (t.IsEnum) {
			int n;
			if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)) {
				return Enum.ToObject(t, n);
			}
			// The name lookup ignores case and throws for an unknown name.
			return Enum.Parse(t, s, true);
		}
		return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
	}
	#endregion
}
