// Stand-in for the game server's web API (paths of Web/ApiUrl.cs): decrypts postPrms/getPrms, answers plain JSON.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer {
	public static partial class Api {
		public static async Task Handle(HttpContext ctx, State state) {
			string path = ctx.Request.Path.Value.TrimStart('/');
			JsonObject post, get, answer;
			try {
				post = await PostParams(ctx.Request);
				get = GetParams(ctx.Request.QueryString.Value);
				lock (state) answer = Answer(path, post, get, state);
			} catch (Exception e) when (e is FormatException || e is JsonException || e is System.Security.Cryptography.CryptographicException) {
				post = get = null;
				answer = Fail(400, "bad request: " + e.Message);
			}
			string text = answer.ToJsonString(State.Wire);
			Program.Log(ctx.Request.Method + " /" + path + " post=" + (post?.ToJsonString(State.Wire) ?? "?") + " get=" + (get?.ToJsonString(State.Wire) ?? "?") + " -> " + text);
			ctx.Response.StatusCode = 200;
			ctx.Response.ContentType = "application/json; charset=utf-8";
			await ctx.Response.WriteAsync(text);
		}

		// postPrms is a form field; without it (AES off) the plain form fields are the parameters.
		static async Task<JsonObject> PostParams(HttpRequest req) {
			var o = new JsonObject();
			if (!req.HasFormContentType) return o;
			var form = await req.ReadFormAsync();
			if (form.ContainsKey("postPrms")) return Decrypt(form["postPrms"].ToString());
			foreach (var kv in form) if (kv.Key != "IV") o[kv.Key] = kv.Value.ToString();
			return o;
		}

		// The client appends getPrms to the URL without escaping, so '+' is kept as '+', not read as a space.
		static JsonObject GetParams(string query) {
			var o = new JsonObject();
			if (string.IsNullOrEmpty(query)) return o;
			foreach (string pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = pair.IndexOf('=');
				string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
				string val = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
				if (key == "getPrms") return Decrypt(val);
				o[key] = val;
			}
			return o;
		}

		static JsonObject Decrypt(string cipher) {
			// Base64 has no spaces: a space is a '+' that a form decoder turned into one.
			string json = AesText.Decrypt(cipher.Replace(' ', '+'));
			return JsonNode.Parse(json) as JsonObject ?? throw new FormatException("params are not a JSON object");
		}

		internal static string Str(JsonObject o, string key) {
			return o.TryGetPropertyValue(key, out JsonNode n) && n != null ? n.ToString() : null;
		}

		internal static JsonObject Ok(params (string, JsonNode)[] fields) {
			var o = new JsonObject { ["result"] = "1" };
			foreach (var (k, v) in fields) o[k] = v;
			return o;
		}

		internal static JsonObject Fail(int code, string msg) {
			return new JsonObject { ["result"] = "0", ["error_code"] = code, ["error_msg"] = msg };
		}

		static JsonObject Answer(string path, JsonObject post, JsonObject get, State state) {
			string web = "https://127.0.0.1:" + Program.Port;
			if (state.Maintenance.Active && path != "api_account/get-domain" && path != "api_maintenance/notice")
				return Fail(503, "under maintenance");
			switch (path) {
			case "api_account/get-domain":
				return Ok(("web_api_url", web), ("img_url", web + "/img"),
					("battle_api_url", "wss://127.0.0.1:" + Program.Port + "/system-multi/battle/?EIO=3&transport=websocket"),
					("lobby_api_url", "wss://127.0.0.1:" + Program.Port + "/system-multi/home/?EIO=3&transport=websocket"));
			case "api_account/regist": {
				Player p = state.NewPlayer(Str(post, "device_id"));
				state.Save();
				return Ok(("session_id", p.SessionId), ("user_id", p.UserId), ("tutorial_step", p.TutorialStep),
					("not_found_user", 0), ("auth_token_id", p.AuthTokenId));
			}
			case "api_account/login": {
				Player p = state.ByToken(Str(post, "token_id"));
				// The client needs a session to show its "no data" dialog, so an unknown token still gets one (not kept).
				if (p == null)
					return Ok(("session_id", State.NewToken()), ("user_id", "0"), ("tutorial_step", 0), ("not_found_user", 1));
				p.SessionId = State.NewToken();
				state.Save();
				return Ok(("session_id", p.SessionId), ("user_id", p.UserId), ("tutorial_step", p.TutorialStep), ("not_found_user", 0));
			}
			case "api_avatar/info": {
				Player me = state.BySession(Str(post, "session_id"));
				string userId = Str(post, "user_id");
				Player p = string.IsNullOrEmpty(userId) ? me : state.ById(userId);
				if (p == null) return Fail(404, "user not found");
				M(p);
				JsonObject c = JsonSerializer.SerializeToNode(p, State.Options).AsObject();
				c.Remove("menus");
				AvatarPartIds(c["avatar"].AsObject());
				c.Remove("auth_token_id");
				c.Remove("session_id");
				c.Remove("lobby");
				c.Remove("migration_key");
				c.Remove("cleared_stages");
				c.Remove("battle_result");
				c.Remove("battle_result_applied");
				c.Remove("device_id");
				c["my_user_id"] = me?.UserId ?? "0";
				c["skill"] = new JsonObject();
				return Ok(("self_character", c));
			}
			case "api_account/get-url":
				return Ok(("store_url", web + "/store"), ("inquiry_url", web + "/inquiry"));
			case "api_maintenance/notice": {
				Maintenance m = state.Maintenance;
				return Ok(("is_maintenance", m.Active ? 1 : 0), ("maintenance_time", m.Until.ToString("yyyy/MM/dd HH:mm") + "まで"), ("info_link_id", m.InfoLinkId));
			}
			case "api_migration/confrim": {
				// A key for the logged-in player to take its data to another device (kept until used).
				Player p = state.BySession(Str(post, "session_id"));
				if (p == null) return Fail(401, "not logged in");
				p.MigrationKey ??= Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(4));
				state.Save();
				return Ok(("migration", new JsonObject { ["next_active_time_at"] = p.RegistDate.AddDays(30).ToString("yyyy/MM/dd HH:mm"),
					["migration_key"] = p.MigrationKey, ["regist_date"] = p.RegistDate.ToString("yyyy/MM/dd"), ["user_id"] = int.Parse(p.UserId) }));
			}
			case "api_migration/execute": {
				// The device asking takes over the player whose id and key it gives.
				Player me = state.BySession(Str(post, "session_id")), p = state.ById(Str(post, "user_id"));
				string key = Str(post, "migration_key");
				if (p == null || string.IsNullOrEmpty(key) || !string.Equals(key, p.MigrationKey, StringComparison.OrdinalIgnoreCase))
					return Fail(1032, "wrong user id or migration key");
				if (me == p) return Fail(1030, "this device already has that player");
				p.MigrationKey = null;
				p.SessionId = State.NewToken();
				state.Save();
				return Ok(("migration", new JsonObject { ["auth_token_id"] = p.AuthTokenId, ["session_id"] = p.SessionId }));
			}
			case "api_migration/finish":
				return state.ByToken(Str(post, "auth_token_id")) != null ? Ok() : Fail(1032, "unknown token");
			default:
				// The parts of the game (each in its own file), then api_account/game-start and any unknown path.
				return Lobby(path, post, get, state) ?? Menus(path, post, get, state) ?? Shop(path, post, get, state)
					?? Battle(path, post, get, state) ?? Tutorial(path, post, get, state) ?? Ok();
			}
		}
	}
}
