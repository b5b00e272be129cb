// Stand-in for the game server's API paths of equipment, avatar, gasha, ability board, items, kitsuneko (jobs C).
using System.Text.Json.Nodes;

namespace GameServer {
	public static partial class Api {
		// null: not a path of this part.
		static JsonObject Menus(string path, JsonObject post, JsonObject get, State state) {
			switch (path) {
			default:
				return null;
			}
		}
	}
}
