// Stand-in for the game server's API paths of the shop, purchases, propose, change of generation (jobs D).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer {
	public class CoinLog {
		public string CreatedDay { get; set; }
		public string CreatedTime { get; set; }
		public string ProductName { get; set; }
		public string AddPoint { get; set; }
		public string ProductPrice { get; set; }
	}

	// Coins, stamina and the birthday are the numbers the lobby keeps (ApiLobby.cs), seeded as it seeds them.
	public partial class Player {
		public int FreePlayCnt { get; set; }
		public string BuyMonth { get; set; }
		public int BuyEnThisMonth { get; set; }
		public string PendingProductId { get; set; }
		public List<string> UsedOrderIds { get; set; }
		public List<CoinLog> CoinLogs { get; set; }
		// The change of generation: the fiance (a user id, none: the game data's partner), the chosen gender (0: none yet),
		// the newborn's parts from set-gender, the three skills and the change items held.
		public string FianceId { get; set; }
		public int NewGender { get; set; }
		public Dictionary<string, Part> NewAvatar { get; set; }
		public int PersonAbility { get; set; } = 1;
		public int[] AbilityChoice { get; set; }
		public Dictionary<string, int> AbilityItems { get; set; }
	}

	public static partial class Api {
		static JsonObject ShopData => State.Data["shop"].AsObject();
		static JsonObject GenData => State.Data["change_generation"].AsObject();

		static void SeedShop(Player p) {
			SeedLobby(p);
			p.UsedOrderIds ??= new List<string>();
			p.CoinLogs ??= new List<CoinLog>();
			p.AbilityItems ??= GenData["ability_items"].AsObject().ToDictionary(kv => kv.Key, kv => (int)kv.Value["cnt"]);
		}

		// null: not a path of this part.
		static JsonObject Shop(string path, JsonObject post, JsonObject get, State state) {
			if (!path.StartsWith("api_coin/") && !path.StartsWith("api_birthday/") && !path.StartsWith("api_change-generation/")
				&& path != "api_status/confirm-stamina" && path != "api_status/recovery-stamina"
				&& path != "api_avatar/info-by-character") return null;
			Player p = state.BySession(Str(post, "session_id"));
			if (p == null) return Fail(401, "no session");
			SeedShop(p);
			JsonObject answer = ShopAnswer(path, post, get, state, p);
			state.Save();
			return answer;
		}

		static JsonObject ShopAnswer(string path, JsonObject post, JsonObject get, State state, Player p) {
			switch (path) {
			case "api_coin/item-list": {
				var rows = new JsonObject();
				int i = 1;
				foreach (JsonNode pack in ShopData["products"].AsArray()) {
					JsonObject row = pack.DeepClone().AsObject();
					row["add_point_total"] = (int)pack["add_point"] + (int)pack["add_point_free"];
					rows[(i++).ToString()] = row;
				}
				return Ok(("product_data", rows));
			}
			case "api_coin/able-buy-info": {
				DateTime now = ParseTime(Str(post, "now_time"));
				var (ableEn, age, notice) = Limits(p, now);
				return Ok(("birthday", p.Birthday), ("age", age), ("is_notice", notice), ("able_buy_en", ableEn),
					("able_buy_coin", (int)ShopData["coin_hold_limit"]), ("buy_en_this_month", p.BuyMonth == now.ToString("yyyy/MM") ? p.BuyEnThisMonth : 0));
			}
			case "api_birthday/update": {
				string b = Str(post, "birthday") ?? "";
				if (!DateTime.TryParseExact(b, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d) || d > DateTime.Now)
					return Fail(1000, "bad birthday");
				p.Birthday = b;
				return Ok(("birthday", b));
			}
			case "api_coin/purchase-init": {
				JsonNode pack = Product(Str(post, "product_id"));
				if (pack == null) return Fail(1000, "unknown product");
				var (ableEn, _, _) = Limits(p, DateTime.Now);
				int limit = (int)ShopData["coin_hold_limit"];
				if (p.Birthday == "" || (ableEn != -1 && (int)pack["product_price_num"] > ableEn) || (limit != -1 && p.Coin + p.FreeCoin >= limit))
					return Fail(1000, "over the purchase limit");
				p.PendingProductId = (string)pack["product_id"];
				return Ok(("product_id", p.PendingProductId));
			}
			case "api_coin/purchase-android": {
				// The signature cannot be checked here (no store key): the purchase data must name the pending product, once per order.
				JsonObject data;
				try { data = JsonNode.Parse(Str(post, "data") ?? "") as JsonObject; } catch (JsonException) { data = null; }
				string productId = data == null ? null : Str(data, "productId"), order = data == null ? null : Str(data, "orderId");
				JsonNode pack = Product(productId);
				if (pack == null || productId != p.PendingProductId || string.IsNullOrEmpty(order) || p.UsedOrderIds.Contains(order))
					return Fail(1000, "purchase not verified");
				p.PendingProductId = null;
				p.UsedOrderIds.Add(order);
				p.Coin += (int)pack["add_point"];
				p.FreeCoin += (int)pack["add_point_free"];
				string month = DateTime.Now.ToString("yyyy/MM");
				p.BuyEnThisMonth = (p.BuyMonth == month ? p.BuyEnThisMonth : 0) + (int)pack["product_price_num"];
				p.BuyMonth = month;
				Log(p, (string)pack["product_name"], (int)pack["add_point"] + (int)pack["add_point_free"], (string)pack["product_price"]);
				return Ok(("coin", p.Coin), ("free_coin", p.FreeCoin), ("total_coin", p.Coin + p.FreeCoin));
			}
			case "api_coin/used-history": {
				int size = (int)ShopData["history_page_size"];
				int page = Math.Max(1, int.TryParse(Str(post, "page"), out int n) ? n : 1);
				var rows = new JsonObject();
				int i = 1;
				foreach (CoinLog l in Enumerable.Reverse(p.CoinLogs).Skip((page - 1) * size).Take(size))
					rows[(i++).ToString()] = JsonSerializer.SerializeToNode(l, State.Options);
				return Ok(("exist_next_page", p.CoinLogs.Count > page * size ? 1 : 0), ("product_data", rows));
			}
			case "api_status/confirm-stamina": {
				int cost = (int)ShopData["stamina_recovery_coin"];
				return Ok(("charged_cnt", cost), ("coin", p.Coin + p.FreeCoin), ("enable_buy", cost), ("full_stamina", p.MaxStamina),
					("is_full", p.Stamina >= p.MaxStamina ? 1 : 0), ("recovery_stamina_cnt", Math.Max(0, p.MaxStamina.Value - p.Stamina.Value)),
					("free_play_cnt", p.FreePlayCnt));
			}
			case "api_status/recovery-stamina": {
				int cost = (int)ShopData["stamina_recovery_coin"];
				if (p.Stamina >= p.MaxStamina) return Fail(1019, "stamina is full");
				if (p.FreePlayCnt > 0) p.FreePlayCnt--;
				else if (p.Coin + p.FreeCoin < cost) return Fail(1006, "not enough coins");
				else {
					// Free coins are spent first.
					int free = Math.Min(cost, p.FreeCoin.Value);
					p.FreeCoin -= free;
					p.Coin -= cost - free;
					Log(p, (string)ShopData["stamina_recovery_name"], -cost, "");
				}
				p.Stamina = p.MaxStamina;
				return Ok(("stamina", p.Stamina), ("coin", p.Coin), ("free_coin", p.FreeCoin), ("total_coin", p.Coin + p.FreeCoin));
			}
			case "api_avatar/info-by-character":
				// A battle's NPC member, or a player.
				if (state.ById(Str(post, "character_id")) == null && BattleRoom.Npc(Str(post, "character_id")) is JsonObject npc)
					return Ok(("self_character", npc));
				return Answer("api_avatar/info", new JsonObject { ["session_id"] = p.SessionId, ["user_id"] = Str(post, "character_id") }, get, state);
			case "api_change-generation/info": {
				JsonObject me = Character(p, state), fiance = Fiance(p, state);
				// The gender chosen already (set-gender) if any, else the player's; the other gender is recommended.
				return Ok(("gender", p.NewGender > 0 ? p.NewGender : p.Gender), ("recommend_gender", 3 - p.Gender),
					("my_avatar", me), ("fiance_avatar", fiance), ("gender_bonus", GenData["gender_bonus"].DeepClone()));
			}
			case "api_change-generation/set-gender": {
				int gender = int.TryParse(Str(post, "gender"), out int g) ? g : 0;
				if (gender != 1 && gender != 2) return Fail(1035, "no gender chosen");
				JsonObject fiance = Fiance(p, state);
				int[] skills = GenData["skills"].AsArray().Select(s => (int)s).ToArray();
				if (p.NewGender == 0) {
					// The newborn: parts of categories 5-11 from the player (even types) and the fiance (odd types), the rest as the player's.
					JsonObject mine = Character(p, state)["avatar"].AsObject(), theirs = fiance["avatar"].AsObject();
					p.NewAvatar = new Dictionary<string, Part>();
					foreach (var kv in p.Avatar) {
						JsonObject part = (kv.Value.Type % 2 == 0 ? mine : theirs)[kv.Key]?.AsObject();
						p.NewAvatar[kv.Key] = kv.Value.Type >= 5 && part != null
							? new Part { Type = kv.Value.Type, MngId = (string)part["mng_id"], Color = (int)part["color"] }
							: new Part { Type = kv.Value.Type, MngId = kv.Value.MngId, Color = kv.Value.Color, MotionType = kv.Value.MotionType };
					}
					p.AbilityChoice = new[] { p.PersonAbility, (int)fiance["person_ability"], skills[(p.GenerationCnt + p.PersonAbility) % skills.Length] };
				}
				p.NewGender = gender;
				var items = new JsonObject();
				foreach (var kv in p.AbilityItems)
					items[kv.Key] = new JsonObject { ["item_id"] = int.Parse(kv.Key), ["cnt"] = kv.Value, ["max"] = (int)GenData["ability_items"][kv.Key]["max"] };
				var avatar = new JsonObject();
				foreach (var kv in p.NewAvatar.Where(kv => kv.Value.Type >= 5))
					avatar[kv.Key] = new JsonObject { ["type"] = kv.Value.Type, ["mng_id"] = kv.Value.MngId, ["color"] = kv.Value.Color };
				return Ok(("person_ability_items", items), ("person_ability", Abilities(p)), ("avatar", avatar));
			}
			case "api_change-generation/use-person-ability-item": {
				string id = Str(post, "id") ?? "";
				if (p.NewGender == 0) return Fail(1036, "no gender chosen");
				if (!p.AbilityItems.TryGetValue(id, out int cnt) || cnt <= 0) return Fail(1000, "no such item");
				p.AbilityItems[id] = cnt - 1;
				// The item draws the player's own skill and the new one again, in the order of the game data's skill list.
				int[] skills = GenData["skills"].AsArray().Select(s => (int)s).ToArray();
				p.AbilityChoice[0] = skills[(Array.IndexOf(skills, p.AbilityChoice[0]) + 1) % skills.Length];
				p.AbilityChoice[2] = skills[(Array.IndexOf(skills, p.AbilityChoice[2]) + 2) % skills.Length];
				return Ok(("my", p.AbilityChoice[0]), ("new", p.AbilityChoice[2]));
			}
			case "api_change-generation/execute": {
				int choice = int.TryParse(Str(post, "personal_ability"), out int c) ? c : 0;
				if (p.NewGender == 0) return Fail(1036, "no gender chosen");
				if (choice < 1 || choice > 3) return Fail(1036, "no skill chosen");
				JsonObject bonus = GenData["gender_bonus"].AsObject();
				if (p.NewGender == 3 - p.Gender && (int)bonus["item_type"] == 4) p.FreeCoin += (int)bonus["item_cnt"];
				int maxStamina = p.MaxStamina.Value, hp = p.Hp, dex = Dexterity(p), sub = SubEquipment(p.GenerationCnt);
				p.GenerationCnt++;
				p.Gender = p.NewGender;
				p.PersonAbility = p.AbilityChoice[choice - 1];
				p.Hp += (int)GenData["hp_up"];
				p.MaxStamina += (int)GenData["stamina_up"];
				p.Stamina = p.MaxStamina;
				foreach (var kv in p.DexterityList) kv.Value["pnt"] += (int)GenData["dexterity_up"];
				var got = new JsonObject();
				foreach (var kv in p.NewAvatar) {
					if (kv.Value.Type >= 5 && p.Avatar[kv.Key].MngId != kv.Value.MngId)
						got[(got.Count + 1).ToString()] = new JsonObject { ["id"] = got.Count + 1, ["mng_id"] = kv.Value.MngId, ["type"] = kv.Value.Type, ["rarity"] = 1 };
					p.Avatar[kv.Key] = kv.Value;
				}
				p.NewGender = 0;
				p.NewAvatar = null;
				p.AbilityChoice = null;
				int money = (int)GenData["inherited_coin"];
				p.FreeCoin += money;
				return Ok(("before_dexterity_cnt", dex), ("before_stamina", maxStamina), ("before_hp", hp), ("before_sub_equipment_cnt", sub),
					("after_dexterity_cnt", Dexterity(p)), ("after_stamina", p.MaxStamina), ("after_hp", p.Hp), ("after_sub_equipment_cnt", SubEquipment(p.GenerationCnt)),
					("generation_cnt", p.GenerationCnt), ("dexterity_type", p.EquipmentType), ("money", money), ("name", p.Name),
					("self_character", Character(p, state)), ("get_avatar", got));
			}
			}
			return Ok();
		}

		static JsonNode Product(string productId) {
			return ShopData["products"].AsArray().FirstOrDefault(x => (string)x["product_id"] == productId);
		}

		static DateTime ParseTime(string text) {
			return DateTime.TryParseExact(text, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) ? t : DateTime.Now;
		}

		// The monthly spending limit by age (-1: none), the age, and is_notice (1: a minor, whose parents must consent).
		static (int, int, int) Limits(Player p, DateTime now) {
			if (!DateTime.TryParseExact(p.Birthday, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime b)) return (0, 0, 0);
			int age = now.Year - b.Year - (now.Month < b.Month || (now.Month == b.Month && now.Day < b.Day) ? 1 : 0);
			int spent = p.BuyMonth == now.ToString("yyyy/MM") ? p.BuyEnThisMonth : 0;
			foreach (JsonNode l in ShopData["age_limits"].AsArray())
				if (age < (int)l["under_age"]) return (Math.Max(0, (int)l["en_per_month"] - spent), age, 1);
			return (-1, age, 0);
		}

		static void Log(Player p, string name, int coins, string price) {
			DateTime now = DateTime.Now;
			p.CoinLogs.Add(new CoinLog { CreatedDay = now.ToString("yyyy/MM/dd"), CreatedTime = now.ToString("HH:mm"), ProductName = name,
				AddPoint = (coins > 0 ? "+" : "") + coins, ProductPrice = price });
		}

		static JsonObject Character(Player p, State state) {
			JsonObject info = Answer("api_avatar/info", new JsonObject { ["session_id"] = p.SessionId, ["user_id"] = p.UserId }, new JsonObject(), state);
			JsonObject c = info["self_character"].AsObject();
			info.Remove("self_character");
			foreach (string k in new[] { "coin", "free_coin", "stamina", "max_stamina", "free_play_cnt", "birthday", "buy_month", "buy_en_this_month", "pending_product_id", "used_order_ids", "coin_logs",
				"new_avatar", "ability_choice", "ability_items", "fiance_id", "new_gender" }) c.Remove(k);
			return c;
		}

		// The fiance: the player of FianceId, else the game data's partner (of the other gender, with the player's series),
		// named as the NPC member of FianceId if it is one.
		static JsonObject Fiance(Player p, State state) {
			Player f = state.ById(p.FianceId);
			if (f != null && f != p) return Character(f, state);
			JsonObject c = Character(p, state);
			JsonObject partner = GenData["partner"].AsObject(), npc = BattleRoom.Npc(p.FianceId);
			c["user_id"] = npc?["user_id"]?.ToString() ?? "0";
			c["name"] = npc?["name"]?.ToString() ?? (string)partner["name"];
			c["gender"] = npc?["gender"]?.GetValue<int>() ?? 3 - p.Gender;
			c["person_ability"] = (int)partner["person_ability"];
			foreach (var kv in partner["avatar"].AsObject()) c["avatar"][kv.Key]["mng_id"] = (string)kv.Value;
			return c;
		}

		static JsonObject Abilities(Player p) {
			return new JsonObject { ["my"] = p.AbilityChoice[0], ["fiance"] = p.AbilityChoice[1], ["new"] = p.AbilityChoice[2] };
		}

		static int Dexterity(Player p) {
			return p.DexterityList.Values.Sum(d => d["pnt"]);
		}

		static int SubEquipment(int generation) {
			return Math.Min((int)GenData["sub_equipment_max"], generation);
		}
	}
}
