/*
 * Drives the download progress bar through a per-frame state machine. StartDownload arms it, and
 * Update then requests the server file list. The list callback clears old cache files
 * asynchronously and then requests either the boot pack or the full pack. While a pack loads, each
 * frame copies the loader's progress and file counts into the labels and resizes the gauge panel's
 * clip region. On success it holds a full bar briefly, swaps to the finished view, waits
 * sceneChengeTime seconds and reaches End; on failure it parks in ErrorDownload, which the owner
 * learns through IsPlaying and IsError.
 */
using UnityEngine;
using System;
using Torteza.Resource;

namespace Belredor.Scene.Download
{
	/// <summary>
	/// ダウンロードの進捗を表すビュー.
	/// </summary>
	public class DownloadBar : MonoBehaviour
	{
		/// <summary>
		/// 状態.
		/// </summary>
		private enum State
		{
			/// <summary>
			/// 無し.
			/// </summary>
			None,
			/// <summary>
			/// 開始.
			/// </summary>
			Start,
			/// <summary>
			/// サーバーからファイルリストのダウンロード.
			/// </summary>
			DownloadServerFileList,

			/// <summary>
			/// ブートパックをダウンロード.
			/// </summary>
			DownloadBootPack,

			/// <summary>
			/// フルパックをダウンロード.
			/// </summary>
			DownloaFullPack,

			/// <summary>
			/// エラーダウンロード.
			/// </summary>
			ErrorDownload,

			/// <summary>
			/// ストレージが足りていない.
			/// </summary>
			ErrorStorage,

			/// <summary>
			/// 完了状態に移るまでの時間.
			/// </summary>
			WaitComplete,

			/// <summary>
			/// シーンチェンジまで待機.
			/// </summary>
			SceneChangeWait,

			/// <summary>
			/// フェードアウト待機.
			/// </summary>
			FadeOut,

			/// <summary>
			/// 終わり.
			/// </summary>
			End,

		};

		/// <summary>
		/// Seconds between showing a full gauge and switching to the finished view; ToCompleteState
		/// loads it into updateDelay, which pauses the whole state machine while positive.
		/// </summary>
		private const float COMPLETE_WAIT_SECONDS = 0.2f;
		/// <summary>
		/// None does nothing each frame until StartDownload moves it to Start; the server-list
		/// callback also writes this field from outside Update.
		/// </summary>
		private State state = State.None;

		/// <summary>
		/// Chooses the full pack over the boot pack once the server list arrives; StartDownload
		/// overwrites whatever the inspector set.
		/// </summary>
		[SerializeField]
		private bool isFullPack = false; // フルパックかどうか.

		[SerializeField]
		private UILabel GaugeNumber;
		[SerializeField]
		private UILabel GaugePercent;
		[SerializeField]
		private UIPanel GaugeBarPanel;
		[SerializeField]
		private UILabel StatusLabel;

		/// <summary>
		/// Clip region of the gauge panel captured at Start (x and y centre, z width, w height),
		/// used as the 100% reference by GaugeBarRatio.
		/// </summary>
		float clipRangeW;
		float clipRangeX;
		float clipRangeY;
		float clipRangeZ;
		public GameObject DownloadNow;
		public GameObject DownloadEnd;
		/// <summary>
		/// Seconds spent in SceneChangeWait before the state becomes End and IsPlaying turns false.
		/// </summary>
		[SerializeField]
		private float sceneChengeTime = 1.5f;
		private float nowSceneChengeTime = 0.0f;

		// ローダー.
		private AesPackFileLoader packLoader = null;
		private bool isEnd = false;
		/// <summary>
		/// While positive, UpdateDownloadState only counts this down by Time.deltaTime and skips
		/// the state switch.
		/// </summary>
		private float updateDelay = 0.0f; // 演出用にずらす.
	
		/// <summary>
		/// 解放時に呼ぶ.
		/// </summary>
		void OnDestroy()
		{
			// Releases the pack loader if the bar is destroyed mid-download, then clears the field
			// so this code finds nothing to dispose a second time.
			if (packLoader != null) {
				packLoader.Dispose(true);
				packLoader = null;
			}
		}

		/// <summary>
		/// ゲージの初期設定.
		/// </summary>
		void GaugeBarInit()
		{
			// Must run before the first GaugeBarRatio call, since the ratio is applied to these
			// captured values rather than to the panel's current region.
			clipRangeW = GaugeBarPanel.finalClipRegion.w;
			clipRangeX = GaugeBarPanel.finalClipRegion.x;
			clipRangeY = GaugeBarPanel.finalClipRegion.y;
			clipRangeZ = GaugeBarPanel.finalClipRegion.z;
		}
		
