// Stand-in for the Adjust SDK (install/event tracking): nothing is sent, the calls are only recorded.
using System.Collections.Generic;

namespace com.adjust.sdk {
	public enum AdjustEnvironment { Sandbox, Production }

	public class AdjustConfig {
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;
		internal bool sendInBackground, launchDeferredDeeplink;

		public AdjustConfig(string appToken, AdjustEnvironment environment) {
			this.appToken = appToken;
			this.environment = environment;
		}
		public void setSendInBackground(bool sendInBackground) { this.sendInBackground = sendInBackground; }
		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink) { this.launchDeferredDeeplink = launchDeferredDeeplink; }
	}

	public class AdjustEvent {
		internal readonly string eventToken;
		internal double? revenue;
		internal string currency;

		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
		public void setRevenue(double amount, string currency) {
			revenue = amount;
			this.currency = currency;
		}
	}

	public class Adjust {
		internal static AdjustConfig started;
		internal static readonly List<AdjustEvent> tracked = new List<AdjustEvent>();

		public static void start(AdjustConfig adjustConfig) { started = adjustConfig; }
		/// <summary>
		/// A null event is kept too, while the SDK refuses a missing event and only logs it.
		/// </summary>
		public static void trackEvent(AdjustEvent adjustEvent) { lock (tracked) tracked.Add(adjustEvent); }
	}
}
