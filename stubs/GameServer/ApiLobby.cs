// Stand-in for the game server's API paths of the Lobby, header, menu, footer, notices, presents, login bonus, profile, stamps, missions (jobs B).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
	public class Present {
		public int Id { get; set; }
		public int ItemType { get; set; }
		public int ItemId { get; set; }
		public int Cnt { get; set; }
		public string Message { get; set; } = "";
		public string MngId { get; set; }
		public int AvatarCategory { get; set; }
		public int Rarity { get; set; }
		public string CreatedAt { get; set; }
		// When it can no longer be received ("" = no limit), and when it was received.
		public string ExpiresAt { get; set; } = "";
		public string ReceivedAt { get; set; }
		public int IsNew { get; set; } = 1;
	}

	public class LobbyState {
		public List<Present> Presents { get; set; }
		public List<Present> PresentHistory { get; set; }
		public int NextPresentId { get; set; } = 1;
		// "type:id" -> count of the player's items (boosters 8 and 9, tickets 3, kitsuneko points 7, ...), the menus' too.
		public Dictionary<string, int> Items { get; set; }
		// push notice id (1-4) -> the client's own number: 0 on (toggle checked), 1 off.
		public Dictionary<string, int> PushNotification { get; set; }
		public int LoginBonusDays { get; set; }
		public string LoginBonusDate { get; set; }
		public List<int> MissionsAnnounced { get; set; }
		public List<int> Stamps { get; set; }
		// stamp type (1 normal, 2 event) -> 1 while it has unseen stamps.
		public Dictionary<string, int> StampNew { get; set; }
		// {from_user_name, generation_cnt, send_at, success} of proposals made to this player.
		public List<JsonObject> ReceivedProposals { get; set; }
	}

	public partial class Player {
		public LobbyState Lobby { get; set; }
	}

	// Player numbers the header, the shop and the menus share: whichever part's file lands first keeps them, drop the rest.
	public partial class Player {
		public int GameMoney { get; set; }
		public int? Coin { get; set; }
		public int? FreeCoin { get; set; }
		public int? Stamina { get; set; }
		public int? MaxStamina { get; set; }
		public string Birthday { get; set; }
	}

	public static partial class Api {
		static JsonObject LobbyData => State.Data["lobby"].AsObject();
		static int N(int? v) => v ?? 0;
		static int Int(JsonNode n, string key) => n?[key] == null ? 0 : int.TryParse(n[key].ToString(), out int r) ? r : 0;
		static string Now => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

		static void SeedLobby(Player p) {
			JsonObject d = LobbyData;
			p.Lobby ??= new LobbyState();
			if (p.Lobby.Presents == null) {
				p.Lobby.Presents = new List<Present>();
				foreach (JsonNode g in d["start_presents"].AsArray()) Give(p, g, g["message"]?.ToString() ?? "");
			}
			p.Lobby.PresentHistory ??= new List<Present>();
			p.Lobby.Items ??= new Dictionary<string, int>();
			p.Lobby.PushNotification ??= Enumerable.Range(1, 4).ToDictionary(i => i.ToString(), i => 0);
			p.Lobby.MissionsAnnounced ??= new List<int>();
			p.Lobby.Stamps ??= d["stamps"].AsArray().Where(s => Int(s, "enabled") > 0).Select(s => Int(s, "id")).ToList();
			p.Lobby.StampNew ??= new Dictionary<string, int> { ["1"] = 1, ["2"] = 1 };
			p.Lobby.ReceivedProposals ??= new List<JsonObject>();
			p.Coin ??= Int(d, "start_coin");
			p.FreeCoin ??= Int(d, "start_free_coin");
			p.MaxStamina ??= Int(d, "start_max_stamina");
			p.Stamina ??= p.MaxStamina;
			p.Birthday ??= "";
		}

		// A new present in the box: {type, id, cnt[, mng_id, avatar_category, rarity, days]}.
		static void Give(Player p, JsonNode g, string message) {
			int days = Int(g, "days");
			p.Lobby.Presents.Add(new Present {
				Id = p.Lobby.NextPresentId++, ItemType = Int(g, "type"), ItemId = Int(g, "id"), Cnt = Int(g, "cnt"), Message = message,
				MngId = g["mng_id"]?.ToString(), AvatarCategory = Int(g, "avatar_category"), Rarity = Int(g, "rarity"),
				CreatedAt = Now, ExpiresAt = days > 0 ? DateTime.Now.AddDays(days).ToString("yyyy-MM-dd HH:mm:ss") : "" });
		}

		static JsonObject RecoveryList(Player p) {
			var list = new JsonObject();
			int speed = Int(LobbyData, "stamina_speed");
			if (N(p.Stamina) < N(p.MaxStamina))
				list["1"] = new JsonObject { ["end_seconds"] = (N(p.MaxStamina) - N(p.Stamina)) * speed, ["end_stamina"] = N(p.MaxStamina), ["speed"] = speed };
			return list;
		}

		// A proposal made to this player in a battle (the battle socket's propose), for its received history.
		internal static void ReceiveProposal(Player to, Player from, int success) {
			SeedLobby(to);
			to.Lobby.ReceivedProposals.Add(new JsonObject { ["from_user_name"] = from.Name, ["generation_cnt"] = from.GenerationCnt,
				["send_at"] = Now, ["success"] = success });
		}

		static JsonObject Keyed(IEnumerable<JsonNode> items) {
			var o = new JsonObject();
			int i = 0;
			foreach (JsonNode n in items) o[(i++).ToString()] = n;
			return o;
		}

		static JsonObject ItemKeys(Present x, JsonObject o) {
			if (x.MngId != null) {
				o["mng_id"] = x.MngId;
				o["avatar_category"] = x.AvatarCategory;
				o["rarity"] = x.Rarity;
			}
			return o;
		}

		// Moves a present into the player's numbers: coins, money, max stamina, stamps, else the item counts.
		static void Receive(Player p, Present x, string now) {
			switch (x.ItemType) {
			case 4: p.FreeCoin = N(p.FreeCoin) + x.Cnt; break;
			case 5: p.GameMoney += x.Cnt; break;
			case 12: p.MaxStamina = N(p.MaxStamina) + x.Cnt; p.Stamina = N(p.Stamina) + x.Cnt; break;
			case 13: if (!p.Lobby.Stamps.Contains(x.ItemId)) p.Lobby.Stamps.Add(x.ItemId); p.Lobby.StampNew["1"] = 1; break;
			default:
				string key = x.ItemType + ":" + x.ItemId;
				p.Lobby.Items[key] = p.Lobby.Items.GetValueOrDefault(key) + x.Cnt;
				break;
			}
			x.ReceivedAt = now;
			p.Lobby.Presents.Remove(x);
			p.Lobby.PresentHistory.Insert(0, x);
		}

		static bool Expired(Present x) => x.ExpiresAt != "" && DateTime.Parse(x.ExpiresAt) < DateTime.Now;

		// Progress of an achievement from the player state: {counter: login_days | presents_received | generation}.
		static int Progress(Player p, JsonNode a) {
			switch (a["counter"]?.ToString()) {
			case "login_days": return p.Lobby.LoginBonusDays;
			case "presents_received": return p.Lobby.PresentHistory.Count;
			case "generation": return p.GenerationCnt;
			default: return 0;
			}
		}

		// null: not a path of this part.
		static JsonObject Lobby(string path, JsonObject post, JsonObject get, State state) {
			switch (path) {
			case "api_lobby/top": case "api_lobby/banner": case "api_lobby/notice": case "api_lobby/group-user-ids":
			case "api_base/header": case "api_base/footer": case "api_menu": case "api_menu/set-push-notice":
			case "api_information/list": case "api_present/list": case "api_present/receive": case "api_present/list-received":
			case "api_stamp/list": case "api_stamp/update-new": case "api_status/introduction": case "api_status/user-code":
			case "api_tutorial_config/set-name": case "api_achievement/list": case "api_propose/received-history":
				break;
			default:
				return null;
			}
			Player p = state.BySession(Str(post, "session_id"));
			if (p == null) return Fail(1002, "session expired");
			SeedLobby(p);
			JsonObject d = LobbyData, answer;
			switch (path) {
			case "api_lobby/top": answer = Top(p, d); break;
			case "api_lobby/banner":
				answer = Ok(("banner", Keyed(d["banners"].AsArray().Where(b => b["type"].ToString() == (Str(post, "type") ?? "home")).Select(b => b.DeepClone()))));
				break;
			case "api_lobby/notice":
				answer = Ok(("present_cnt", p.Lobby.Presents.Count(x => !Expired(x))));
				break;
			case "api_lobby/group-user-ids": {
				// The player's group: itself and the others in it, most recent first.
				var ids = state.Users.Where(u => u.LobbyGroup == p.LobbyGroup && u != p).Reverse().Select(u => (JsonNode)u.UserId).Take(9);
				answer = Ok(("lobby_group", p.LobbyGroup), ("lobby_group_users", Keyed(new JsonNode[] { p.UserId }.Concat(ids))));
				break;
			}
			case "api_base/header":
				answer = Ok(("stamina", p.Stamina), ("max_stamina", p.MaxStamina), ("game_money", p.GameMoney), ("generation_cnt", p.GenerationCnt),
					("propose_geuge", 0), ("free_coin", p.FreeCoin), ("coin", p.Coin), ("total_coin", N(p.FreeCoin) + N(p.Coin)),
					("user_id", int.Parse(p.UserId)), ("total_power", p.TotalPower), ("gender", p.Gender), ("name", p.Name), ("recovery_list", RecoveryList(p)));
				break;
			case "api_base/footer":
				// No gacha news is kept; the board's badge shows while the player has ability points to spend.
				answer = Ok(("is_new_gasya", 0), ("is_first_gasya", 0), ("exist_be_able_get_board_parts", M(p).AbilityPoint > 0 ? 1 : 0));
				break;
			case "api_menu":
				answer = Ok(("birthday", p.Birthday), ("push_notification", Keyed(p.Lobby.PushNotification.Select(kv => (JsonNode)new JsonObject { ["id"] = int.Parse(kv.Key), ["value"] = kv.Value }))));
				break;
			case "api_menu/set-push-notice": {
				// status 0: the toggle is on, 1: off; api_menu gives it back as value.
				string id = Str(post, "id"), status = Str(post, "status");
				if (id == null || !p.Lobby.PushNotification.ContainsKey(id) || (status != "0" && status != "1")) return Fail(400, "no such push notice");
				p.Lobby.PushNotification[id] = int.Parse(status);
				answer = Ok();
				break;
			}
			case "api_information/list":
				answer = Ok(("info", Keyed(d["information"].AsArray().Select(n => n.DeepClone()))));
				break;
			case "api_present/list": {
				p.Lobby.Presents.RemoveAll(Expired);
				var list = p.Lobby.Presents.Select(x => (JsonNode)ItemKeys(x, new JsonObject {
					["id"] = x.Id, ["item_id"] = x.ItemId, ["item_type"] = x.ItemType, ["cnt"] = x.Cnt, ["created_at"] = x.CreatedAt, ["message"] = x.Message,
					["receivable_seconds"] = x.ExpiresAt == "" ? -1 : (int)(DateTime.Parse(x.ExpiresAt) - DateTime.Now).TotalSeconds, ["is_new"] = x.IsNew }));
				answer = Ok(("page", 1), ("page_size", p.Lobby.Presents.Count), ("presents", Keyed(list)));
				p.Lobby.Presents.ForEach(x => x.IsNew = 0);
				break;
			}
			case "api_present/list-received":
				answer = Ok(("receiveds", Keyed(p.Lobby.PresentHistory.Select(x => (JsonNode)ItemKeys(x, new JsonObject {
					["item_id"] = x.ItemId, ["item_type"] = x.ItemType, ["cnt"] = x.Cnt, ["message"] = x.Message, ["created_at"] = x.CreatedAt, ["received_at"] = x.ReceivedAt })))));
				break;
			case "api_present/receive": {
				string now = Now;
				List<Present> take = Str(post, "all") == "1" ? p.Lobby.Presents.Where(x => !Expired(x)).ToList()
					: p.Lobby.Presents.Where(x => x.Id.ToString() == Str(post, "id") && !Expired(x)).ToList();
				if (take.Count == 0) return Fail(1201, "this present has already been received or has expired");
				foreach (Present x in take) Receive(p, x, now);
				answer = Ok(("err_max_number_item", 0), ("game_money", p.GameMoney), ("stamina", p.Stamina), ("max_stamina", p.MaxStamina),
					("coin", p.Coin), ("free_coin", p.FreeCoin), ("total_coin", N(p.FreeCoin) + N(p.Coin)), ("exist_be_able_get_board_parts", 0),
					("recovery_list", RecoveryList(p)), ("received_at", now),
					("receiveds", Keyed(take.Select(x => (JsonNode)ItemKeys(x, new JsonObject { ["item_id"] = x.ItemId, ["item_type"] = x.ItemType, ["item_cnt"] = x.Cnt })))));
				break;
			}
			case "api_stamp/list":
				answer = Ok(("stamp_list", Keyed(d["stamps"].AsArray().Select(s => {
					JsonObject o = s.DeepClone().AsObject();
					o["enabled"] = p.Lobby.Stamps.Contains(Int(s, "id")) ? 1 : 0;
					return (JsonNode)o;
				}))), ("is_new_list", Keyed(p.Lobby.StampNew.Select(kv => (JsonNode)new JsonObject { ["type"] = int.Parse(kv.Key), ["is_new"] = kv.Value }))));
				break;
			case "api_stamp/update-new":
				if (p.Lobby.StampNew.ContainsKey(Str(post, "type") ?? "")) p.Lobby.StampNew[Str(post, "type")] = 0;
				answer = Ok();
				break;
			case "api_tutorial_config/set-name": {
				string name = Str(post, "name") ?? "";
				if (name.Length < 2 || name.Length > 9) return Fail(1101, "the name must be 2 to 9 characters");
				p.Name = name;
				answer = Ok();
				break;
			}
			case "api_status/introduction": {
				string text = Str(post, "text") ?? "";
				if (text.Length > 15) return Fail(1102, "the comment must be at most 15 characters");
				p.SelfIntroduction = text;
				answer = Ok();
				break;
			}
			case "api_status/user-code":
				answer = Ok(("user_code", p.UserCode));
				break;
			case "api_achievement/list": {
				var cats = new JsonObject();
				foreach (JsonNode a in d["achievements"].AsArray()) {
					string cat = "category_" + Int(a, "category");
					cats[cat] ??= new JsonObject();
					int cnt = Progress(p, a);
					JsonObject o = a.DeepClone().AsObject();
					o.Remove("counter");
					o.Remove("category");
					o["cnt"] = cnt;
					o["is_clear"] = cnt >= Int(a, "clear_cnt") ? 1 : 0;
					cats[cat].AsObject()[o["id"].ToString()] = o;
				}
				answer = Ok(("is_tutorial", 0), ("is_campaign", 0), ("achievement_list", cats));
				break;
			}
			case "api_propose/received-history":
				answer = Ok(("history_size", p.Lobby.ReceivedProposals.Count.ToString()), ("histories", Keyed(p.Lobby.ReceivedProposals.Select(h => h.DeepClone()))));
				break;
			default:
				return null;
			}
			state.Save();
			return answer;
		}

		// The home top: today's login bonus once a day, the missions cleared since the last visit (both into the present box).
		static JsonObject Top(Player p, JsonObject d) {
			// The lively hours of the game data's ikeike_zone ({from, to} "HH:mm" of each day) change the lobby's music.
			string hm = DateTime.Now.ToString("HH:mm");
			bool ikeike = d["ikeike_zone"].AsArray().Any(z => string.CompareOrdinal(hm, z["from"].ToString()) >= 0 && string.CompareOrdinal(hm, z["to"].ToString()) < 0);
			JsonObject answer = Ok(("gender", p.Gender), ("is_ikeike_zone", ikeike ? 1 : 0));
			JsonObject bonus = d["login_bonus"].AsObject();
			string today = DateTime.Now.ToString("yyyy-MM-dd");
			if (p.Lobby.LoginBonusDate != today) {
				p.Lobby.LoginBonusDate = today;
				int day = ++p.Lobby.LoginBonusDays;
				JsonArray sheet = bonus["sheet"].AsArray();
				int size = sheet.Count, first = (day - 1) / size * size;
				JsonNode r = sheet[(day - 1) % size];
				string name = bonus["name"].ToString();
				Give(p, r, name + " " + day + "日目");
				JsonObject Reward(JsonNode g, int dd, int highlight) {
					JsonObject o = new JsonObject { ["id"] = Int(g, "id"), ["type"] = Int(g, "type"), ["cnt"] = Int(g, "cnt"), ["day"] = dd,
						["login_bonus_id"] = Int(bonus, "login_bonus_id"), ["login_bonus_type"] = Int(bonus, "login_bonus_type"), ["highlight"] = highlight };
					JsonNode next = bonus["highlights"].AsArray().FirstOrDefault(h => Int(h, "day") > dd);
					if (next != null) o["next_highlight"] = new JsonObject { ["id"] = Int(next, "id"), ["type"] = Int(next, "type"), ["cnt"] = Int(next, "cnt"), ["day"] = Int(next, "day") };
					return o;
				}
				var rewards = new List<JsonNode> { Reward(r, day, 0) };
				JsonNode extra = bonus["highlights"].AsArray().FirstOrDefault(h => Int(h, "day") == day);
				if (extra != null) {
					Give(p, extra, name + " " + day + "日目");
					rewards.Add(Reward(extra, day, 1));
				}
				JsonObject Sheet(int from) => Keyed(sheet.Select((g, i) => (JsonNode)new JsonObject { ["id"] = Int(g, "id"), ["type"] = Int(g, "type"),
					["cnt"] = Int(g, "cnt"), ["day"] = from + i + 1, ["highlight"] = 0, ["is_clear"] = from + i + 1 <= day ? 1 : 0 }));
				answer["login_bonus_rewards"] = Keyed(rewards);
				answer["login_bonus_sheet_info_list"] = Keyed(new JsonNode[] { new JsonObject { ["name"] = name,
					["login_bonus_id"] = Int(bonus, "login_bonus_id"), ["login_bonus_type"] = Int(bonus, "login_bonus_type"),
					["start_time"] = bonus["start_time"].ToString(), ["end_time"] = bonus["end_time"].ToString(),
					["current_sheet"] = Sheet(first), ["next_sheet1"] = Sheet(first + size), ["next_sheet2"] = Sheet(first + 2 * size) } });
			}
			// Cleared and not yet announced: rewards to the box, one popup (the single one's details when there is only one).
			var cleared = d["achievements"].AsArray().Where(a => !p.Lobby.MissionsAnnounced.Contains(Int(a, "id")) && Progress(p, a) >= Int(a, "clear_cnt")).ToList();
			if (cleared.Count > 0) {
				JsonNode a = cleared[0];
				JsonObject m = new JsonObject { ["id"] = Int(a, "id"), ["category"] = Int(a, "category"), ["clear_cnt"] = Int(a, "clear_cnt"),
					["item_type"] = Int(a, "reward_type"), ["item_id"] = Int(a, "reward_id"), ["item_cnt"] = Int(a, "reward_cnt"), ["level"] = Int(a, "level"),
					["event_id"] = Int(a, "event_id"), ["avatar_category"] = Int(a, "avatar_category"), ["rarity"] = Int(a, "rarity"), ["mng_id"] = a["mng_id"]?.ToString() ?? "",
					["normal_cnt"] = 0, ["daily_cnt"] = 0, ["stamp_cnt"] = 0 };
				if (cleared.Count > 1) {
					m["normal_cnt"] = cleared.Count(c => Int(c, "category") == 0);
					m["daily_cnt"] = cleared.Count(c => Int(c, "category") == 1);
					m["stamp_cnt"] = cleared.Count(c => Int(c, "reward_type") == 13);
				}
				foreach (JsonNode c in cleared) {
					p.Lobby.MissionsAnnounced.Add(Int(c, "id"));
					Give(p, new JsonObject { ["type"] = Int(c, "reward_type"), ["id"] = Int(c, "reward_id"), ["cnt"] = Int(c, "reward_cnt"),
						["mng_id"] = c["mng_id"]?.DeepClone(), ["avatar_category"] = Int(c, "avatar_category"), ["rarity"] = Int(c, "rarity") }, "任務達成報酬");
				}
				answer["mission_reward"] = m;
			}
			return answer;
		}
	}
}
