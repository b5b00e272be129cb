// Stand-in for the game server's API paths of quests, stages and battle APIs (jobs E).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer {
	public partial class Player {
		// "questId-stageId" of every stage cleared.
		public List<string> ClearedStages { get; set; }
		// The last battle's result (result_data), and whether its rewards are in the state yet.
		public JsonObject BattleResult { get; set; }
		public bool BattleResultApplied { get; set; }
	}

	public static partial class Api {
		// null: not a path of this part.
		static JsonObject Battle(string path, JsonObject post, JsonObject get, State state) {
			if (!path.StartsWith("api_quest/") && !path.StartsWith("api_battle/")) return null;
			Player p = state.BySession(Str(post, "session_id"));
			if (p == null) return Fail(3002, "not logged in");
			SeedBattle(p);
			switch (path) {
			case "api_quest/list":
			case "api_quest/list-multi": {
				bool multi = path.EndsWith("multi");
				var quests = new JsonObject();
				foreach (var (id, q) in Quests(multi ? 2 : 1)) {
					int cleared = p.ClearedStages.Count(s => s.StartsWith(StageKey(multi, id, "")));
					var o = new JsonObject { ["id"] = int.Parse(id), ["quest_type"] = q["quest_type"].GetValue<int>(), ["user_stage_id"] = cleared,
						["enabled_play"] = p.ClearedStages.Count >= (q["open_condition_cnt"]?.GetValue<int>() ?? 0) ? 1 : 0,
						["name"] = q["name"].ToString(), ["background_id"] = q["background_id"].GetValue<int>(),
						["attribute"] = q["attribute"].GetValue<int>(), ["is_new"] = cleared == 0 ? 1 : 0 };
					foreach (string k in new[] { "priority", "open_condition_cnt", "banner_name", "banner_name_top", "highlight" })
						if (q[k] != null) o[k] = q[k].DeepClone();
					quests[quests.Count.ToString()] = o;
				}
				return Ok(("is_tutorial", p.TutorialStep > 0 ? 1 : 0), ("quest", quests));
			}
			case "api_quest/list-stage":
			case "api_quest/list-stage-multi": {
				bool multi = path.EndsWith("multi");
				string questId = Str(post, "quest_id");
				JsonNode quest = State.Data[multi ? "multi_quests" : "quests"][questId ?? ""];
				if (quest == null) return Fail(404, "no quest " + questId);
				var stages = new JsonObject();
				bool open = true;
				foreach (var (id, node) in quest["stages"].AsObject()) {
					JsonObject s = node.AsObject();
					bool clear = p.ClearedStages.Contains(StageKey(multi, questId, id));
					var o = new JsonObject { ["id"] = int.Parse(id), ["quest_id"] = int.Parse(questId),
						["enabled_play"] = open ? 1 : 0, ["highlight_type"] = open && !clear ? 2 : 0, ["stamina"] = s["stamina"].GetValue<int>(),
						["is_clear"] = clear ? 1 : 0, ["is_new"] = open && !clear ? 1 : 0, ["progress"] = 0,
						["wave_size"] = s["waves"].AsArray().Count, ["name"] = s["name"].ToString(), ["stage_type"] = s["stage_type"].GetValue<int>(),
						["background_id"] = s["background_id"].GetValue<int>(), ["advantageous_attributes"] = RewardList(s["advantageous_attributes"]),
						["rewards"] = RewardList(s["rewards"]), ["first_rewards"] = RewardList(s["first_rewards"]) };
					if (s["banner_name"] != null) o["banner_name"] = s["banner_name"].ToString();
					stages[stages.Count.ToString()] = o;
					open = clear;
				}
				return Ok(("stage", stages));
			}
			case "api_battle/start": {
				JsonObject s = FindStage(false, Str(post, "quest_id"), Str(post, "quest_stage_id"));
				if (s == null) return Fail(404, "no stage " + Str(post, "quest_id") + "-" + Str(post, "quest_stage_id"));
				int cost = s["stamina"].GetValue<int>();
				if (p.Stamina < cost) return Fail(1003, "not enough stamina");
				p.Stamina -= cost;
				state.Save();
				return Ok(("stamina", p.Stamina), ("max_stamina", p.MaxStamina));
			}
			case "api_battle/result": {
				// The emulator's result: the player's last battle result, as the battle room gives it; after a battle
				// the server did not run (the emulator's is offline), a result with the player alone and nothing won.
				JsonObject r = TakeBattleResult(p, state) ?? new JsonObject { ["battle_group_id"] = "", ["name"] = "", ["game_money"] = 0,
					["rewards"] = new JsonObject(), ["clear_rewards"] = new JsonObject(), ["synchro_list"] = new JsonObject(),
					["user_list"] = new JsonObject { ["0"] = new JsonObject { ["character_id"] = p.UserId, ["user_id"] = p.UserId, ["name"] = p.Name,
						["generation_cnt"] = p.GenerationCnt, ["pos"] = 0, ["user_type"] = 1 } } };
				return Ok(("result_data", r));
			}
			default:
				return null;
			}
		}

		// Stamina, money and items are the lobby's numbers, seeded as the lobby seeds them.
		static void SeedBattle(Player p) {
			SeedLobby(p);
			p.ClearedStages ??= new List<string>();
		}

		// The quests of one quest type (1 solo, 2 multi, 3 honeymoon, 4 tutorial) in the game data's order.
		internal static IEnumerable<(string, JsonObject)> Quests(int type) {
			foreach (var kv in State.Data[type == 2 ? "multi_quests" : "quests"].AsObject())
				if (kv.Value["quest_type"].GetValue<int>() == type) yield return (kv.Key, kv.Value.AsObject());
		}

		internal static JsonObject FindStage(bool multi, string questId, string stageId) {
			return State.Data[multi ? "multi_quests" : "quests"][questId ?? ""]?["stages"]?[stageId ?? ""]?.AsObject();
		}

		// How the player state names a stage: "questId-stageId", multi ones "m" + that.
		internal static string StageKey(bool multi, string questId, string stageId) => (multi ? "m" : "") + questId + "-" + stageId;

		// A JSON list as the client reads it: an object keyed "0", "1", ...
		internal static JsonObject RewardList(JsonNode list) {
			var o = new JsonObject();
			if (list is JsonArray a) foreach (JsonNode n in a) o[o.Count.ToString()] = n?.DeepClone();
			return o;
		}

		// Hands the player's last battle result out, adding its money and rewards to the state the first time.
		internal static JsonObject TakeBattleResult(Player p, State state) {
			SeedBattle(p);
			JsonObject r = p.BattleResult;
			if (r == null) return null;
			if (!p.BattleResultApplied) {
				p.GameMoney += r["game_money"].GetValue<int>();
				foreach (string list in new[] { "rewards", "clear_rewards" })
					foreach (var kv in r[list].AsObject()) {
						int type = kv.Value["item_type"].GetValue<int>(), cnt = kv.Value["item_cnt"].GetValue<int>();
						if (type == 5) p.GameMoney += cnt;
						else {
							string item = type + ":" + kv.Value["item_id"];
							p.Lobby.Items[item] = p.Lobby.Items.GetValueOrDefault(item) + cnt;
						}
					}
				string stage = r["stage_key"].ToString();
				if (!p.ClearedStages.Contains(stage)) p.ClearedStages.Add(stage);
				p.BattleResultApplied = true;
				state.Save();
			}
			return r;
		}

		// A finished battle's result for one player; first-clear rewards only while the stage is not cleared yet.
		internal static void SetBattleResult(Player p, JsonObject result, JsonNode firstRewards) {
			SeedBattle(p);
			string stage = result["stage_key"].ToString();
			result["clear_rewards"] = p.ClearedStages.Contains(stage) ? new JsonObject() : RewardList(firstRewards);
			p.BattleResult = result;
			p.BattleResultApplied = false;
		}
	}
}
