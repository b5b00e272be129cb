// Stand-in for the MiniJSON library: JSON text <-> Dictionary/List/long/double/string/bool/null, over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON {
	public static class Json {
		static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
		static readonly JsonWriterOptions writeOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Objects -> Dictionary<string,object>, arrays -> List<object>, integers -> long, other numbers -> double.
		// Invalid JSON (or null) gives null.
		public static object Deserialize(string json) {
			if (json == null) return null;
			try {
				using (var doc = JsonDocument.Parse(json, readOptions)) return Read(doc.RootElement);
			} catch (Exception) {
				return null;
			}
		}

		static object Read(JsonElement e) {
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject()) dict[p.Name] = Read(p.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var x in e.EnumerateArray()) list.Add(Read(x));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
			}
		}

		public static string Serialize(object obj) {
			using (var ms = new MemoryStream()) {
				using (var w = new Utf8JsonWriter(ms, writeOptions)) Write(w, obj);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void Write(Utf8JsonWriter w, object v) {
			switch (v) {
			case null: w.WriteNullValue(); break;
			case string s: w.WriteStringValue(s); break;
			case bool b: w.WriteBooleanValue(b); break;
			case char c: w.WriteStringValue(c.ToString()); break;
			// Enums become their number, whereas MiniJSON writes their name as a string.
			case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); break;
			case float f: if (float.IsFinite(f)) w.WriteNumberValue(f); else w.WriteNullValue(); break;
			case double d: if (double.IsFinite(d)) w.WriteNumberValue(d); else w.WriteNullValue(); break;
			case decimal m: w.WriteNumberValue(m); break;
			case ulong u: w.WriteNumberValue(u); break;
			case sbyte or byte or short or ushort or int or uint or long: w.WriteNumberValue(Convert.ToInt64(v)); break;
			case IDictionary dict:
				w.WriteStartObject();
				foreach (DictionaryEntry kv in dict) {
					w.WritePropertyName(kv.Key.ToString());
					Write(w, kv.Value);
				}
				w.WriteEndObject();
				break;
			// Any other enumerable becomes an array, whereas MiniJSON does this only for IList and
			// writes other values as text.
			case IEnumerable list:
				w.WriteStartArray();
				foreach (var x in list) Write(w, x);
				w.WriteEndArray();
				break;
			default: w.WriteStringValue(v.ToString()); break;
			}
		}
	}
}
