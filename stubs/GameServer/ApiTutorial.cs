// Stand-in for the game server's API paths of the tutorial and debug APIs (jobs F).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer {
	public partial class Player {
		public List<int> ClearedTutorialPanels { get; set; }
	}

	public static partial class Api {
		// Tutorial steps (the game's enum OmGlobalValues.Tutorial): each names the stage a restarted run resumes at.
		public const int StepStart = 1, StepBattleStart = 200, StepBattleEnd = 300, StepSexDecision = 400, StepNameDecision = 500,
			StepAvatarChange = 600, StepChangeGeneration = 800;

		// The tutorial's steps only go forward; 0 is "finished" and stays.
		public static void RaiseTutorialStep(Player p, int step) {
			if (p.TutorialStep > 0 && p.TutorialStep < step) p.TutorialStep = step;
		}

		static JsonObject TutorialData => State.Data["tutorial"].AsObject();

		// A player as api_avatar/info gives it.
		static JsonObject Character(Player p) {
			JsonObject c = JsonSerializer.SerializeToNode(p, State.Options).AsObject();
			foreach (string k in new[] { "auth_token_id", "session_id", "device_id", "cleared_tutorial_panels" }) c.Remove(k);
			return c;
		}

		// The one the new player meets in the tutorial battle (game data "tutorial.partner").
		static JsonObject Partner => TutorialData["partner"].DeepClone().AsObject();

		static JsonObject Member(JsonObject c) {
			return new JsonObject { ["user_id"] = c["user_id"].ToString(), ["character_id"] = c["user_id"].ToString(), ["name"] = c["name"].ToString(),
				["gender"] = c["gender"].GetValue<int>(), ["generation_cnt"] = c["generation_cnt"].GetValue<int>(), ["user_type"] = c["user_type"]?.GetValue<int>() ?? 0,
				["avatar"] = c["avatar"].DeepClone() };
		}

		// null: not a path of this part.
		static JsonObject Tutorial(string path, JsonObject post, JsonObject get, State state) {
			if (path == "api_debug_error/id") {
				// The debug menu asks for the answer a given error code gets.
				return int.TryParse(Str(post, "err_id"), out int code) ? Fail(code, "debug error " + code) : Fail(400, "err_id is not a number");
			}
			if (!path.StartsWith("api_tutorial_first/") && path != "api_tutorial_panel/clear") return null;
			Player p = state.BySession(Str(post, "session_id"));
			if (p == null) return Fail(3002, "not logged in");
			JsonObject answer;
			switch (path) {
			case "api_tutorial_panel/clear": {
				if (!int.TryParse(Str(post, "id"), out int id)) return Fail(400, "id is not a number");
				p.ClearedTutorialPanels ??= new List<int>();
				if (!p.ClearedTutorialPanels.Contains(id)) p.ClearedTutorialPanels.Add(id);
				answer = Ok();
				break;
			}
			case "api_tutorial_first/battle-clear": {
				if (p.TutorialStep <= 0 || p.TutorialStep > StepBattleEnd) return Fail(400, "the tutorial battle is over");
				JsonObject me = Member(Character(p)), partner = Member(Partner);
				var result = new JsonObject {
					["battle_group_id"] = "tutorial-" + p.UserId, ["name"] = TutorialData["quest_name"].ToString(),
					["game_money"] = TutorialData["game_money"].GetValue<int>(), ["rewards"] = new JsonObject(), ["clear_rewards"] = new JsonObject(),
					["user_list"] = new JsonObject { ["0"] = me, ["1"] = partner },
					["synchro_list"] = new JsonObject { ["0"] = new JsonObject { ["user_id_a"] = int.Parse(p.UserId),
						["user_id_b"] = int.Parse(partner["user_id"].ToString()), ["value"] = TutorialData["synchro"].GetValue<int>() } },
				};
				RaiseTutorialStep(p, StepSexDecision);
				answer = Ok(("result_data", result));
				break;
			}
			case "api_tutorial_first/battle-user-info": {
				JsonObject partner = Partner;
				string id = Str(post, "user_id");
				JsonObject c = id == p.UserId ? Character(p) : id == partner["user_id"].ToString() ? partner : null;
				if (c == null) return Fail(404, "user not found");
				answer = Ok(("self_character", c));
				break;
			}
			case "api_tutorial_first/change-generation-start":
				answer = Ok(("tutorial", new JsonObject { ["my_avatar"] = Character(p), ["fiance_avatar"] = Partner }));
				break;
			case "api_tutorial_first/gender": {
				int g = int.TryParse(Str(post, "gender"), out int v) ? v : 0;
				if (g != 1 && g != 2) return Fail(400, "gender must be 1 or 2");
				p.Gender = g;
				RaiseTutorialStep(p, StepNameDecision);
				answer = Ok();
				break;
			}
			case "api_tutorial_first/name": {
				string name = Str(post, "name") ?? "";
				if (name.Length < 2) return Fail(400, "name is too short");
				p.Name = name;
				RaiseTutorialStep(p, StepAvatarChange);
				answer = Ok();
				break;
			}
			case "api_tutorial_first/avatar": {
				var body = new JsonObject();
				foreach (JsonNode part in TutorialData["avatar_parts"].AsArray())
					if (part["gender"].GetValue<int>() == 0 || part["gender"].GetValue<int>() == p.Gender) body[part["id"].ToString()] = part.DeepClone();
				answer = Ok(("tutorial", new JsonObject { ["user_avatar_body"] = body, ["visible_head"] = p.VisibleHead ? 1 : 0, ["self_character"] = Character(p) }));
				break;
			}
			case "api_tutorial_first/avatar-set": {
				int[] types = Ints(post, "type"), ids = Ints(post, "avatar_id"), colors = Ints(post, "color");
				if (types.Length != ids.Length || types.Length != colors.Length) return Fail(400, "type, avatar_id and color differ in length");
				JsonArray parts = TutorialData["avatar_parts"].AsArray();
				for (int i = 0; i < types.Length; i++) {
					// Id 0: the part worn now, which the client knows only by its manage id.
					JsonNode part = parts.FirstOrDefault(x => x["id"].GetValue<int>() == ids[i] && x["type"].GetValue<int>() == types[i]);
					if (part == null && ids[i] != 0) return Fail(400, "no avatar part " + ids[i] + " of type " + types[i]);
					Part worn = p.Avatar.Values.FirstOrDefault(x => x.Type == types[i]);
					if (worn != null) {
						worn.MngId = part?["mng_id"].ToString() ?? worn.MngId;
						worn.Color = colors[i];
					}
				}
				RaiseTutorialStep(p, StepChangeGeneration);
				answer = Ok();
				break;
			}
			case "api_tutorial_first/change-generation":
				// The child takes over: the tutorial's one change of generation.
				if (p.TutorialStep > 0) p.GenerationCnt = 2;
				answer = Ok(("tutorial", Character(p)));
				break;
			case "api_tutorial_first/finish":
				if (p.TutorialStep <= 0) return Fail(400, "the tutorial is over");
				p.TutorialStep = 0;
				answer = Ok();
				break;
			default:
				return null;
			}
			state.Save();
			return answer;
		}

		// An int array the client posts as a JSON array (or a single value).
		static int[] Ints(JsonObject o, string key) {
			JsonNode n = o[key];
			if (n is JsonArray a) return a.Select(x => int.Parse(x.ToString())).ToArray();
			return n == null ? new int[0] : new[] { int.Parse(n.ToString()) };
		}
	}
}
