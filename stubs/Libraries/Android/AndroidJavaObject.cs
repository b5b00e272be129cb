// Stand-in for Unity's Android Java bridge and the device's Java classes the game names, answered from this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine {
	public class AndroidJavaObject : IDisposable {
		internal readonly string className;
		internal readonly Dictionary<string, object[]> state = new Dictionary<string, object[]>();	// web view: last arguments per call

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public void Call(string methodName, params object[] args) { AndroidDevice.Invoke(this, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return AndroidDevice.Invoke(this, methodName, args) is T t ? t : default; }
		public void CallStatic(string methodName, params object[] args) { AndroidDevice.Invoke(this, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return AndroidDevice.Invoke(this, methodName, args) is T t ? t : default; }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject {
		public AndroidJavaClass(string className) : base(className) { }
	}

	// The Java side: answers by class and method name; unknown ones give default and log one line.
	internal static class AndroidDevice {
		// Android's advertising id when none is available (no Google Play services here).
		const string NoAdvertisingId = "00000000-0000-0000-0000-000000000000";
		static readonly HashSet<string> unanswered = new HashSet<string>();
		internal static readonly List<string> notifications = new List<string>();	// local notifications, only recorded
		static bool hardwareAcceleration;

		internal static object Invoke(AndroidJavaObject o, string m, object[] a) {
			a = a ?? new object[0];
			switch (o.className) {
			case "jp.co.torteza.norratro_alliance.SystemInfo":
				switch (m) {
				case "GetUUID": return a.Length > 0 && a[0] is true ? NoAdvertisingId : DeviceId();
				case "getDataDirectory": return Application.persistentDataPath;
				case "getFreeStorageSize": return FreeMegabytes(a.Length > 0 ? a[0] as string : null);
				case "checkTerminalIllegal": return false;
				case "saveHardwareAcceleration": hardwareAcceleration = a.Length > 0 && a[0] is true; return true;
				case "isEnabledHardwareAcceleration": return hardwareAcceleration;
				case "Init": case "SetDebugDomain": case "SetBuildTarget": case "setFinishActivityOnPause":
				case "setNotFinishActivityOnPause": case "startPowerManager": case "endPowerManager": return null;
				}
				break;
			case "jp.co.torteza.util.PhoneInfo":
				if (m == "getNativeOsVersion") { var v = Environment.OSVersion.Version; return v.ToString(v.Build >= 0 ? 3 : 2); }
				if (m == "getNativeLocale") return Locale();
				break;
			case "jp.co.torteza.billing.v3.BillingManager":
			case "jp.co.torteza.norratro_alliance.TransactionManager":
				if (AndroidBilling.Handle(m, a, out object result)) return result;
				break;
			case "net.gree.unitywebview.WebViewPlugin":
				// draws nothing; keeps what it is told (url, margins, visibility, cookies...)
				o.state[m] = a;
				if (m == "LoadURL") Debug.Log("[WebView] " + a[0]);
				return m == "GetWebViewVersion" ? string.Empty : null;
			case "com.seltaria.sousei.localpush.LocalPushPlugin":
				if (m == "setNotification" || m == "cancelNotification") {
					lock (notifications) notifications.Add(m + " " + string.Join(" | ", a));
					return null;
				}
				break;
			case "com.seltaria.sousei.remotepush.GCMNotification":
				// no push service here: no device token, no pushes
				if (m == "Initialize") return string.Empty;
				if (m == "HasPushID") return false;
				if (m == "GetPushID" || m == "ClearPushID") return null;
				break;
			}
			lock (unanswered) {
				if (unanswered.Add(o.className + "." + m)) Debug.Log("[Android stand-in] no answer for " + o.className + "." + m + "; default returned");
			}
			return null;
		}

		internal static string Locale() { return CultureInfo.CurrentCulture.Name.Replace('-', '_'); }

		// Made once, kept in <STANDIN_DATA_DIR>/device-id.
		static string DeviceId() {
			string dir = Environment.GetEnvironmentVariable("STANDIN_DATA_DIR");
			if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), ".data");
			string path = Path.Combine(dir, "device-id");
			if (File.Exists(path)) {
				string id = File.ReadAllText(path).Trim();
				if (id.Length > 0) return id;
			}
			Directory.CreateDirectory(dir);
			string made = Guid.NewGuid().ToString();
			File.WriteAllText(path, made);
			return made;
		}

		static double FreeMegabytes(string path) {
			try {
				string p = !string.IsNullOrEmpty(path) && Directory.Exists(path) ? path : Application.persistentDataPath;
				return new DriveInfo(Path.GetFullPath(p)).AvailableFreeSpace / (1024.0 * 1024.0);
			} catch (Exception) {
				return 0;
			}
		}
	}

	// The billing plugin (BillingManager / TransactionManager): no Google Play billing here, so a purchase
	// fails after the game's start API and nothing is owned. Answers reach the game's "PurchaseManager"
	// object as UnitySendMessage would, at the next frame. The game drops a failed start or payment API without telling
	// the plugin, so a purchase whose API answer has not come within ApiWait seconds fails, as the store's own wait would.
	public static class AndroidBilling {
		const float ApiWait = 60f;
		static volatile bool playing;
		static float? deadline;
		static string testData, testSignature;

		// Tests only: the next purchase goes through with this purchase data and signature (sent to the game's payment API).
		public static void SetPurchaseForTest(string data, string signature) {
			testData = data;
			testSignature = signature;
		}

		internal static bool Handle(string m, object[] a, out object result) {
			result = null;
			string arg = a.Length > 0 ? a[0] as string : null;
			switch (m) {
			case "staticInitilalize": return true;
			case "getIsPlaying":
				if (playing && deadline < Time.realtimeSinceStartup) {
					deadline = null;
					SendToGame("OnErrorRequestPurchaseForAndroid", "");
				}
				result = playing;
				return true;
			case "start":
				playing = true;
				deadline = Time.realtimeSinceStartup + ApiWait;
				SendToGame("RequestPaymentStartApi", "product_id=" + arg + "&locale=" + AndroidDevice.Locale());
				return true;
			case "_onEndApiPaymentStart":
				deadline = null;
				if (Succeeded(arg) && testData != null) {
					string d = testData, s = testSignature;
					testData = testSignature = null;
					deadline = Time.realtimeSinceStartup + ApiWait;
					SendToGame("RequestPaymentPurchaseApiForAndroid", "data=" + Uri.EscapeDataString(d) + "&signature="
						+ Uri.EscapeDataString(s ?? "") + "&locale=" + AndroidDevice.Locale());
				} else {
					SendToGame("OnErrorRequestPurchaseForAndroid", "");
				}
				return true;
			case "_onEndApiPaymentPurchase":
				deadline = null;
				SendToGame(Succeeded(arg) ? "OnCompleteRequestPurchaseForAndroid" : "OnErrorRequestPurchaseForAndroid", "");
				return true;
			case "restore":	// nothing owned: nothing to restore
				playing = false;
				deadline = null;
				SendToGame("OnCloseNativeDialog", "");
				return true;
			case "openAlertDialog":	// nobody to tap it: closes at once
				Debug.Log("[Android billing] dialog: " + string.Join(" / ", a));
				playing = false;
				SendToGame("OnCloseNativeDialog", "");
				return true;
			}
			return false;
		}

		static bool Succeeded(string response) {
			return MiniJSON.Json.Deserialize(response) is IDictionary<string, object> d && d.TryGetValue("result", out var r) && r?.ToString() == "1";
		}

		static void SendToGame(string method, string message) {
			EngineHost.Post(() => {
				var go = GameObject.Find("PurchaseManager");
				if (go == null) Debug.Log("[Android billing] SendMessage: object PurchaseManager not found");
				else go.SendMessage(method, message);
			});
		}
	}
}