		/// <summary>
		/// ゲージ更新.
		/// </summary>
		void GaugeBarRatio(float barRatio)
		{
			// Only values above 1 are clamped.
			if (barRatio > 1f) {
				barRatio = 1f;
			}
			// Scales the width by barRatio and shifts the centre left by half the lost width so
			// the left edge stays put: with x 0, width 400 and ratio 0.25 the centre becomes -150
			// and the width 100, leaving the left edge at -200.
			GaugeBarPanel.baseClipRegion = new Vector4(clipRangeX - (clipRangeZ - clipRangeZ * barRatio) / 2, clipRangeY,  clipRangeZ * barRatio, clipRangeW);
		}

		/// <summary>
		/// 初期化.
		/// </summary>
		void Start()
		{
			this.GaugeNumber.text = string.Format("{0}/{1}", 0, 0);
			this.GaugePercent.text = "0%";
			// GaugeBarInit has to come first because GaugeBarRatio works from the values it
			// captures.
			GaugeBarInit();
			GaugeBarRatio(0.0f);
			this.StatusLabel.text = Torteza.Localize.GetWord("download_file_check");
			DownloadNow.SetActive(true);
			DownloadEnd.SetActive(false);
		}

		/// <summary>
		/// 表示を更新する.
		/// </summary>
		void UpdateDownloadBarView()
		{
			float percent = 0.0f;
			int currentCount = 0;
			// With no loader yet these defaults show 0/1 and an empty bar.
			int maxCount = 1;
			if (packLoader != null) {
				percent = packLoader.GetProgress() * 100f;
				currentCount = packLoader.GetPackFileCurrentCount();
				maxCount = packLoader.GetPackFileMaxCount();
			}
			this.GaugeNumber.text = string.Format("{0}/{1}", currentCount, maxCount);
			// A non-positive percent is shown as still checking files; the else branch can use
			// packLoader because percent only rises above zero after a loader was read.
			if (percent <= 0) {
				this.StatusLabel.text = Torteza.Localize.GetWord("download_file_check");
				this.GaugePercent.text = "0%";
			} else {
				if (packLoader.IsUnpacking()) {
					this.StatusLabel.text = Torteza.Localize.GetWord("download_file_unpack");
				} else {
					this.StatusLabel.text = Torteza.Localize.GetWord("download_file_downloading");
				}
				// Two decimals, e.g. a progress of 0.4567 gives 45.67%.
				this.GaugePercent.text = string.Format("{0:F2}%", percent);
			}
			
			
			this.GaugeBarRatio(percent / 100f);
		}

		/// <summary>
		/// ダウンロード開始.
		/// </summary>
		public void StartDownload(bool _isFullPack)
		{
			// Only arms the machine; the server request is sent on the next Update that handles
			// the Start state.
			this.isFullPack = _isFullPack;
			this.state = State.Start;
		}

		/// <summary>
		/// ダウンロード中断.
		/// </summary>
		public void StopDownload()
		{
			// Jumps straight to End, so IsPlaying turns false at once, even mid-download.
			state = State.End;
		}

		/// <summary>
		/// まだ動いているかどうか.
		/// </summary>
		public bool IsPlaying()
		{
			return !(this.state == State.End);
		}

		/// <summary>
		/// エラー状態かどうか.
		/// </summary>
		public bool IsError()
		{
			return this.state == State.ErrorDownload;
		}

		/// <summary>
		/// キャッシュファイルを一旦、全てクリアする.
		/// </summary>
		/// <param name="callback">Callback.</param>
		private void RefreshCacheFile(Action callback)
		{
			ResourceManager.ClearOldCacheAssetFileAsync(callback);
		}

		/// <summary>
		/// サーバーのファイルリスト要求.
		/// </summary>
		private void RequestServerFileList()
		{
			// Completion arrives only through OnDoneServerFileList; the DownloadServerFileList
			// state does nothing per frame, so the machine waits there until that callback runs.
			ResourceManager.LoadServerAssetList(OnDoneServerFileList);
			state = State.DownloadServerFileList;
		}

