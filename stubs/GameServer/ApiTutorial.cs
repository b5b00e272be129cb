// Stand-in for the game server's API paths of the tutorial and debug APIs (jobs F).
using System.Text.Json.Nodes;

namespace GameServer {
	public static partial class Api {
		// null: not a path of this part.
		static JsonObject Tutorial(string path, JsonObject post, JsonObject get, State state) {
			switch (path) {
			default:
				return null;
			}
		}
	}
}
