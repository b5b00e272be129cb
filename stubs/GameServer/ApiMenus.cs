// Stand-in for the game server's API paths of equipment, avatar, gasha, ability board, items, kitsuneko (jobs C).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
	public class Equip {
		public int Id { get; set; }
		public int EquipmentId { get; set; }
		public int Lv { get; set; } = 1;
		public int Exp { get; set; }
		public double Rank { get; set; } = 1;
		public int Lock { get; set; }
		public int EvolutionCnt { get; set; }
		public string CreatedAt { get; set; }
	}

	// One slot of an equipment set: set_id 1 worn (pos 0 main, 1.. sub), 2/3 saved sets, 4 the look, 5/6 saved looks.
	public class SetSlot {
		public int Id { get; set; }
		public int Pos { get; set; }
		public int SetId { get; set; }
	}

	public class MenuState {
		public List<Equip> Equipments { get; set; } = new List<Equip>();
		public int NextEquipId { get; set; } = 1;
		public List<SetSlot> Sets { get; set; } = new List<SetSlot>();
		public int EnabledViewSet { get; set; }
		public int PossessionMax { get; set; }
		public List<int> SeenEquipmentIds { get; set; } = new List<int>();
		// Avatar part id -> colour, per category, of the favourite look; empty: none saved.
		public Dictionary<string, int[]> Favorite { get; set; } = new Dictionary<string, int[]>();
		public int EnabledAvatarChange { get; set; } = 1;
		public string GachaToken { get; set; }
		public int AbilityPoint { get; set; }
		// ability_id -> level reached.
		public Dictionary<string, int> Ability { get; set; } = new Dictionary<string, int>();
		public int KitsunekoRank { get; set; } = 1;
		public long BonusEnd { get; set; }
	}

	public partial class Player {
		public MenuState Menus { get; set; }
	}

	public static partial class Api {
		static JsonObject D(string key) => State.Data[key].AsObject();
		static int I(JsonNode n, string key, int def = 0) {
			JsonNode v = n?[key];
			return v == null ? def : int.TryParse(v.ToString(), out int r) ? r : def;
		}
		static List<int> MenuInts(JsonObject post, string key) {
			var l = new List<int>();
			if (post[key] is JsonArray a) foreach (JsonNode n in a) l.Add(int.Parse(n.ToString()));
			else if (post[key] != null) l.AddRange(post[key].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse));
			return l;
		}
		// The client reads every list as an object whose values are the entries.
		static JsonObject MenuList(IEnumerable<JsonNode> entries) {
			var o = new JsonObject();
			int i = 0;
			foreach (JsonNode e in entries) o[(i++).ToString()] = e;
			return o;
		}
		static JsonNode CopyNode(JsonNode n) => n == null ? null : JsonNode.Parse(n.ToJsonString());
		static long UnixNow() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		static MenuState M(Player p) {
			SeedLobby(p);	// the items are the Lobby's (presents and rewards put theirs there)
			if (p.Menus != null) return p.Menus;
			JsonObject w = D("wallet");
			var m = p.Menus = new MenuState { PossessionMax = I(D("equipment_rules"), "possession_max"), AbilityPoint = I(w, "ability_point") };
			foreach (var kv in D("items_start")) p.Lobby.Items[kv.Key] = Count(p, kv.Key) + (int)kv.Value;
			foreach (JsonNode e in D("equipment_rules")["start"].AsArray()) {
				Equip q = NewEquip(p, (int)e["equipment_id"]);
				if (e["pos"] != null) {
					m.Sets.Add(new SetSlot { Id = q.Id, Pos = (int)e["pos"], SetId = 1 });
					m.Sets.Add(new SetSlot { Id = q.Id, Pos = (int)e["pos"], SetId = 4 });
				}
			}
			Recompute(p);
			return m;
		}

		static Equip NewEquip(Player p, int equipmentId) {
			MenuState m = p.Menus;
			var q = new Equip { Id = m.NextEquipId++, EquipmentId = equipmentId, CreatedAt = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") };
			m.Equipments.Add(q);
			if (!m.SeenEquipmentIds.Contains(equipmentId)) m.SeenEquipmentIds.Add(equipmentId);
			return q;
		}

		static JsonObject Cat(int equipmentId) => D("equipment")[equipmentId.ToString()].AsObject();
		static int Stat(Equip q, string key) => I(Cat(q.EquipmentId), key) * (9 + q.Lv) / 10;
		static int Power(Equip q) => Stat(q, "atk") + Stat(q, "def") + Stat(q, "m_atk") + Stat(q, "m_def") + Stat(q, "hp") / 10;
		// Cumulative exp to reach a level, by rarity (the table the client is sent as buildup.exp_table).
		static int NeedExp(int lv, int rarity) => I(D("equipment_rules"), "exp_step") * rarity * (lv - 1) * lv / 2;

		static JsonObject EquipJson(Player p, Equip q) {
			JsonObject c = Cat(q.EquipmentId);
			MenuState m = p.Menus;
			SetSlot worn = m.Sets.FirstOrDefault(s => s.SetId == 1 && s.Id == q.Id);
			var o = new JsonObject {
				["id"] = q.Id, ["sort_id"] = I(c, "sort_id"), ["equipment_id"] = q.EquipmentId,
				["atk"] = Stat(q, "atk"), ["def"] = Stat(q, "def"), ["m_atk"] = Stat(q, "m_atk"), ["m_def"] = Stat(q, "m_def"), ["hp"] = Stat(q, "hp"),
				["total_power"] = Power(q), ["lv"] = q.Lv, ["lv_max"] = I(c, "lv_max"), ["exp"] = q.Exp,
				["exp_for_buildup"] = I(c, "exp_for_buildup") * q.Lv, ["lock"] = q.Lock, ["rank"] = q.Rank, ["rank_max"] = I(c, "rank_max"),
				["price"] = I(c, "price") * q.Lv, ["equipped_main_view"] = m.Sets.Any(s => s.SetId == 4 && s.Id == q.Id) ? 1 : 0,
				["equipped_type"] = worn == null ? 0 : worn.Pos == 0 ? 2 : 3, ["evolution_cnt"] = q.EvolutionCnt, ["created_at"] = q.CreatedAt,
			};
			foreach (string k in new[] { "rarity", "equipment_type", "weapon_type", "motion_type", "attribute", "enabled_sell", "burst_skill",
					"equipment_skill", "passive_ability_1", "passive_ability_2", "is_common_design", "guardian_id" })
				o[k] = I(c, k);
			o["mng_id_m"] = c["mng_id_m"].ToString();
			o["mng_id_w"] = c["mng_id_w"].ToString();
			return o;
		}

		static JsonObject PromoterJson(Player p, IEnumerable<Equip> list) {
			var recipes = new List<JsonNode>();
			foreach (int eid in list.Select(q => q.EquipmentId).Distinct()) {
				JsonObject r = Cat(eid)["promoter"]?.AsObject();
				if (r == null) continue;
				var o = new JsonObject { ["equipment_id"] = eid, ["game_money"] = I(r, "game_money"), ["promoted_equipment_id"] = I(r, "promoted_equipment_id") };
				JsonArray b = r["boosters"].AsArray();
				for (int i = 0; i < 4; i++) {
					o["booster" + (i + 1) + "_id"] = i < b.Count ? (int)b[i][0] : 0;
					o["booster" + (i + 1) + "_cnt"] = i < b.Count ? (int)b[i][1] : 0;
				}
				recipes.Add(o);
			}
			var boosters = D("items").Where(kv => I(kv.Value, "type") == 9)
				.Select(kv => (JsonNode)new JsonObject { ["id"] = I(kv.Value, "id"), ["cnt"] = Count(p, kv.Key), ["max"] = I(kv.Value, "max") });
			return new JsonObject { ["equipments"] = MenuList(recipes), ["boosters"] = MenuList(boosters) };
		}

		static int Count(Player p, string item) => p.Lobby.Items.TryGetValue(item, out int n) ? n : 0;
		static void AddItem(Player p, string item, int n) {
			int max = I(D("items")[item], "max", int.MaxValue);
			p.Lobby.Items[item] = Math.Min(max, Count(p, item) + n);
		}

		// Free coins first, then paid ones; false if the player has not enough.
		static bool SpendCoins(Player p, int n, bool paidOnly = false) {
			int free = p.FreeCoin ?? 0, paid = p.Coin ?? 0;
			if (paidOnly) {
				if (paid < n) return false;
				p.Coin = paid - n;
			} else if (free >= n) {
				p.FreeCoin = free - n;
			} else {
				if (free + paid < n) return false;
				p.Coin = paid - (n - free);
				p.FreeCoin = 0;
			}
			return true;
		}

		// The player's numbers and worn look from the base status, the ability board and the worn main equipment.
		static void Recompute(Player p) {
			MenuState m = p.Menus;
			JsonObject b = D("equipment_rules")["base_status"].AsObject();
			var st = new Dictionary<string, int>();
			foreach (string k in new[] { "atk", "def", "m_atk", "m_def", "hp" }) st[k] = I(b, k);
			foreach (JsonNode row in State.Data["ability_board"].AsArray())
				if (row["stat"] != null && st.ContainsKey(row["stat"].ToString())) st[row["stat"].ToString()] += AbilityBonus(m, row);
			foreach (SetSlot s in m.Sets.Where(s => s.SetId == 1 && s.Pos == 0)) {
				Equip q = m.Equipments.FirstOrDefault(e => e.Id == s.Id);
				if (q != null) foreach (string k in st.Keys.ToList()) st[k] += Stat(q, k);
			}
			p.Atk = st["atk"]; p.Def = st["def"]; p.MAtk = st["m_atk"]; p.MDef = st["m_def"]; p.Hp = st["hp"];
			p.TotalPower = st["atk"] + st["def"] + st["m_atk"] + st["m_def"] + st["hp"] / 10;
			string[] keys = { "weapon", "head", "tops", "bottoms" };
			int look = m.EnabledViewSet == 1 ? 4 : 1;
			foreach (SetSlot s in m.Sets.Where(s => s.SetId == look && s.Pos == 0)) {
				Equip q = m.Equipments.FirstOrDefault(e => e.Id == s.Id);
				if (q == null || p.Avatar == null) continue;
				JsonObject c = Cat(q.EquipmentId);
				int t = I(c, "equipment_type");
				p.Avatar[keys[t - 1]] = new Part { Type = t, MngId = c[p.Gender == 2 ? "mng_id_w" : "mng_id_m"].ToString(), MotionType = I(c, "motion_type") };
			}
		}

		static int AbilityBonus(MenuState m, JsonNode row) => (m.Ability.TryGetValue(row["ability_id"].ToString(), out int lv) ? lv : 0) * I(row, "step");

		// The avatar parts of api_avatar/info with the catalogue id of each face part (the avatar menu saves by id).
		internal static void AvatarPartIds(JsonObject avatar) {
			foreach (var kv in avatar) {
				JsonNode part = D("avatar_parts").Select(a => a.Value).FirstOrDefault(a => a["mng_id"].ToString() == kv.Value["mng_id"]?.ToString() && I(a, "type") == I(kv.Value, "type"));
				if (part != null) kv.Value["id"] = I(part, "id");
			}
		}

		static JsonObject AvatarBody(Player p, Dictionary<string, int[]> parts) =>
			MenuList(parts.Select(kv => (JsonNode)new JsonObject { ["id"] = kv.Value[0], ["color"] = kv.Value[1] }));

		static JsonObject AbilityRow(Player p, JsonNode row) {
			MenuState m = p.Menus;
			int lv = m.Ability.TryGetValue(row["ability_id"].ToString(), out int l) ? l : 0;
			int max = I(row, "max_lv");
			return new JsonObject {
				["id"] = I(row, "id"), ["ability_id"] = I(row, "ability_id"), ["generation_cnt"] = I(row, "generation_cnt"),
				["user_lv"] = lv, ["user_status_point"] = lv * I(row, "step"), ["lv"] = Math.Min(lv + 1, max),
				["status_point"] = Math.Min(lv + 1, max) * I(row, "step"), ["ability_point"] = lv >= max ? 0 : (lv + 1) * I(row, "cost"),
				["is_max_lv"] = lv >= max ? 1 : 0,
			};
		}

		static JsonObject AbilityStatus(Player p, JsonObject o) {
			MenuState m = p.Menus;
			var attr = new JsonObject();
			for (int a = 0; a <= 6; a++) attr[a.ToString()] = 0;
			foreach (JsonNode row in State.Data["ability_board"].AsArray())
				if (row["attribute"] != null) attr[row["attribute"].ToString()] = (int)attr[row["attribute"].ToString()] + AbilityBonus(m, row);
			o["all_attribute"] = attr;
			o["ability_point"] = m.AbilityPoint;
			o["atk"] = p.Atk; o["def"] = p.Def; o["hp"] = p.Hp; o["m_atk"] = p.MAtk; o["m_def"] = p.MDef;
			o["max_stamina"] = p.MaxStamina;
			o["total_power"] = p.TotalPower;
			o["generation_cnt"] = p.GenerationCnt;
			return o;
		}

		static JsonObject KitsunekoRank(MenuState m) => State.Data["kitsuneko"]["ranks"].AsArray().Select(r => r.AsObject()).First(r => I(r, "rank") == m.KitsunekoRank);

		static JsonObject GachaList(Player p) {
			MenuState m = p.Menus;
			m.GachaToken = State.NewToken();
			var list = new List<JsonNode>();
			foreach (JsonNode g in State.Data["gacha"].AsArray()) {
				var o = CopyNode(g).AsObject();
				o.Remove("pool");
				o["play_mode"] = MenuList(g["play_mode"].AsArray().Select(pm => (JsonNode)PlayMode(p, pm)));
				o["rarity_list"] = MenuList(g["rarity_list"].AsArray().Select(CopyNode));
				o["rarity_list_for_fever"] = MenuList(g["rarity_list_for_fever"].AsArray().Select(CopyNode));
				list.Add(o);
			}
			return MenuList(list);
		}

		static JsonObject PlayMode(Player p, JsonNode pm) {
			var o = CopyNode(pm).AsObject();
			o.Remove("extra_rewards");
			int type = I(pm, "charged_type");
			o["user_cnt"] = type == 3 ? Count(p, "3:" + I(pm, "charged_id")) : type == 4 ? p.Coin ?? 0 : (p.FreeCoin ?? 0) + (p.Coin ?? 0);
			o["one_time_token_id"] = p.Menus.GachaToken;
			return o;
		}

		// null: not a path of this part.
		static JsonObject Menus(string path, JsonObject post, JsonObject get, State state) {
			if (!path.StartsWith("api_equipment/") && !path.StartsWith("api_avatar/") && !path.StartsWith("api_gacha/")
				&& !path.StartsWith("api_ability-bord/") && path != "api_item/list" && !path.StartsWith("api_kitsuneko/"))
				return null;
			Player p = state.BySession(Str(post, "session_id"));
			if (p == null) return Fail(404, "session not found");
			MenuState m = M(p);
			JsonObject answer = MenusAnswer(path, post, p, m);
			if (answer != null && Str(answer, "result") == "1") state.Save();
			return answer;
		}

		static JsonObject MenusAnswer(string path, JsonObject post, Player p, MenuState m) {
			JsonObject rules = D("equipment_rules");
			switch (path) {
			case "api_equipment/list": {
				var rarities = m.Equipments.Select(q => I(Cat(q.EquipmentId), "rarity")).Distinct().ToList();
				var expTable = new List<JsonNode>();
				foreach (int r in Enumerable.Range(1, 5))
					for (int lv = 1; lv <= I(rules, "lv_max_all"); lv++) expTable.Add(new JsonObject { ["lv"] = lv, ["exp"] = NeedExp(lv, r), ["rarity"] = r });
				var boosters = D("items").Where(kv => I(kv.Value, "type") == 8).Select(kv => (JsonNode)new JsonObject {
					["id"] = I(kv.Value, "id"), ["cnt"] = Count(p, kv.Key), ["exp"] = I(kv.Value, "exp"), ["rarity"] = I(kv.Value, "rarity"), ["max"] = I(kv.Value, "max") });
				var guardians = D("equipment").GroupBy(kv => I(kv.Value, "guardian_id")).Where(g => g.Key != 0).Select(g => (JsonNode)new JsonObject {
					["guardian_id"] = g.Key,
					["weapon_ids"] = MenuList(g.Where(kv => I(kv.Value, "equipment_type") == 1).Select(kv => (JsonNode)int.Parse(kv.Key))),
					["head_ids"] = MenuList(g.Where(kv => I(kv.Value, "equipment_type") == 2).Select(kv => (JsonNode)int.Parse(kv.Key))),
					["tops_ids"] = MenuList(g.Where(kv => I(kv.Value, "equipment_type") == 3).Select(kv => (JsonNode)int.Parse(kv.Key))),
					["bottoms_ids"] = MenuList(g.Where(kv => I(kv.Value, "equipment_type") == 4).Select(kv => (JsonNode)int.Parse(kv.Key))) });
				return Ok(("is_tutorial_for_buildup", 0), ("is_tutorial_for_equipment", 0), ("is_tutorial_for_promoter", 0),
					("game_money", p.GameMoney), ("game_money_max", I(rules, "game_money_max")), ("enabled_view_set", m.EnabledViewSet),
					("possession_max_cnt", m.PossessionMax), ("rank_up_for_equipment_type", rules["rank_up_for_equipment_type"].GetValue<double>()),
					("rank_up_for_weapon_type", rules["rank_up_for_weapon_type"].GetValue<double>()), ("visible_head", p.VisibleHead ? 1 : 0),
					("equipments", MenuList(m.Equipments.Select(q => (JsonNode)EquipJson(p, q)))),
					("buildup", new JsonObject { ["boosters"] = MenuList(boosters), ["exp_table"] = MenuList(expTable),
						["cost_game_money_by_lv"] = MenuList(Enumerable.Range(1, I(rules, "lv_max_all")).Select(lv => (JsonNode)new JsonObject { ["lv"] = lv, ["cost"] = I(rules, "buildup_cost") * lv })) }),
					("promoter", PromoterJson(p, m.Equipments)), ("guardian_list", MenuList(guardians)),
					("base_status", CopyNode(rules["base_status"])), ("enabled_sub_equipment_cnt", MenuList(rules["sub_equipment_cnt"].AsArray().Select(CopyNode))));
			}
			case "api_equipment/load":
				return Ok(("equipments", MenuList(m.Sets.Select(s => (JsonNode)new JsonObject { ["id"] = s.Id, ["pos"] = s.Pos, ["set_id"] = s.SetId }))));
			case "api_equipment/set": {
				int setId = I(post, "set_id");
				if (setId < 1 || setId > 6) return Fail(1007, "unknown set_id");
				var slots = new List<SetSlot>();
				foreach (string k in new[] { "weapon", "heads", "tops", "bottoms" }) {
					int pos = 0;
					foreach (int id in MenuInts(post, k)) {
						if (id == 0) continue;
						if (!m.Equipments.Any(q => q.Id == id)) return Fail(404, "equipment not owned: " + id);
						slots.Add(new SetSlot { Id = id, Pos = pos++, SetId = setId });
					}
				}
				m.Sets.RemoveAll(s => s.SetId == setId);
				m.Sets.AddRange(slots);
				Recompute(p);
				return Ok(("total_power", p.TotalPower));
			}
			case "api_equipment/update-set-id":
				m.EnabledViewSet = I(post, "enabled_view_set") == 1 ? 1 : 0;
				Recompute(p);
				return Ok();
			case "api_equipment/visible-head":
				p.VisibleHead = I(post, "visible") == 1;
				return Ok();
			case "api_equipment/lock": {
				Equip q = m.Equipments.FirstOrDefault(e => e.Id == I(post, "id"));
				if (q == null) return Fail(404, "equipment not owned");
				q.Lock = I(post, "lock") == 1 ? 1 : 0;
				return Ok();
			}
			case "api_equipment/sell": {
				var ids = MenuInts(post, "ids");
				var sold = m.Equipments.Where(q => ids.Contains(q.Id)).ToList();
				if (sold.Count != ids.Count) return Fail(404, "equipment not owned");
				if (sold.Any(q => q.Lock == 1 || I(Cat(q.EquipmentId), "enabled_sell") != 1 || m.Sets.Any(s => s.Id == q.Id && (s.SetId == 1 || s.SetId == 4))))
					return Fail(1007, "locked or worn equipment cannot be sold");
				int total = sold.Sum(q => I(Cat(q.EquipmentId), "price") * q.Lv), max = I(rules, "game_money_max");
				int over = p.GameMoney + total > max ? 1 : 0;
				p.GameMoney = Math.Min(max, p.GameMoney + total);
				m.Equipments.RemoveAll(sold.Contains);
				m.Sets.RemoveAll(s => ids.Contains(s.Id));
				return Ok(("err_max_number_item", over), ("game_money", p.GameMoney));
			}
			case "api_equipment/buildup": {
				Equip b = m.Equipments.FirstOrDefault(e => e.Id == I(post, "base_id"));
				if (b == null) return Fail(404, "equipment not owned");
				var ids = MenuInts(post, "equ_id");
				var mats = m.Equipments.Where(q => ids.Contains(q.Id) && q != b).ToList();
				if (mats.Count != ids.Count) return Fail(404, "material not owned");
				if (mats.Any(q => q.Lock == 1 || m.Sets.Any(s => s.Id == q.Id && (s.SetId == 1 || s.SetId == 4)))) return Fail(1007, "locked or worn material");
				var matIds = MenuInts(post, "mat_id");
				var matCnt = MenuInts(post, "mat_cnt");
				for (int i = 0; i < matIds.Count; i++) if (Count(p, "8:" + matIds[i]) < matCnt[i]) return Fail(1007, "not enough boosters");
				if (mats.Count + matIds.Count == 0) return Fail(1007, "no material");
				int cost = I(rules, "buildup_cost") * b.Lv * (mats.Count + matCnt.Sum());
				if (p.GameMoney < cost) return Fail(1007, "not enough game money");
				JsonObject c = Cat(b.EquipmentId);
				int gain = mats.Sum(q => I(Cat(q.EquipmentId), "exp_for_buildup") * q.Lv);
				for (int i = 0; i < matIds.Count; i++) { gain += I(D("items")["8:" + matIds[i]], "exp") * matCnt[i]; p.Lobby.Items["8:" + matIds[i]] -= matCnt[i]; }
				int rarity = I(c, "rarity"), lvMax = I(c, "lv_max");
				b.Exp = Math.Min(b.Exp + gain, NeedExp(lvMax, rarity));
				while (b.Lv < lvMax && b.Exp >= NeedExp(b.Lv + 1, rarity)) b.Lv++;
				b.Rank = Math.Min(I(c, "rank_max"), b.Rank + mats.Count(q => I(Cat(q.EquipmentId), "sort_id") == I(c, "sort_id")));
				p.GameMoney -= cost;
				m.Equipments.RemoveAll(mats.Contains);
				Recompute(p);
				return Ok(("equipments", MenuList(new JsonNode[] { EquipJson(p, b) })), ("result_buildup", new JsonObject { ["fever"] = 0, ["game_money"] = cost }));
			}
			case "api_equipment/promoter": {
				Equip b = m.Equipments.FirstOrDefault(e => e.Id == I(post, "base_id"));
				JsonObject r = b == null ? null : Cat(b.EquipmentId)["promoter"]?.AsObject();
				if (r == null) return Fail(1007, "this equipment does not evolve");
				int money = I(r, "game_money");
				if (p.GameMoney < money) return Fail(1007, "not enough game money");
				foreach (JsonNode bo in r["boosters"].AsArray()) if (Count(p, "9:" + (int)bo[0]) < (int)bo[1]) return Fail(1007, "not enough boosters");
				foreach (JsonNode bo in r["boosters"].AsArray()) p.Lobby.Items["9:" + (int)bo[0]] -= (int)bo[1];
				p.GameMoney -= money;
				Equip n = NewEquip(p, I(r, "promoted_equipment_id"));
				n.EvolutionCnt = b.EvolutionCnt + 1;
				n.Lock = b.Lock;
				foreach (SetSlot s in m.Sets.Where(s => s.Id == b.Id)) s.Id = n.Id;
				m.Equipments.Remove(b);
				Recompute(p);
				return Ok(("equipments", MenuList(new JsonNode[] { EquipJson(p, n) })), ("promoter", PromoterJson(p, new[] { n })),
					("result_promoter", new JsonObject { ["before_equipment_id"] = b.EquipmentId, ["game_money"] = money }));
			}
			case "api_equipment/confirm-equipment-max-count": {
				JsonObject x = D("equipment_expansion");
				return Ok(("enable_buy", m.PossessionMax + I(x, "item_cnt") <= I(x, "limit") ? 1 : 0), ("charge_cnt", I(x, "charge_cnt")),
					("item_cnt", I(x, "item_cnt")), ("equipment_cnt", m.Equipments.Count), ("max_equipment_cnt", m.PossessionMax), ("user_cnt", (p.FreeCoin ?? 0) + (p.Coin ?? 0)));
			}
			case "api_equipment/buy-equipment-max-count": {
				JsonObject x = D("equipment_expansion");
				if (m.PossessionMax + I(x, "item_cnt") > I(x, "limit")) return Fail(1010, "the equipment slots are at their limit");
				if (!SpendCoins(p, I(x, "charge_cnt"))) return Fail(1006, "not enough coins");
				m.PossessionMax += I(x, "item_cnt");
				return Ok(("extra_reward", new JsonObject()), ("max_equipment_cnt", m.PossessionMax));
			}
			case "api_avatar/edit": {
				var parts = D("avatar_parts").Select(kv => kv.Value).Where(a => I(a, "gender") == 0 || I(a, "gender") == p.Gender).Select(a => {
					var o = CopyNode(a).AsObject();
					o["colors"] = MenuList(a["colors"].AsArray().Select(CopyNode));
					o["created_at"] = "2026-01-01 00:00:00";
					return (JsonNode)o;
				});
				return Ok(("enabled_avatar_change", m.EnabledAvatarChange), ("visible_head", p.VisibleHead ? 1 : 0), ("default_gender", p.Gender),
					("user_avatar_body", MenuList(parts)));
			}
			case "api_avatar/set": {
				var types = MenuInts(post, "type");
				var ids = MenuInts(post, "avatar_id");
				var colors = MenuInts(post, "color");
				if (types.Count != ids.Count || ids.Count != colors.Count) return Fail(1007, "type, avatar_id and color differ in length");
				var look = new Dictionary<string, int[]>();
				for (int i = 0; i < ids.Count; i++) {
					// Id 0: a part the client knows only by its manage id, the one worn now.
					Part worn = p.Avatar.Values.FirstOrDefault(a => a.Type == types[i]);
					JsonNode part = ids[i] == 0 ? D("avatar_parts").Select(a => a.Value).FirstOrDefault(a => I(a, "type") == types[i] && a["mng_id"].ToString() == worn?.MngId)
						: D("avatar_parts")[ids[i].ToString()];
					if (part == null || I(part, "type") != types[i]) return Fail(404, "unknown avatar part " + ids[i]);
					look[types[i].ToString()] = new[] { I(part, "id"), colors[i] };
				}
				if (I(post, "set_type") == 2) {
					m.Favorite = look;
					return Ok();
				}
				foreach (var kv in look) {
					JsonNode part = D("avatar_parts")[kv.Value[0].ToString()];
					string key = p.Avatar.First(a => a.Value.Type == int.Parse(kv.Key)).Key;
					p.Avatar[key] = new Part { Type = int.Parse(kv.Key), MngId = part["mng_id"].ToString(), Color = kv.Value[1] };
				}
				return Ok();
			}
			case "api_avatar/load":
				// No favourite saved: no look (the client offers to save one).
				return m.Favorite.Count == 0 ? Ok() : Ok(("equipped_avatar_body", AvatarBody(p, m.Favorite)));
			case "api_avatar/load-default": {
				var look = D("avatar_default")[p.Gender.ToString()].AsArray()
					.ToDictionary(id => I(D("avatar_parts")[id.ToString()], "type").ToString(), id => new[] { (int)id, 1 });
				return Ok(("equipped_avatar_body", AvatarBody(p, look)));
			}
			case "api_avatar/enabled-avatar-change":
				m.EnabledAvatarChange = I(post, "value") == 1 ? 1 : 0;
				return Ok();
			case "api_gacha/list":
				return Ok(("is_tutorial_for_gacha_1", 0), ("is_tutorial_for_gacha_2", 0), ("gacha", GachaList(p)));
			case "api_gacha/execute": {
				int shopItemId = I(post, "shop_item_id");
				JsonNode g = State.Data["gacha"].AsArray().FirstOrDefault(x => x["play_mode"].AsArray().Any(pm => I(pm, "shop_item_id") == shopItemId));
				if (g == null) return Fail(404, "unknown gacha");
				if (Str(post, "one_time_token_id") != m.GachaToken) return Fail(1007, "the gacha list is out of date");
				JsonNode mode = g["play_mode"].AsArray().First(pm => I(pm, "shop_item_id") == shopItemId);
				int type = I(mode, "charged_type"), cnt = I(mode, "charged_cnt");
				string ticket = "3:" + I(mode, "charged_id");
				if (type == 3) {
					if (Count(p, ticket) < cnt) return Fail(1006, "not enough tickets");
					p.Lobby.Items[ticket] -= cnt;
				} else if ((type == 2 || type == 4) && !SpendCoins(p, cnt, type == 4)) return Fail(1006, "not enough coins");
				int roomLeft = m.PossessionMax - m.Equipments.Count;
				var items = new List<JsonNode>();
				var rnd = new Random();
				JsonArray pool = g["pool"].AsArray(), rates = g["rarity_list"].AsArray();
				for (int i = 0; i < I(mode, "play_cnt"); i++) {
					double roll = rnd.NextDouble() * rates.Sum(r => r["rate"].GetValue<double>());
					int rarity = I(rates.Last(), "rarity");
					foreach (JsonNode r in rates) { if ((roll -= r["rate"].GetValue<double>()) < 0) { rarity = I(r, "rarity"); break; } }
					var choice = pool.Where(e => I(Cat((int)e), "rarity") == rarity).ToList();
					if (choice.Count == 0) choice = pool.ToList();
					int eid = (int)choice[rnd.Next(choice.Count)];
					bool isNew = !m.SeenEquipmentIds.Contains(eid);
					Equip q = NewEquip(p, eid);
					JsonObject c = Cat(eid);
					items.Add(new JsonObject {
						["item_id"] = eid, ["item_type"] = 1, ["lv"] = q.Lv, ["mng_id"] = c[p.Gender == 2 ? "mng_id_w" : "mng_id_m"].ToString(),
						["avatar_category"] = I(c, "equipment_type"), ["rarity"] = I(c, "rarity"), ["guardian_id"] = I(c, "guardian_id"), ["attribute"] = I(c, "attribute"),
						["burst_skill"] = I(c, "burst_skill"), ["equipment_skill"] = I(c, "equipment_skill"), ["passive_1"] = I(c, "passive_ability_1"),
						["passive_2"] = I(c, "passive_ability_2"), ["rank"] = (int)q.Rank, ["evolution_cnt"] = 0, ["is_new"] = isNew ? 1 : 0, ["is_new_fever"] = 0 });
				}
				var extras = (mode["extra_rewards"]?.AsArray() ?? new JsonArray()).Select(CopyNode).ToList();
				foreach (JsonNode e in extras) AddItem(p, I(e, "item_type") + ":" + I(e, "item_id"), I(e, "cnt"));
				m.GachaToken = State.NewToken();
				return Ok(("is_tutorial_for_gacha_fever", 0), ("gacha_rst", new JsonObject {
					["err_max_number_item"] = roomLeft < items.Count ? 1 : 0, ["items"] = MenuList(items), ["extra_rewards"] = MenuList(extras),
					["play_mode"] = MenuList(g["play_mode"].AsArray().Select(pm => (JsonNode)PlayMode(p, pm))) }));
			}
			case "api_ability-bord/list":
				return Ok(AbilityStatus(p, new JsonObject {
					["ability_list"] = MenuList(State.Data["ability_board"].AsArray().Select(r => (JsonNode)AbilityRow(p, r))), ["is_tutorial"] = 0 })
					.Select(kv => (kv.Key, CopyNode(kv.Value))).ToArray());
			case "api_ability-bord/update": {
				JsonNode row = State.Data["ability_board"].AsArray().FirstOrDefault(r => I(r, "id") == I(post, "id"));
				if (row == null) return Fail(404, "unknown ability row");
				JsonObject now = AbilityRow(p, row);
				if ((int)now["is_max_lv"] == 1) return Fail(1007, "already at the highest level");
				if (I(row, "generation_cnt") > p.GenerationCnt) return Fail(1007, "not yet open for this generation");
				if (m.AbilityPoint < (int)now["ability_point"]) return Fail(1007, "not enough ability points");
				m.AbilityPoint -= (int)now["ability_point"];
				m.Ability[row["ability_id"].ToString()] = (int)now["lv"];
				if (row["stat"]?.ToString() == "max_stamina") p.MaxStamina += I(row, "step");
				Recompute(p);
				JsonObject o = AbilityStatus(p, new JsonObject { ["ability_id"] = I(row, "ability_id"), ["next_ability_list"] = AbilityRow(p, row) });
				return Ok(o.Select(kv => (kv.Key, CopyNode(kv.Value))).ToArray());
			}
			case "api_item/list": {
				var equip = new List<JsonNode>();
				var others = new List<JsonNode>();
				foreach (var kv in D("items")) {
					int n = Count(p, kv.Key);
					if (n <= 0) continue;
					var o = new JsonObject { ["present_type"] = I(kv.Value, "type"), ["id"] = I(kv.Value, "id"), ["cnt"] = n, ["max"] = I(kv.Value, "max") };
					(I(kv.Value, "type") == 8 || I(kv.Value, "type") == 9 ? equip : others).Add(o);
				}
				return Ok(("items", MenuList(equip)), ("others", MenuList(others)));
			}
			case "api_kitsuneko/info": {
				JsonObject k = D("kitsuneko"), r = KitsunekoRank(m);
				long left = Math.Max(0, m.BonusEnd - UnixNow());
				return Ok(("is_tutorial", 0), ("id", I(k, "id")), ("attribute", p.KitsunekoAttribute), ("bonus_effects_seconds", left),
					("enabled_vip_bonus", left > 0 ? 1 : 0), ("evolution_cnt", I(r, "evolution_cnt")), ("next_rank_up_exp", I(r, "exp")), ("rank", m.KitsunekoRank),
					("kitsuneko_point", MenuList(new JsonNode[] { new JsonObject { ["type"] = 1, ["cnt"] = Count(p, "7:1") } })),
					("bonus_effects", MenuList(k["ranks"].AsArray().Select(x => (JsonNode)new JsonObject { ["rank"] = I(x, "rank"), ["effects"] = MenuList(x["effects"].AsArray().Select(CopyNode)) }))),
					("shop_list", MenuList(k["shop_list"].AsArray().Select(s => { var o = CopyNode(s).AsObject(); o.Remove("extra_reward"); o["user_cnt"] = (p.FreeCoin ?? 0) + (p.Coin ?? 0); return (JsonNode)o; }))));
			}
			case "api_kitsuneko/add-point": {
				JsonObject r = KitsunekoRank(m);
				int need = I(r, "exp");
				if (need == 0) return Fail(1007, "the kitsuneko is at its highest rank");
				if (I(post, "point") != need || Count(p, "7:1") < need) return Fail(1007, "not enough kitsuneko points");
				p.Lobby.Items["7:1"] -= need;
				m.KitsunekoRank++;
				r = KitsunekoRank(m);
				return Ok(("rank", m.KitsunekoRank), ("next_rank_up_exp", I(r, "exp")), ("evolution_cnt", I(r, "evolution_cnt")),
					("kitsuneko_point", MenuList(new JsonNode[] { new JsonObject { ["type"] = 1, ["cnt"] = Count(p, "7:1") } })));
			}
			case "api_kitsuneko/buy": {
				JsonNode s = D("kitsuneko")["shop_list"].AsArray().FirstOrDefault(x => I(x, "shop_item_id") == I(post, "shop_item_id"));
				if (s == null) return Fail(404, "unknown shop item");
				if (Math.Max(m.BonusEnd, UnixNow()) + I(s, "add_hour") * 3600L - UnixNow() > I(D("kitsuneko"), "max_days") * 86400L) return Fail(1007, "the bonus cannot be extended further");
				if (!SpendCoins(p, I(s, "charged_cnt"))) return Fail(1006, "not enough coins");
				m.BonusEnd = Math.Max(m.BonusEnd, UnixNow()) + I(s, "add_hour") * 3600L;
				var extra = (s["extra_reward"]?.AsArray() ?? new JsonArray()).Select(CopyNode).ToList();
				foreach (JsonNode e in extra) AddItem(p, I(e, "item_type") + ":" + I(e, "item_id"), I(e, "cnt"));
				return Ok(("extra_reward", MenuList(extra)));
			}
			default:
				return null;
			}
		}
	}
}
