// Stand-in for the game server's player database: a small JSON file of players and the maintenance notice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace GameServer {
	public class Part {
		public int Type { get; set; }
		public string MngId { get; set; }
		public int Color { get; set; } = 1;
		public int MotionType { get; set; }
	}

	public partial class Player {
		public string UserId { get; set; }
		public string AuthTokenId { get; set; }
		public string SessionId { get; set; }
		public string DeviceId { get; set; }
		public string UserCode { get; set; }
		public string Name { get; set; } = "";
		public int Gender { get; set; } = 1;
		public int TutorialStep { get; set; }
		public int GenerationCnt { get; set; } = 1;
		public int Atk { get; set; } = 1;
		public int Def { get; set; }
		public int MAtk { get; set; }
		public int MDef { get; set; }
		public int Hp { get; set; } = 100;
		public long TotalPower { get; set; }
		public int EquipmentType { get; set; } = 1;
		public int LobbyGroup { get; set; }
		public int Attribute { get; set; } = 2;
		public int KitsunekoAttribute { get; set; } = 2;
		public bool VisibleHead { get; set; } = true;
		public string SelfIntroduction { get; set; } = "";
		public DateTime RegistDate { get; set; } = DateTime.Now;
		public string MigrationKey { get; set; }
		public Dictionary<string, Dictionary<string, int>> DexterityList { get; set; }
		public Dictionary<string, Dictionary<string, int>> AttributeList { get; set; }
		public Dictionary<string, Part> Avatar { get; set; }
	}

	// Maintenance lasts until the time the server was started with (--maintenance SECONDS); its notice is InfoLinkId.
	public class Maintenance {
		[JsonIgnore] public DateTime Until { get; set; }
		[JsonIgnore] public bool Active => DateTime.Now < Until;
		public int InfoLinkId { get; set; } = 1;
	}

	public partial class State {
		public static readonly JsonSerializerOptions Options = new JsonSerializerOptions {
			PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		// Answers and log lines: one line, '&' and non-ASCII text kept as they are.
		public static readonly JsonSerializerOptions Wire = new JsonSerializerOptions(Options) { WriteIndented = false };

		// The server's game data (GameData.json beside the program), read by the API parts and seeded into new players.
		public static readonly JsonObject Data = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "GameData.json"))).AsObject();

		public int NextUserId { get; set; } = 1;
		public List<Player> Users { get; set; } = new List<Player>();
		public Maintenance Maintenance { get; set; } = new Maintenance();

		string path;

		public static State Load(string path) {
			State s = File.Exists(path) ? JsonSerializer.Deserialize<State>(File.ReadAllText(path), Options) : new State();
			s.path = path;
			return s;
		}

		public void Save() {
			string dir = Path.GetDirectoryName(Path.GetFullPath(path));
			Directory.CreateDirectory(dir);
			string tmp = path + ".tmp";
			File.WriteAllText(tmp, JsonSerializer.Serialize(this, Options));
			File.Move(tmp, path, true);
		}

		public static string NewToken() {
			return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
		}

		public Player BySession(string sessionId) {
			return string.IsNullOrEmpty(sessionId) ? null : Users.FirstOrDefault(u => u.SessionId == sessionId);
		}
		public Player ByToken(string token) {
			return string.IsNullOrEmpty(token) ? null : Users.FirstOrDefault(u => u.AuthTokenId == token);
		}
		public Player ById(string userId) {
			return string.IsNullOrEmpty(userId) ? null : Users.FirstOrDefault(u => u.UserId == userId);
		}

		// A new player with the game's own starting avatar set (PlayerData.LoadAvatarSeries("j00001")).
		public Player NewPlayer(string deviceId) {
			var p = new Player {
				UserId = (NextUserId++).ToString(),
				AuthTokenId = NewToken(),
				SessionId = NewToken(),
				DeviceId = deviceId ?? "",
				TutorialStep = 1,
				UserCode = Convert.ToHexString(RandomNumberGenerator.GetBytes(4)),
				DexterityList = new Dictionary<string, Dictionary<string, int>>(),
				AttributeList = new Dictionary<string, Dictionary<string, int>>(),
				Avatar = new Dictionary<string, Part>(),
			};
			for (int t = 1; t <= 5; t++) p.DexterityList[t.ToString()] = new Dictionary<string, int> { { "type", t }, { "pnt", 0 } };
			for (int a = 1; a <= 6; a++) p.AttributeList[a.ToString()] = new Dictionary<string, int> { { "id", a }, { "pnt", 0 } };
			string[] keys = { "weapon", "head", "tops", "bottoms", "skin", "hairFront", "hairStyle", "eyebrow", "eye", "mouth", "faceDeco" };
			string[] ids = { "j99980", "j00001", "j00001", "j00001", "b00001", "f00001", "f00027", "f00053", "f00061", "f99996", "f99999" };
			for (int i = 0; i < keys.Length; i++)
				p.Avatar[keys[i]] = new Part { Type = i + 1, MngId = ids[i], MotionType = i == 0 ? 1 : 0 };
			Users.Add(p);
			return p;
		}
	}
}
