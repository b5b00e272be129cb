// Stand-in for the socket.io plugin's JSONObject and SocketIOEvent (payload values), over System.Text.Json.
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SocketIO {
	public class JSONObject {
		static readonly JsonSerializerOptions printOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		readonly JsonNode node;	// null = JSON null

		JSONObject(JsonNode node) { this.node = node; }

		public JSONObject(Dictionary<string, string> values) {
			var o = new JsonObject();
			foreach (var kv in values) o[kv.Key] = kv.Value;
			node = o;
		}

		// null when the text is not JSON
		internal static JSONObject Parse(string json) {
			try { return new JSONObject(JsonNode.Parse(json)); } catch (JsonException) { return null; }
		}

		internal static JSONObject Wrap(JsonNode n) { return new JSONObject(n); }

		public JSONObject GetField(string name) {
			return node is JsonObject o && o.TryGetPropertyValue(name, out var v) ? new JSONObject(v) : null;
		}

		public string str {
			get { return node is JsonValue v && v.TryGetValue(out string s) ? s : null; }
		}

		public override string ToString() {
			return node == null ? "null" : node.ToJsonString(printOptions);
		}
	}

	public class SocketIOEvent {
		public string name;
		public JSONObject data;

		public SocketIOEvent(string name, JSONObject data = null) {
			this.name = name;
			this.data = data;
		}
	}
}
