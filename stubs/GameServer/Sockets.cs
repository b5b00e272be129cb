// Stand-in for the game server's socket.io rooms (/system-multi/home/, /system-multi/battle/): Engine.IO v3 over WebSocket.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer {
	public class SocketConn {
		static readonly List<SocketConn> all = new List<SocketConn>();

		readonly WebSocket ws;
		readonly SemaphoreSlim sendLock = new SemaphoreSlim(1, 1);
		readonly string path;
		readonly bool battle;
		string userId, room;

		SocketConn(WebSocket ws, string path) {
			this.ws = ws;
			this.path = path;
			battle = path.Contains("/battle");
		}

		public static async Task Run(HttpContext ctx, State state) {
			var conn = new SocketConn(await ctx.WebSockets.AcceptWebSocketAsync(), ctx.Request.Path.Value);
			lock (all) all.Add(conn);
			string sid = State.NewToken();
			Program.Log("WS " + conn.path + " open sid=" + sid);
			try {
				await conn.Send("0{\"sid\":\"" + sid + "\",\"upgrades\":[],\"pingInterval\":25000,\"pingTimeout\":60000}");
				await conn.Send("40");
				string msg;
				while ((msg = await conn.Receive()) != null) {
					if (msg == "2") await conn.Send("3");
					else if (msg == "2probe") await conn.Send("3probe");
					else if (msg == "1" || msg == "41") break;
					else if (msg.StartsWith("42")) await conn.OnEvent(msg, state);
				}
			} catch (Exception e) when (e is WebSocketException || e is OperationCanceledException || e is System.IO.IOException) {
				// the peer went away without a close handshake
			} finally {
				lock (all) all.Remove(conn);
				Program.Log("WS " + conn.path + " close user=" + (conn.userId ?? "-"));
				if (conn.room != null && !conn.battle)
					await conn.Broadcast(new JsonObject { ["type"] = "delCharacter", ["userId"] = conn.userId }, false);
				if (conn.ws.State == WebSocketState.Open || conn.ws.State == WebSocketState.CloseReceived)
					try { await conn.ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); } catch (WebSocketException) { }
			}
		}

		async Task<string> Receive() {
			var buf = new byte[8192];
			var text = new List<byte>();
			while (true) {
				var r = await ws.ReceiveAsync(buf, CancellationToken.None);
				if (r.MessageType == WebSocketMessageType.Close) return null;
				text.AddRange(buf.Take(r.Count));
				if (r.EndOfMessage) return Encoding.UTF8.GetString(text.ToArray());
			}
		}

		async Task Send(string text) {
			await sendLock.WaitAsync();
			try {
				if (ws.State == WebSocketState.Open)
					await ws.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);
			} catch (WebSocketException) {
			} finally {
				sendLock.Release();
			}
		}

		// A server message: 42["subscribe",{"value": Encrypt(json)}].
		Task Subscribe(JsonObject answer) {
			var data = new JsonObject { ["value"] = AesText.Encrypt(answer.ToJsonString(State.Wire)) };
			return Send("42" + new JsonArray("subscribe", data).ToJsonString(State.Wire));
		}

		async Task Broadcast(JsonObject answer, bool withSelf) {
			List<SocketConn> peers;
			lock (all) peers = all.Where(c => c.path == path && c.room == room && (withSelf || c != this)).ToList();
			foreach (var c in peers) await c.Subscribe(answer);
		}

		// 42["event",{"params": Encrypt(json), "IV": ...}]; an ack id may sit between "42" and the array.
		async Task OnEvent(string msg, State state) {
			string ev, line;
			JsonObject prms = new JsonObject();
			try {
				var arr = JsonNode.Parse(msg.Substring(2).TrimStart("0123456789".ToCharArray())).AsArray();
				ev = arr[0].ToString();
				string cipher = (arr.Count > 1 ? arr[1] as JsonObject : null)?["params"]?.ToString();
				if (cipher != null) prms = JsonNode.Parse(AesText.Decrypt(cipher)).AsObject();
			} catch (Exception e) when (e is FormatException || e is JsonException || e is InvalidOperationException || e is System.Security.Cryptography.CryptographicException) {
				Program.Log("WS " + path + " bad message: " + e.Message);
				return;
			}
			JsonObject answer;
			bool toRoom = false, withSelf = true;
			if (ev == "login") {
				Player p;
				lock (state) p = state.BySession(Str(prms, "sessionId"));
				if (p == null) {
					answer = Error(3002, "login failed");
				} else {
					userId = p.UserId;
					if (battle) {
						room = Str(prms, "battleGroupId") ?? "";
						answer = new JsonObject { ["type"] = "connectedBattle", ["userId"] = userId,
							["battleType"] = Num(Str(prms, "battleType")), ["battleGroupId"] = room };
					} else {
						room = Str(prms, "groupId") ?? "";
						answer = new JsonObject { ["type"] = "connected", ["userId"] = userId, ["groupId"] = Num(room) };
						await Broadcast(new JsonObject { ["type"] = "addCharacter", ["userId"] = userId }, false);
					}
				}
			} else if (userId == null) {
				answer = Error(3002, "not logged in");
			} else if (ev == "chatStamp") {
				answer = new JsonObject { ["type"] = "chatStamp", ["userId"] = userId, ["stampId"] = Num(Str(prms, "stampId")) };
				toRoom = true;
			} else if (ev == "moveCharacter") {
				var pos = new JsonObject { ["worldX"] = Num(Str(prms, "worldX")), ["worldY"] = Num(Str(prms, "worldY")) };
				answer = new JsonObject { ["type"] = "changeCharacterStatus", ["characterList"] = new JsonObject { [userId] = pos } };
				toRoom = true;
				withSelf = false;
			} else if (ev == "matchingStatus") {
				bool on = Str(prms, "questId") != null;
				answer = new JsonObject { ["type"] = "matchingStatus", ["userId"] = userId, ["isEnable"] = on ? 1 : 0 };
				if (on) {
					answer["questId"] = Num(Str(prms, "questId"));
					answer["questStageId"] = Num(Str(prms, "questStageId"));
					lock (state) answer["userCode"] = state.ById(userId)?.UserCode ?? "";
				}
				toRoom = true;
			} else {
				answer = null;
			}
			line = "WS " + path + " " + ev + " " + prms.ToJsonString(State.Wire) + " -> ";
			if (answer == null) {
				Program.Log(line + "(no answer)");
				return;
			}
			Program.Log(line + (toRoom ? "room " + room + ": " : "") + answer.ToJsonString(State.Wire));
			if (toRoom) await Broadcast(answer, withSelf);
			else await Subscribe(answer);
		}

		static JsonObject Error(int code, string msg) {
			return new JsonObject { ["type"] = "error", ["error_code"] = code, ["error_msg"] = msg };
		}

		static string Str(JsonObject o, string key) {
			return o.TryGetPropertyValue(key, out JsonNode n) && n != null ? n.ToString() : null;
		}

		// The client sends every value as text; numbers go back as numbers.
		static JsonNode Num(string s) {
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
			return s;
		}
	}
}
