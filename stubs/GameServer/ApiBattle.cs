// Stand-in for the game server's API paths of quests, stages and battle APIs (jobs E).
using System.Text.Json.Nodes;

namespace GameServer {
	public static partial class Api {
		// null: not a path of this part.
		static JsonObject Battle(string path, JsonObject post, JsonObject get, State state) {
			switch (path) {
			default:
				return null;
			}
		}
	}
}
