// Stand-in for the game server's API paths of the Lobby, header, menu, footer, notices, presents, login bonus, profile, stamps, missions (jobs B).
using System.Text.Json.Nodes;

namespace GameServer {
	public static partial class Api {
		// null: not a path of this part.
		static JsonObject Lobby(string path, JsonObject post, JsonObject get, State state) {
			switch (path) {
			default:
				return null;
			}
		}
	}
}
