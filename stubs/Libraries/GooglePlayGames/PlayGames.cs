// Stand-in for the Google Play Games plugin: nobody is signed in, every request answers "not signed in".
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
	public class PlayGamesPlatform : ISocialPlatform {
		static PlayGamesPlatform instance;
		public static bool DebugLogEnabled;
		readonly ILocalUser user = new SignedOutUser();

		/// <summary>
		/// The configuration is ignored and any earlier instance is replaced, whereas the plugin
		/// builds its client from that configuration.
		/// </summary>
		public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration) {
			instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate() {
			if (instance == null) instance = new PlayGamesPlatform();
			Social.Active = instance;
			return instance;
		}

		public ILocalUser localUser { get { return user; } }
		public void SignOut() { }
		/// <summary>
		/// Both achievement calls fail at once, as they do for a signed-out player, and no progress
		/// is kept.
		/// </summary>
		public void IncrementAchievement(string achievementID, int steps, Action<bool> callback) { callback?.Invoke(false); }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public void ShowAchievementsUI() { }
	}
}

namespace GooglePlayGames.BasicApi {
	public enum CommonStatusCodes { }
	public enum ResponseStatus { }
	public class PlayerStats { }

	public class PlayGamesClientConfiguration {
		public class Builder {
			public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
		}
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer {
	public class Invitation { }
}

namespace GooglePlayGames.BasicApi.Events {
	public interface IEvent { }
}

namespace GooglePlayGames.Native.PInvoke {
	public class PlatformConfiguration { }
}

// Java bindings of Google Play services (types only; nothing is called through them).
namespace Com.Google.Android.Gms.Common.Api {
	public class GoogleApiClient { }
	public class PendingResult<R> { }
	public class Status { }
}

namespace Com.Google.Android.Gms.Games.Stats {
	public interface PlayerStats { }
	public class Stats_LoadPlayerStatsResultObject { }
}
