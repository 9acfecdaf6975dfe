// Stands in for LitJson (as the game's customised copy has it): JsonData, JsonType, JsonMapper.
// Parsing and writing are handed to System.Text.Json. A JSON null is a C# null, as in LitJson.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace LitJson
{
	public enum JsonType { None, Object, Array, String, Int, Long, Double, Boolean }

	public class JsonData : IEquatable<JsonData>
	{
		JsonType type;
		OrderedDictionary<string, JsonData> obj;   // keeps insertion order
		List<JsonData> arr;
		string str;
		long num;          // Int, Long, Boolean (0/1)
		double dbl;

		static readonly CultureInfo inv = CultureInfo.InvariantCulture;

		public JsonData() { }
		public JsonData(int v) { type = JsonType.Int; num = v; }
		public JsonData(long v) { type = JsonType.Long; num = v; }
		public JsonData(double v) { type = JsonType.Double; dbl = v; }
		public JsonData(bool v) { type = JsonType.Boolean; num = v ? 1 : 0; }
		public JsonData(string v) { type = JsonType.String; str = v; }

		public static implicit operator JsonData(int v) { return new JsonData(v); }
		public static implicit operator JsonData(long v) { return new JsonData(v); }
		public static implicit operator JsonData(float v) { return new JsonData((double)v); }
		public static implicit operator JsonData(double v) { return new JsonData(v); }
		public static implicit operator JsonData(bool v) { return new JsonData(v); }
		public static implicit operator JsonData(string v) { return new JsonData(v); }

		/// <summary>
		/// These casts use the lenient As conversions, so a string or double converts to a number;
		/// LitJson's explicit casts throw InvalidCastException when the value does not hold that
		/// type.
		/// </summary>
		public static explicit operator int(JsonData d) { return d.AsInt; }
		public static explicit operator long(JsonData d) { return d.AsLong; }
		public static explicit operator float(JsonData d) { return d.AsFloat; }
		public static explicit operator double(JsonData d) { return d.AsDouble; }
		public static explicit operator bool(JsonData d) { return d.AsBool; }
		public static explicit operator string(JsonData d) { return d.AsString; }

		public bool IsObject { get { return type == JsonType.Object; } }
		public bool IsArray { get { return type == JsonType.Array; } }

		// an untyped value becomes the container it is used as (as LitJson does)
		IDictionary<string, JsonData> ensureObject() {
			if (type == JsonType.None) SetJsonType(JsonType.Object);
			if (type != JsonType.Object) throw new InvalidOperationException("Instance of JsonData is not a dictionary");
			return obj;
		}

		List<JsonData> ensureArray() {
			if (type == JsonType.None) SetJsonType(JsonType.Array);
			if (type != JsonType.Array) throw new InvalidOperationException("Instance of JsonData is not a list");
			return arr;
		}

		public IDictionary<string, JsonData> AsObject { get { return ensureObject(); } }
		public List<JsonData> AsArray { get { return ensureArray(); } }
		public ICollection<string> Keys { get { return ensureObject().Keys; } }

		public int Count {
			get {
				if (type == JsonType.Object) return obj.Count;
				if (type == JsonType.Array) return arr.Count;
				throw new InvalidOperationException("Instance of JsonData is not a collection");
			}
		}

		// a missing key throws KeyNotFoundException; setting a missing key adds it
		public JsonData this[string key] {
			get { return ensureObject()[key]; }
			set { ensureObject()[key] = value; }
		}

		public JsonData this[int index] {
			get { return ensureArray()[index]; }
			set { ensureArray()[index] = value; }
		}

		public int Add(JsonData value) {
			ensureArray().Add(value);
			return arr.Count - 1;
		}

		public void SetJsonType(JsonType t) {
			type = t;
			obj = t == JsonType.Object ? new OrderedDictionary<string, JsonData>() : null;
			arr = t == JsonType.Array ? new List<JsonData>() : null;
			str = t == JsonType.String ? "" : null;
			num = 0;
			dbl = 0;
		}

		// lenient conversions: numbers, numeric text and booleans convert to each other
		public double AsDouble {
			get {
				switch (type) {
					case JsonType.Double: return dbl;
					case JsonType.Int: case JsonType.Long: case JsonType.Boolean: return num;
					case JsonType.String:
						double d;
						return double.TryParse(str, NumberStyles.Float, inv, out d) ? d : 0;
				}
				return 0;
			}
		}

		public long AsLong {
			get {
				if (type == JsonType.Double) return (long)dbl;
				if (type == JsonType.String) {
					long l;
					return long.TryParse(str, NumberStyles.Integer, inv, out l) ? l : (long)AsDouble;
				}
				return num;
			}
		}

		public int AsInt { get { return (int)AsLong; } }
		public float AsFloat { get { return (float)AsDouble; } }

		public bool AsBool {
			get {
				if (type == JsonType.String) return str.Equals("true", StringComparison.OrdinalIgnoreCase) || AsDouble != 0;
				return type == JsonType.Double ? dbl != 0 : num != 0;
			}
		}

		// the string itself; other values as their JSON text
		public string AsString { get { return type == JsonType.String ? str : type == JsonType.None ? null : ToJson(); } }

		public string ToJson() {
			using (MemoryStream ms = new MemoryStream()) {
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms)) {
					write(w, this);
				}
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void write(Utf8JsonWriter w, JsonData d) {
			if (d == null || d.type == JsonType.None) { w.WriteNullValue(); return; }
			switch (d.type) {
				case JsonType.Object:
					w.WriteStartObject();
					foreach (KeyValuePair<string, JsonData> kv in d.obj) {
						w.WritePropertyName(kv.Key);
						write(w, kv.Value);
					}
					w.WriteEndObject();
					break;
				case JsonType.Array:
					w.WriteStartArray();
					foreach (JsonData e in d.arr) write(w, e);
					w.WriteEndArray();
					break;
				case JsonType.String: w.WriteStringValue(d.str); break;
				case JsonType.Double: w.WriteNumberValue(d.dbl); break;
				case JsonType.Boolean: w.WriteBooleanValue(d.num != 0); break;
				default: w.WriteNumberValue(d.num); break;
			}
		}

		internal static JsonData read(JsonElement e) {
			switch (e.ValueKind) {
				case JsonValueKind.Object:
					JsonData o = new JsonData();
					o.SetJsonType(JsonType.Object);
					foreach (JsonProperty p in e.EnumerateObject()) o.obj[p.Name] = read(p.Value);
					return o;
				case JsonValueKind.Array:
					JsonData a = new JsonData();
					a.SetJsonType(JsonType.Array);
					foreach (JsonElement x in e.EnumerateArray()) a.arr.Add(read(x));
					return a;
				case JsonValueKind.String: return new JsonData(e.GetString());
				case JsonValueKind.Number:
					int i;
					long l;
					if (e.TryGetInt32(out i)) return new JsonData(i);
					if (e.TryGetInt64(out l)) return new JsonData(l);
					return new JsonData(e.GetDouble());
				case JsonValueKind.True: return new JsonData(true);
				case JsonValueKind.False: return new JsonData(false);
			}
			return null;
		}

		public bool Equals(JsonData x) {
			if (x == null || x.type != type) return false;
			switch (type) {
				case JsonType.None: return true;
				case JsonType.Object: return obj.Equals(x.obj);
				case JsonType.Array: return arr.Equals(x.arr);
				case JsonType.String: return str == x.str;
				case JsonType.Double: return dbl == x.dbl;
			}
			return num == x.num;
		}

		public override string ToString() {
			switch (type) {
				case JsonType.Object: return "JsonData object";
				case JsonType.Array: return "JsonData array";
				case JsonType.String: return str;
				case JsonType.Double: return dbl.ToString(inv);
				case JsonType.Boolean: return (num != 0).ToString();
				case JsonType.None: return "Uninitialized JsonData";
			}
			return num.ToString(inv);
		}
	}

	public static class JsonMapper
	{
		public static JsonData ToObject(string json) {
			using (JsonDocument doc = JsonDocument.Parse(json)) {
				return JsonData.read(doc.RootElement);
			}
		}
	}
}
