// Stand-in for UnityEngine.Social (the engine's social platform): nobody is signed in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms {
	public interface ILocalUser {
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	public interface ISocialPlatform {
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void ShowAchievementsUI();
	}

	// Authentication always fails: there is no account service on this machine.
	internal sealed class SignedOutUser : ILocalUser {
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { callback?.Invoke(false); }
	}

	/// <summary>
	/// Used when no platform is set. Unity's own local platform signs a local user in, but here
	/// authentication always fails.
	/// </summary>
	internal sealed class LocalPlatform : ISocialPlatform {
		readonly ILocalUser user = new SignedOutUser();
		public ILocalUser localUser { get { return user; } }
		public void ReportProgress(string achievementID, double progress, Action<bool> callback) { callback?.Invoke(false); }
		public void ShowAchievementsUI() { }
	}
}

namespace UnityEngine {
	public static class Social {
		static ISocialPlatform active;
		public static ISocialPlatform Active {
			get { return active ?? (active = new LocalPlatform()); }
			set { active = value; }
		}
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}
