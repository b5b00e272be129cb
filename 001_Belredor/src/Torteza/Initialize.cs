/*
 * Static startup steps that Main.Awake calls in the order InitDevices, InitSystems, InitGame: they
 * set the frame and time settings, start the native HTTP client and native system info, hold the
 * wake lock, and remove the 2D layer from the main camera.
 */
using Torteza.Net;

namespace Torteza
{
	public class Initialize
	{
		/// <summary>
		/// 開始直後にネイティブ機能の初期化を行う
		/// </summary>
		public static void InitSystems()
		{
			NativeSystemInfo systemInfo = NativeSystemInfo.GetInstance(AppConfig.BuildTarget);
			systemInfo.Initialize();

			systemInfo.SetWakeLock(true);
		}

		public static void InitDevices()
		{
			// 表示FPS
			UnityEngine.Application.targetFrameRate = AppConfig.FrameRate;

			// 一定時間以上動作するとUnityの処理を留め(無効になる)アニメーションが飛んだり、キャラが擦り抜けてしまう。
			UnityEngine.Time.maximumDeltaTime = 0.1f;
			// Physics runs at 30 steps per second, and setting vSyncCount to 0 lets Unity use
			// targetFrameRate.
			UnityEngine.Time.fixedDeltaTime = 1.0f / 30.0f;
			UnityEngine.QualitySettings.vSyncCount = 0;

			// ネイティブのクライアント初期化
			Torteza.Net.Http.Init();
		}

		/// <summary>
		/// ゲームの初期化
		/// </summary>
		public static void InitGame()
		{
			// メインカメラの描画対象から2Dレイヤーを外す
			if (UnityEngine.Camera.main != null)
			{
				// The & 31 keeps the shift in range; if no "2D" layer exists, NameToLayer gives -1
				// and -1 & 31 = 31, so layer 31 is cleared.
				UnityEngine.Camera.main.cullingMask &= ~(1 << (UnityEngine.LayerMask.NameToLayer("2D") & 31));
			}
		}
	}
}