		/// <summary>
		/// ブートパックファイル要求.
		/// </summary>
		private void RequestBootPackFile()
		{
			// The result is cast with as, so a loader of another type leaves packLoader null and
			// ProcessDownloadPack then treats the download as finished.
			packLoader = ResourceManager.DownloadPackFile("pack_boot_01.bin") as AesPackFileLoader;
			state = State.DownloadBootPack;
		}

		/// <summary>
		/// 全アセットパック.
		/// </summary>
		private void RequestFullPackFile()
		{
			packLoader = ResourceManager.DownloadPackFile("pack_all_01.bin") as AesPackFileLoader;
			state = State.DownloaFullPack;
		}

		/// <summary>
		/// ダウンロード完了に移動(演出用に待たせたり).
		/// </summary>
		private void ToCompleteState()
		{
			// Forces the bar to 100% even if the last progress reading was lower.
			GaugeBarRatio(1f);
			updateDelay = COMPLETE_WAIT_SECONDS;
			state = State.WaitComplete;
		}

		/// <summary>
		/// ダウンロード終了.
		/// </summary>
		private void ToEndState()
		{
			DownloadNow.SetActive(false);
			DownloadEnd.SetActive(true);
			state = State.SceneChangeWait;
			
		}

		/// <summary>
		/// サーバーのファイルリストを受け取った.
		/// </summary>
		/// <param name="result">If set to <c>true</c> result.</param>
		/// <param name="doneLoader">Done loader.</param>
		private void OnDoneServerFileList(bool result, AesBaseFileLoader doneLoader)
		{
			// On success the pack request waits until the old cache files are cleared; on failure
			// ErrorDownload is set, which UpdateDownloadState never leaves, so IsError keeps
			// reporting true.
			if (result) {
				RefreshCacheFile(()=> {
					// 古いキャッシュファイルの削除が終わったら呼ばれる.
					StartPackDownload();
				});

			} else {
				state = State.ErrorDownload;
			}
		}

		/// <summary>
		/// パックファイル受け取ってからのダウンロード開始.
		/// </summary>
		private void StartPackDownload()
		{
			if (isFullPack) {
				RequestFullPackFile();
			} else {
				RequestBootPackFile();
			}
		}

		/// <summary>
		/// ダウンロード中.
		/// </summary>
		private void ProcessDownloadPack()
		{
			// Refreshes the view every frame and moves on only once the loader reports done,
			// choosing error or completion from its IsError.
			if (packLoader != null) {
				UpdateDownloadBarView();
				if (packLoader.IsDone()) {
					if (packLoader.IsError()) {
						state = State.ErrorDownload;
					} else {
						ToCompleteState();
					}
				}
			} else {
				// ローダー作成していない.
				ToCompleteState();
			}
		}

		/// <summary>
		/// 完了待ち.
		/// </summary>
		private void WaitComplete()
		{
			// Reached only after the updateDelay set by ToCompleteState has run out, so the full
			// bar stays visible for about COMPLETE_WAIT_SECONDS.
			ToEndState();
		}

		/// <summary>
		/// シーンチェンジ待ち.
		/// </summary>
		private void SceneChangeWaitPack()
		{
			// Accumulates frame time; with the default 1.5 s at 60 fps this takes about 90 frames.
			this.nowSceneChengeTime += Time.deltaTime;
			if(this.nowSceneChengeTime >= this.sceneChengeTime){
				state = State.End;
			}
		}

		/// <summary>
		/// ダウンロードの細かい処理を実行します.
		/// </summary>
		private void UpdateDownloadState()
		{
			// 演出用の遅延処理.
			if (updateDelay > 0) {
				// Returning here also holds back the current state, including WaitComplete.
				updateDelay -= Time.deltaTime;
				return;
			}

			// 通常.
			switch (state) {
			case State.None:
				break;

			case State.Start:
				RequestServerFileList();
				break;

			case State.DownloadServerFileList:
				break;

			case State.DownloadBootPack:
			case State.DownloaFullPack:
				// ダウンロード中.
				ProcessDownloadPack();
				break;

			case State.WaitComplete:
				WaitComplete();
				break;

			case State.SceneChangeWait:
				SceneChangeWaitPack();
				break;

			// ErrorDownload, ErrorStorage, FadeOut and End land here and do nothing, so the
			// machine stays in them until StartDownload or StopDownload writes a new state.
			default:
				break;
			}
		}

		/// <summary>
		/// 更新.
		/// </summary>
		void Update()
		{
			UpdateDownloadState();
		}
	}
}
