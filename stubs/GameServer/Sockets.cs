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
		internal string userId, room;
		internal string homeGroup;	// a battle socket's player's lobby group (its login's groupId)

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
				// Unlike an Engine.IO v3 server, which closes a socket when no ping arrives within
				// pingInterval plus pingTimeout, this loop never times out: the pingTimeout sent
				// in the handshake is never enforced, and the loop only ends when the peer closes,
				// sends "1" or "41", or the socket fails.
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
				if (conn.userId != null) await (conn.battle ? BattleRoom.Left(conn) : MatchingRoom.Left(conn, state));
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
		internal Task Subscribe(JsonObject answer) {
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
						homeGroup = Str(prms, "groupId");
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
			} else if (battle && ev != "chatStamp") {
				Program.Log("WS " + path + " " + ev + " " + prms.ToJsonString(State.Wire));
				await BattleRoom.On(this, ev, prms, state);
				return;
			} else if (ev == "inputUserCode" || ev == "leaveMatchingRoom" || ev == "startSearchMatchingBattle") {
				Program.Log("WS " + path + " " + ev + " " + prms.ToJsonString(State.Wire));
				await MatchingRoom.On(this, ev, prms, state);
				return;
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

		// Sends to connections on the given path (null: any) whose user is one of userIds; logged.
		internal static async Task SendTo(string onPath, IEnumerable<string> userIds, JsonObject msg) {
			var ids = new HashSet<string>(userIds);
			List<SocketConn> to;
			lock (all) to = all.Where(c => c.userId != null && ids.Contains(c.userId) && (onPath == null || c.path.Contains(onPath))).ToList();
			Program.Log("WS " + (onPath ?? "") + " -> [" + string.Join(",", to.Select(c => c.userId)) + "] " + msg.ToJsonString(State.Wire));
			foreach (var c in to) await c.Subscribe(msg);
		}

		// Sends to the home sockets of a lobby group but one user; logged.
		internal static async Task SendToGroup(string group, string exceptUserId, JsonObject msg) {
			List<SocketConn> to;
			lock (all) to = all.Where(c => !c.battle && c.userId != null && c.userId != exceptUserId && c.room == group).ToList();
			Program.Log("WS /home room " + group + " -> [" + string.Join(",", to.Select(c => c.userId)) + "] " + msg.ToJsonString(State.Wire));
			foreach (var c in to) await c.Subscribe(msg);
		}

		internal static JsonObject Error(int code, string msg) {
			return new JsonObject { ["type"] = "error", ["error_code"] = code, ["error_msg"] = msg };
		}

		internal static string Str(JsonObject o, string key) {
			return o.TryGetPropertyValue(key, out JsonNode n) && n != null ? n.ToString() : null;
		}

		// The client sends every value as text; numbers go back as numbers.
		internal static JsonNode Num(string s) {
			if (long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l)) return l;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
			return s;
		}
	}

	// The battle room: one battle (tutorial 0, solo 1, honeymoon 2, multi 3: the client's battle types) on the battle socket.
	// Stage, waves and enemies come from the game data, the party from the player state (plus NPC members); the room
	// computes every number, the clients only animate them (E §2).
	public class BattleRoom {
		static readonly Dictionary<string, BattleRoom> rooms = new Dictionary<string, BattleRoom>();
		static int nextId = 1001;	// room ids, not to be taken for the client's default battle id ("1")

		class Member {
			public int Pos, UserType, Hp, MaxHp, Atk, Def, Skills;
			public string UserId;
			public JsonObject Character;
			public SocketConn Conn;
			public bool Human => UserType == 1 || UserType == 2;
			public DateTime NextAttack;
		}

		class Foe {
			public int Pos, Hp, Atk, Def, Weak, Resist, Money;
			public double Speed;
			public bool All;
			public DateTime NextAttack;
		}

		readonly string id, questId, stageId;
		readonly int type;
		readonly State state;
		readonly JsonObject stage;
		readonly JsonArray waves;
		readonly List<Member> members = new List<Member>();
		readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
		List<Foe> foes = new List<Foe>();
		int wave, money;
		bool playing, over, panelOpen;
		DateTime waveEndAt = DateTime.MaxValue;
		readonly List<(DateTime at, Member to, JsonObject msg)> later = new List<(DateTime, Member, JsonObject)>();
		Member host;
		string hostCode, homeGroup;
		bool waiting;

		BattleRoom(State state, int type, string questId, string stageId) {
			this.state = state;
			this.type = type;
			this.questId = questId;
			this.stageId = stageId;
			lock (rooms) {
				id = (nextId++).ToString();
				rooms[id] = this;
			}
			stage = Api.FindStage(type == 3, questId, stageId);
			waves = stage["waves"].AsArray();
			money = stage["game_money"].GetValue<int>();
			SetWave(0);
			_ = Task.Run(Tick);
		}

		static JsonObject Enemy(int enemyId) => State.Data["enemies"][enemyId.ToString()].AsObject();

		void SetWave(int w) {
			wave = w;
			foes = new List<Foe>();
			JsonArray list = waves[w].AsArray();
			for (int i = 0; i < list.Count; i++) {
				JsonObject e = Enemy(list[i].GetValue<int>());
				foes.Add(new Foe { Pos = i, Hp = e["hp"].GetValue<int>(), Atk = e["atk"].GetValue<int>(), Def = e["def"].GetValue<int>(),
					Weak = e["weak_attribute"].GetValue<int>(), Resist = e["resist_attribute"].GetValue<int>(), Money = e["game_money"].GetValue<int>(),
					Speed = e["attack_speed"].GetValue<double>(), All = e["model_size"].GetValue<int>() > 1 });
			}
		}

		// A player as the battle reads it (PlayerData.Parse), with the battle's skills.
		static JsonObject Character(Player p) {
			var c = new JsonObject { ["user_id"] = p.UserId, ["name"] = p.Name, ["gender"] = p.Gender, ["generation_cnt"] = p.GenerationCnt,
				["total_power"] = p.TotalPower, ["atk"] = p.Atk, ["def"] = p.Def, ["m_atk"] = p.MAtk, ["m_def"] = p.MDef, ["hp"] = p.Hp,
				["max_hp"] = p.Hp, ["current_hp"] = p.Hp, ["equipment_type"] = p.EquipmentType, ["lobby_group"] = p.LobbyGroup,
				["attribute"] = p.Attribute, ["kitsuneko_attribute"] = p.KitsunekoAttribute, ["visible_head"] = p.VisibleHead,
				["self_introduction"] = p.SelfIntroduction, ["user_code"] = p.UserCode ?? "",
				["dexterity_list"] = JsonSerializer.SerializeToNode(p.DexterityList, State.Options),
				["attribute_list"] = JsonSerializer.SerializeToNode(p.AttributeList, State.Options),
				["avatar"] = JsonSerializer.SerializeToNode(p.Avatar, State.Options),
				["skill"] = State.Data["battle"]["skill"].DeepClone(), ["stamp_list"] = new JsonObject() };
			return c;
		}

		// The game data's NPC member of this user id, as the battle reads it (null: none).
		internal static JsonObject Npc(string userId) {
			JsonNode npc = State.Data["battle"]["npcs"].AsArray().FirstOrDefault(n => n["user_id"].ToString() == userId);
			return npc == null ? null : NpcCharacter(npc.AsObject());
		}

		static JsonObject NpcCharacter(JsonObject npc) {
			var c = npc.DeepClone().AsObject();
			int hp = c["hp"].GetValue<int>();
			c["max_hp"] = hp;
			c["current_hp"] = hp;
			c["skill"] ??= State.Data["battle"]["skill"].DeepClone();
			c["kitsuneko_attribute"] ??= c["attribute"]?.DeepClone();
			c["equipment_type"] ??= 1;
			return c;
		}

		static Member NewMember(int pos, int userType, JsonObject c, SocketConn conn) {
			int hp = c["hp"]?.GetValue<int>() ?? 100;
			return new Member { Pos = pos, UserType = userType, UserId = c["user_id"].ToString(), Character = c, Conn = conn,
				Hp = hp, MaxHp = hp, Atk = c["atk"]?.GetValue<int>() ?? 1, Def = c["def"]?.GetValue<int>() ?? 0 };
		}

		void Join(Member m) {
			members.Add(m);
			if (m.Conn != null) m.Conn.room = id;
		}

		JsonObject StageData() {
			var w = new JsonObject();
			var bg = new JsonArray();
			for (int i = 0; i < waves.Count; i++) {
				JsonArray list = waves[i].AsArray();
				for (int pos = 0; pos < list.Count; pos++) {
					JsonObject e = Enemy(list[pos].GetValue<int>()).DeepClone().AsObject();
					e["wave"] = i + 1;
					e["pos"] = pos;
					e["enemy_id"] = list[pos].GetValue<int>();
					e["rewards"] = new JsonArray();
					w[w.Count.ToString()] = e;
				}
				bg.Add(new JsonObject { ["wave"] = i, ["background_id"] = stage["background_id"].GetValue<int>() });
			}
			return new JsonObject { ["max_wave"] = waves.Count, ["quest_id"] = int.Parse(questId), ["stage_id"] = int.Parse(stageId),
				["wave"] = w, ["background_ids"] = bg, ["users"] = Users(members) };
		}

		static JsonObject Users(IEnumerable<Member> list) {
			var users = new JsonObject();
			foreach (Member m in list) users[users.Count.ToString()] = new JsonObject { ["user_id"] = m.UserId, ["user_type"] = m.UserType, ["pos"] = m.Pos };
			return users;
		}

		JsonObject CharacterList(IEnumerable<Member> list) {
			var o = new JsonObject();
			foreach (Member m in list) {
				var c = m.Character.DeepClone().AsObject();
				c["current_hp"] = m.Hp;
				o[m.UserId] = c;
			}
			return o;
		}

		JsonObject LoadBattle() {
			return new JsonObject { ["type"] = "loadBattle", ["currentWave"] = wave, ["startWave"] = wave, ["isComeback"] = 0,
				["characterList"] = CharacterList(members),
				["battle"] = new JsonObject { ["battle_group_id"] = id, ["stage_data"] = StageData() } };
		}

		async Task Send(Member to, JsonObject msg) {
			Program.Log("WS battle " + id + " -> " + to.UserId + ": " + msg.ToJsonString(State.Wire));
			await to.Conn.Subscribe(msg);
		}

		async Task SendAll(JsonObject msg) {
			Program.Log("WS battle " + id + " -> all: " + msg.ToJsonString(State.Wire));
			foreach (Member m in members.Where(m => m.Conn != null).ToList()) await m.Conn.Subscribe(msg);
		}

		public static async Task On(SocketConn conn, string ev, JsonObject prms, State state) {
			Player p;
			lock (state) p = state.ById(conn.userId);
			BattleRoom room;
			lock (rooms) room = conn.room != null && rooms.TryGetValue(conn.room, out BattleRoom r) ? r : null;
			switch (ev) {
			case "startSoloBattle":
			case "startHoneymoonBattle":
			case "startTutorialBattle3": {
				int type = ev == "startSoloBattle" ? 1 : ev == "startHoneymoonBattle" ? 2 : 0;
				string q = type == 1 ? SocketConn.Str(prms, "questId") : Api.Quests(type == 2 ? 3 : 4).First().Item1;
				string s = type == 1 ? SocketConn.Str(prms, "questStageId") : "1";
				if (Api.FindStage(false, q, s) == null) {
					await conn.Subscribe(SocketConn.Error(404, "no stage " + q + "-" + s));
					return;
				}
				room = new BattleRoom(state, type, q, s);
				await room.gate.WaitAsync();
				try {
					lock (state) room.Join(NewMember(0, 1, Character(p), conn));
					if (type == 2) {
						// The fiance: the player or NPC member proposed to, or the game data's first NPC (fianceId 0); kept for the
						// change of generation.
						string fianceId = SocketConn.Str(prms, "fianceId");
						JsonObject c;
						lock (state) {
							Player f = state.ById(fianceId);
							c = f != null ? Character(f) : Npc(fianceId) ?? NpcCharacter(State.Data["battle"]["npcs"][0].AsObject());
							p.FianceId = fianceId;
							state.Save();
						}
						room.Join(NewMember(1, 4, c, null));
					} else if (type == 0) {
						JsonNode partner = State.Data["tutorial"]?["partner"] ?? State.Data["battle"]["npcs"][0];
						room.Join(NewMember(1, 3, NpcCharacter(partner.AsObject()), null));
					}
					// The tutorial's stage comes right after its reservation (the client waits for it, asking nothing).
					if (type == 0) {
						lock (state) {
							Api.RaiseTutorialStep(p, Api.StepBattleStart);
							state.Save();
						}
						await room.Send(room.members[0], new JsonObject { ["type"] = "reserveBattle", ["battleGroupId"] = room.id });
						await room.OnMember(room.members[0], "requestStageData", prms, state);
					} else await room.Send(room.members[0], room.LoadBattle());
				} finally { room.gate.Release(); }
				return;
			}
			case "startMatching": {
				string code = SocketConn.Str(prms, "userCode"), groupId = SocketConn.Str(prms, "battleGroupId");
				string q = SocketConn.Str(prms, "questId"), s = SocketConn.Str(prms, "questStageId");
				// Another's code without a battle (the lobby's matching dialog): the battle that player waits in for co-op.
				if (string.IsNullOrEmpty(groupId) && code != null && !string.Equals(code, p.UserCode, StringComparison.OrdinalIgnoreCase))
					lock (rooms) groupId = rooms.Values.FirstOrDefault(r => r.waiting && string.Equals(r.hostCode, code, StringComparison.OrdinalIgnoreCase))?.id ?? "";
				if (groupId != null) {
					lock (rooms) room = rooms.TryGetValue(groupId, out BattleRoom r) && !r.over ? r : null;
				} else {
					// A plain start joins an open battle of the same stage; the leader of a matching room opens its own.
					lock (rooms) room = code != null ? null : rooms.Values.FirstOrDefault(r => r.type == 3 && !r.over && r.questId == q && r.stageId == s
						&& r.members.Any(m => m.UserType == 3) && !r.members.Any(m => m.UserId == conn.userId));
				}
				if (room == null && groupId != null) {
					await conn.Subscribe(SocketConn.Error(1002, "the battle is over"));
					return;
				}
				if (room == null) {
					if (Api.FindStage(true, q, s) == null) {
						await conn.Subscribe(SocketConn.Error(404, "no stage " + q + "-" + s));
						return;
					}
					room = new BattleRoom(state, 3, q, s);
					await room.gate.WaitAsync();
					try {
						lock (state) room.Join(NewMember(0, 1, Character(p), conn));
						JsonArray npcs = State.Data["battle"]["npcs"].AsArray();
						for (int i = 0; i < npcs.Count && i < 3; i++) room.Join(NewMember(i + 1, 3, NpcCharacter(npcs[i].AsObject()), null));
						await room.Send(room.members[0], room.LoadBattle());
						await room.StartWaiting(p);
					} finally { room.gate.Release(); }
					return;
				}
				await room.gate.WaitAsync();
				try {
					// The newcomer takes the place of the first NPC member.
					Member npc = room.members.Where(m => m.UserType == 3).OrderBy(m => m.Pos).FirstOrDefault();
					if (npc == null) {
						await conn.Subscribe(SocketConn.Error(1029, "the battle is full"));
						return;
					}
					Member joiner;
					lock (state) joiner = NewMember(npc.Pos, 2, Character(p), conn);
					room.members.Remove(npc);
					room.Join(joiner);
					room.members.Sort((a, b) => a.Pos - b.Pos);
					await room.Send(joiner, room.LoadBattle());
					var msg = new JsonObject { ["type"] = "newCommer", ["users"] = Users(new[] { joiner }),
						["characterList"] = room.CharacterList(new[] { joiner }), ["startWave"] = room.wave };
					foreach (Member m in room.members.Where(m => m != joiner && m.Conn != null).ToList()) await room.Send(m, msg);
					if (!room.members.Any(m => m.UserType == 3)) await room.EndWaiting();
				} finally { room.gate.Release(); }
				return;
			}
			case "requestBattleResult": {
				JsonObject result;
				JsonObject c;
				lock (state) {
					result = Api.TakeBattleResult(p, state);
					c = result == null ? null : Character(p);
				}
				if (result == null) {
					await conn.Subscribe(SocketConn.Error(400, "no battle result"));
					return;
				}
				var answer = new JsonObject { ["type"] = "battleResultData", ["result_data"] = result.DeepClone(), ["self_character"] = c };
				if (result["user_list"].AsObject().Count > 1) answer["time_limit"] = State.Data["battle"]["result_seconds"].GetValue<int>();
				Program.Log("WS battle -> " + conn.userId + ": " + answer.ToJsonString(State.Wire));
				await conn.Subscribe(answer);
				return;
			}
			case "propose": {
				// The answer follows the synchro the two reached in the battle.
				string target = SocketConn.Str(prms, "targetUserId");
				JsonObject result;
				lock (state) result = p.BattleResult;
				int value = 0;
				foreach (var kv in result?["synchro_list"]?.AsObject() ?? new JsonObject()) {
					string a = kv.Value["user_id_a"].ToString(), b = kv.Value["user_id_b"].ToString();
					if ((a == p.UserId && b == target) || (b == p.UserId && a == target)) value = kv.Value["value"].GetValue<int>();
				}
				int answer = value >= State.Data["battle"]["synchro_propose"].GetValue<int>() ? 1 : 0;
				lock (state) {
					Player to = state.ById(target);
					if (to != null) {
						Api.ReceiveProposal(to, p, answer);
						state.Save();
					}
				}
				await SocketConn.SendTo("/battle", new[] { target }, new JsonObject { ["type"] = "proposed", ["userId"] = p.UserId });
				var reply = new JsonObject { ["type"] = "resultPropose", ["answer"] = answer, ["targetUserId"] = target };
				Program.Log("WS battle -> " + conn.userId + ": " + reply.ToJsonString(State.Wire));
				await conn.Subscribe(reply);
				return;
			}
			}
			if (room == null) {
				Program.Log("WS battle " + ev + ": no battle (no answer)");
				return;
			}
			await room.gate.WaitAsync();
			try {
				Member me = room.members.FirstOrDefault(m => m.Conn == conn);
				if (me != null && !room.over) await room.OnMember(me, ev, prms, state);
			} finally { room.gate.Release(); }
		}

		async Task OnMember(Member me, string ev, JsonObject prms, State state) {
			DateTime now = DateTime.UtcNow;
			switch (ev) {
			case "requestStageData":
				await Send(me, new JsonObject { ["type"] = "stageData", ["battle"] = new JsonObject { ["battle_group_id"] = id, ["stage_data"] = StageData() } });
				break;
			case "requestUserData":
				await Send(me, new JsonObject { ["type"] = "userData", ["users"] = Users(members), ["characterList"] = CharacterList(members),
					["currentWave"] = wave, ["startWave"] = wave });
				break;
			case "preparationedBattle":
				await Send(me, new JsonObject { ["type"] = "startBattle", ["currentWave"] = wave });
				if (!playing) {
					// The wave starts: the enemies and NPCs strike after the wave's opening.
					playing = true;
					foreach (Foe f in foes) f.NextAttack = now.AddSeconds(3 + f.Speed);
					foreach (Member m in members) m.NextAttack = now.AddSeconds(4 + m.Pos);
				}
				if (type == 0) later.Add((now.AddSeconds(2.5), me, new JsonObject { ["type"] = "openPanel", ["panelId"] = wave == 0 ? 1 : wave == 1 ? 2 : 4 }));
				break;
			case "closeTutorialPanel":
				// The battle held still while the tutorial's panel was open.
				panelOpen = false;
				foreach (Foe f in foes) f.NextAttack = now.AddSeconds(f.Speed);
				foreach (Member m in members) m.NextAttack = now.AddSeconds(4 + m.Pos);
				await Send(me, new JsonObject { ["type"] = "toPlay" });
				break;
			case "selectTarget":
			case "endSpecialSkill":
				await Send(me, new JsonObject { ["type"] = "toPlay" });
				break;
			case "useSkill":
				await UseSkill(me, prms);
				break;
			case "retire":
				await Send(me, new JsonObject { ["type"] = "retire" });
				me.Conn.room = null;
				me.Conn = null;
				me.Hp = 0;
				if (me == host) await EndWaiting();
				if (!members.Any(m => m.Human && m.Conn != null)) End();
				break;
			default:
				Program.Log("WS battle " + id + " " + ev + " (no answer)");
				break;
			}
		}

		// The skill of the client's skill index (1 weapon .. 5 person), its damage from the numbers of attacker and targets.
		async Task UseSkill(Member me, JsonObject prms) {
			if (!playing || me.Hp <= 0) return;
			int index = int.TryParse(SocketConn.Str(prms, "skillIndex"), out int i) ? i : 1;
			string[] keys = { "weapon_skill", "head_skill", "tops_skill", "bottoms_skill", "person_skill" };
			JsonNode skill = index >= 1 && index <= 5 ? me.Character["skill"]?[keys[index - 1]]?["equipment_skill"] : null;
			if (skill == null) return;
			int skillId = skill["id"].GetValue<int>(), power = skill["rank_power"].GetValue<int>(), attr = skill["attribute"].GetValue<int>();
			int targetPos = int.TryParse(SocketConn.Str(prms, "targetEnemyPos"), out int t) ? t : 0;
			List<Foe> alive = foes.Where(f => f.Hp > 0).ToList();
			Foe target = alive.FirstOrDefault(f => f.Pos == targetPos) ?? alive.FirstOrDefault();
			if (target == null) return;
			me.Skills++;
			var damageList = new JsonObject();
			var enemyList = new JsonObject();
			if (skillId >= 1000 && skillId <= 1003) {
				foreach (Foe f in skillId >= 1002 ? alive : new List<Foe> { target }) {
					double mul = attr == f.Weak ? 1.5 : attr == f.Resist ? 0.5 : 1;
					int damage = Math.Max(1, (int)Math.Round((me.Atk + power - f.Def) * mul));
					f.Hp = Math.Max(0, f.Hp - damage);
					damageList[f.Pos.ToString()] = new JsonObject { ["damage"] = damage };
					enemyList[f.Pos.ToString()] = new JsonObject { ["hp"] = f.Hp };
				}
			}
			await SendAll(new JsonObject { ["type"] = "useSkill", ["userPos"] = me.Pos, ["targetPos"] = target.Pos, ["skillIndex"] = index,
				["skillId"] = skillId, ["damageList"] = damageList });
			if (enemyList.Count > 0) await SendAll(new JsonObject { ["type"] = "changeEnemyStatus", ["enemyList"] = enemyList });
			if (skillId >= 1004 && skillId <= 1007) {
				var list = new JsonObject();
				foreach (Member m in skillId >= 1006 ? members.Where(m => m.Hp > 0) : new[] { me }) {
					m.Hp = Math.Min(m.MaxHp, m.Hp + power);
					list[m.UserId] = new JsonObject { ["hp"] = m.Hp };
				}
				await SendAll(new JsonObject { ["type"] = "changeCharacterStatus", ["characterList"] = list });
			}
			CheckWave();
		}

		void CheckWave() {
			if (playing && foes.All(f => f.Hp <= 0)) {
				playing = false;
				waveEndAt = DateTime.UtcNow.AddSeconds(2);
			}
		}

		// Every quarter second: the enemies' and NPCs' attacks, the end of a wave, and messages due.
		async Task Tick() {
			while (!over) {
				await Task.Delay(250);
				await gate.WaitAsync();
				try {
					if (over) break;
					DateTime now = DateTime.UtcNow;
					foreach (var l in later.Where(l => l.at <= now).ToList()) {
						later.Remove(l);
						if (l.to.Conn != null) await Send(l.to, l.msg);
						if (l.msg["type"].ToString() == "openPanel") panelOpen = true;
					}
					if (now >= waveEndAt) {
						waveEndAt = DateTime.MaxValue;
						await EndWave();
						continue;
					}
					if (!playing || panelOpen) continue;
					foreach (Foe f in foes.Where(f => f.Hp > 0 && f.NextAttack <= now).ToList()) {
						f.NextAttack = now.AddSeconds(f.Speed);
						await EnemyAttack(f);
						if (over) break;
					}
					if (over) break;
					foreach (Member m in members.Where(m => m.UserType >= 3 && m.Hp > 0 && m.NextAttack <= now).ToList()) {
						m.NextAttack = now.AddSeconds(4 + Random.Shared.NextDouble() * 2);
						List<Foe> alive = foes.Where(f => f.Hp > 0).ToList();
						if (alive.Count == 0) break;
						Foe f = alive[Random.Shared.Next(alive.Count)];
						int damage = Math.Max(1, m.Atk + 10 - f.Def);
						f.Hp = Math.Max(0, f.Hp - damage);
						await SendAll(new JsonObject { ["type"] = "attackNpc", ["npcPos"] = m.Pos, ["targetPos"] = f.Pos, ["damage"] = damage, ["hp"] = f.Hp });
						CheckWave();
					}
				} catch (Exception e) {
					Program.Log("WS battle " + id + " tick: " + e);
				} finally { gate.Release(); }
			}
		}

		async Task EnemyAttack(Foe f) {
			List<Member> alive = members.Where(m => m.Hp > 0).ToList();
			if (alive.Count == 0) return;
			List<Member> targets = f.All ? alive : new List<Member> { alive[Random.Shared.Next(alive.Count)] };
			var damageList = new JsonObject();
			var characterList = new JsonObject();
			int first = 0;
			foreach (Member m in targets) {
				int damage = Math.Max(1, f.Atk - m.Def);
				if (first == 0) first = damage;
				// The tutorial battle cannot be lost: its player and partner keep 1 HP (the partner strikes what the taps leave).
				m.Hp = Math.Max(type == 0 ? 1 : 0, m.Hp - damage);
				damageList[m.Pos.ToString()] = new JsonObject { ["damage"] = damage };
				characterList[m.UserId] = new JsonObject { ["hp"] = m.Hp };
			}
			await SendAll(new JsonObject { ["type"] = "attackEnemy", ["enemyPos"] = f.Pos, ["targetType"] = f.All ? 1 : 0,
				["targetPos"] = targets[0].Pos, ["damage"] = first, ["damageList"] = damageList });
			await SendAll(new JsonObject { ["type"] = "changeCharacterStatus", ["characterList"] = characterList });
			if (!members.Any(m => m.Human && m.Hp > 0)) {
				await EndWaiting();
				await SendAll(new JsonObject { ["type"] = "gameOver" });
				End();
			}
		}

		async Task EndWave() {
			money += foes.Sum(f => f.Money);
			bool last = wave + 1 >= waves.Count;
			// Solo and honeymoon walk on by themselves; multi and the tutorial show the wave's synchro first.
			if (!last || type == 3 || type == 0) await SendAll(new JsonObject { ["type"] = "toNextWave", ["currentWave"] = wave + 1 });
			if (!last) {
				SetWave(wave + 1);
				return;
			}
			if (type == 3 || type == 0) await Task.Delay(1500);
			await EndWaiting();
			await SendAll(new JsonObject { ["type"] = "clearStage" });
			SaveResults();
			await SendAll(new JsonObject { ["type"] = "toClearResult" });
			End();
		}

		// Each player's result: the stage's money and the defeated enemies', its rewards, the party and their synchro.
		void SaveResults() {
			var userList = new JsonObject();
			foreach (Member m in members)
				userList[userList.Count.ToString()] = new JsonObject { ["character_id"] = m.UserId, ["user_id"] = m.UserId,
					["name"] = m.Character["name"]?.ToString() ?? "", ["generation_cnt"] = m.Character["generation_cnt"]?.GetValue<int>() ?? 1,
					["gender"] = m.Character["gender"]?.GetValue<int>() ?? 1,
					["pos"] = m.Pos, ["user_type"] = m.UserType, ["avatar"] = m.Character["avatar"]?.DeepClone() };
			var synchro = new JsonObject();
			for (int a = 0; a < members.Count; a++)
				for (int b = a + 1; b < members.Count; b++)
					synchro[synchro.Count.ToString()] = new JsonObject { ["user_id_a"] = long.Parse(members[a].UserId), ["user_id_b"] = long.Parse(members[b].UserId),
						["value"] = 50 + 10 * (members[a].Skills + members[b].Skills) };
			lock (state) {
				foreach (Member m in members.Where(m => m.Human && m.Conn != null)) {
					Player p = state.ById(m.UserId);
					if (p == null) continue;
					var result = new JsonObject { ["battle_group_id"] = id, ["stage_key"] = Api.StageKey(type == 3, questId, stageId),
						["name"] = stage["name"].ToString(), ["game_money"] = money, ["marriage_bonus_ability_point"] = 0,
						["kitsuneko_bonus_ability_point"] = 0, ["propose_bonus_ability_point"] = 0, ["friend_bonus_ability_point"] = 0,
						["err_max_number_item"] = false, ["rewards"] = Api.RewardList(stage["rewards"]),
						["user_list"] = userList.DeepClone(), ["synchro_list"] = synchro.DeepClone() };
					Api.SetBattleResult(p, result, stage["first_rewards"]);
					if (type == 0) Api.RaiseTutorialStep(p, Api.StepBattleEnd);
				}
				state.Save();
			}
		}

		void End() {
			over = true;
			playing = false;
			foreach (Member m in members) if (m.Conn != null && m.Conn.room == id) m.Conn.room = null;
			lock (rooms) rooms.Remove(id);
			Program.Log("WS battle " + id + " over");
		}

		// A new multi battle with NPC places: the lobby group of its first player sees that player waiting for co-op
		// (matchingStatus, with the user code a tap on the avatar joins by) until the battle is full or over.
		async Task StartWaiting(Player p) {
			host = members[0];
			hostCode = p.UserCode;
			homeGroup = host.Conn.homeGroup;
			waiting = homeGroup != null;
			if (waiting)
				await SocketConn.SendToGroup(homeGroup, host.UserId, new JsonObject { ["type"] = "matchingStatus", ["userId"] = host.UserId, ["isEnable"] = 1,
					["questId"] = int.Parse(questId), ["questStageId"] = int.Parse(stageId), ["questName"] = stage["name"].ToString(), ["userCode"] = hostCode ?? "" });
		}

		// The wait's end: the host's client is told to say it on its home socket (endMatchingStatus); a host gone, the room says it.
		async Task EndWaiting() {
			if (!waiting) return;
			waiting = false;
			if (host.Conn != null) await Send(host, new JsonObject { ["type"] = "endMatchingStatus" });
			else await SocketConn.SendToGroup(homeGroup, host.UserId, new JsonObject { ["type"] = "matchingStatus", ["userId"] = host.UserId, ["isEnable"] = 0 });
		}

		// A battle socket closed: its player leaves the battle; the battle ends with its last player.
		public static async Task Left(SocketConn conn) {
			BattleRoom room;
			lock (rooms) room = rooms.Values.FirstOrDefault(r => r.members.Any(m => m.Conn == conn));
			if (room == null) return;
			await room.gate.WaitAsync();
			try {
				foreach (Member m in room.members.Where(m => m.Conn == conn)) m.Conn = null;
				if (room.host != null && room.host.Conn == null) await room.EndWaiting();
				if (!room.over && !room.members.Any(m => m.Human && m.Conn != null)) room.End();
			} finally { room.gate.Release(); }
		}
	}

	// The co-op matching rooms of the home socket: a player enters another's user code; the code's owner starts the battle.
	public static class MatchingRoom {
		class Room {
			public string Code, OwnerId;
			public List<string> Members = new List<string>();
			public DateTime Deadline;
		}
		static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

		static JsonObject Info(Player p) => new JsonObject { ["userId"] = long.Parse(p.UserId), ["name"] = p.Name, ["gender"] = p.Gender, ["generationCnt"] = p.GenerationCnt };

		static JsonObject List(Room r, State state) {
			var o = new JsonObject();
			lock (state) foreach (string u in new[] { r.OwnerId }.Concat(r.Members)) o[o.Count.ToString()] = Info(state.ById(u));
			return o;
		}

		public static async Task On(SocketConn conn, string ev, JsonObject prms, State state) {
			string code = SocketConn.Str(prms, "userCode") ?? "";
			Room room;
			lock (rooms) rooms.TryGetValue(code.ToUpperInvariant(), out room);
			switch (ev) {
			case "inputUserCode": {
				Player owner;
				lock (state) owner = state.Users.FirstOrDefault(u => string.Equals(u.UserCode, code, StringComparison.OrdinalIgnoreCase));
				if (owner == null || owner.UserId == conn.userId) {
					await SocketConn.SendTo("/home", new[] { conn.userId }, SocketConn.Error(1028, "no room for this word"));
					return;
				}
				bool created = false;
				lock (rooms) {
					if (room == null) {
						room = new Room { Code = owner.UserCode.ToUpperInvariant(), OwnerId = owner.UserId,
							Deadline = DateTime.UtcNow.AddSeconds(State.Data["battle"]["matching_seconds"].GetValue<int>()) };
						rooms[room.Code] = room;
						created = true;
					}
				}
				if (room.Members.Count >= 3 && !room.Members.Contains(conn.userId)) {
					await SocketConn.SendTo("/home", new[] { conn.userId }, SocketConn.Error(1029, "the room is full"));
					return;
				}
				List<string> others = room.Members.ToList();
				if (!room.Members.Contains(conn.userId)) room.Members.Add(conn.userId);
				int ms = (int)Math.Max(0, (room.Deadline - DateTime.UtcNow).TotalMilliseconds);
				await SocketConn.SendTo("/home", new[] { conn.userId }, new JsonObject { ["type"] = "toMatchingRoom", ["matchingList"] = List(room, state), ["timeLimit"] = ms });
				Player me;
				lock (state) me = state.ById(conn.userId);
				await SocketConn.SendTo("/home", others, new JsonObject { ["type"] = "addMatchingRoom", ["addMatchingUser"] = Info(me) });
				await SocketConn.SendTo("/home", new[] { room.OwnerId }, new JsonObject { ["type"] = "inputedUserCode", ["matchingList"] = List(room, state) });
				if (created) _ = TimeOver(room);
				return;
			}
			case "leaveMatchingRoom":
				if (room != null) await Leave(room, conn.userId);
				return;
			case "startSearchMatchingBattle":
				// The owner's battle is open: the room's members go into it.
				if (room == null) return;
				lock (rooms) rooms.Remove(room.Code);
				await SocketConn.SendTo("/home", room.Members.Where(u => u != conn.userId), new JsonObject { ["type"] = "toSearchMatchingBattle",
					["battleGroupId"] = SocketConn.Str(prms, "battleGroupId"), ["questId"] = SocketConn.Num(SocketConn.Str(prms, "questId")),
					["questStageId"] = SocketConn.Num(SocketConn.Str(prms, "questStageId")) });
				return;
			}
		}

		static async Task Leave(Room room, string userId) {
			if (!room.Members.Remove(userId)) return;
			await SocketConn.SendTo("/home", room.Members.Append(room.OwnerId), new JsonObject { ["type"] = "delMatchingRoom",
				["delMatchingUser"] = new JsonObject { ["userId"] = long.Parse(userId) } });
		}

		static async Task TimeOver(Room room) {
			await Task.Delay(room.Deadline - DateTime.UtcNow);
			lock (rooms) {
				if (!rooms.TryGetValue(room.Code, out Room r) || r != room) return;
				rooms.Remove(room.Code);
			}
			await SocketConn.SendTo("/home", room.Members.Append(room.OwnerId), new JsonObject { ["type"] = "timeOverMatching" });
		}

		// A home socket closed: its player leaves any matching room.
		public static async Task Left(SocketConn conn, State state) {
			List<Room> list;
			lock (rooms) list = rooms.Values.Where(r => r.Members.Contains(conn.userId)).ToList();
			foreach (Room r in list) await Leave(r, conn.userId);
		}
	}
}
