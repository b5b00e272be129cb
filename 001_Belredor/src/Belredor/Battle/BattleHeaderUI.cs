/*
 * Fills in the battle header from the playing and stage data given to SetBattleData, which keeps
 * both references and redraws once; within this class nothing else redraws. UpdateView disables
 * the menu button in honeymoon and tutorial modes. It shows the current wave as a 1-based number
 * against the stage's wave count and picks a gauge sprite from the QTE percentage. At 100 percent
 * or more it shows the max sprite and starts a looping alpha pulse on the effect.
 */
using UnityEngine;
using System.Collections.Generic;
using Belredor.Battle;

namespace Belredor.Battle
{
	/// <summary>
	/// バトルヘッダー表示関連
	/// </summary>
	public class BattleHeaderUI : MonoBehaviour
	{
		private const string QTE_GAUGE_MAX_SPRITE = "battle_header_wave_pink6";

		[SerializeField]
		private UIButton menuBtn;

		[SerializeField]
		private UISprite	qteGaugeSprite;

		[SerializeField]
		private UISprite	qteGaugeEffect;

		[SerializeField]
		private OmNguiSpriteNumber	nowWaveNumber;

		[SerializeField]
		private OmNguiSpriteNumber	maxWaveNumber;

		/// <summary>
		/// Five steps below 100 percent, so each step covers 20 percent of the gauge.
		/// </summary>
		private static List<string>	qteGaugeSpriteList = new List<string>() {
			"battle_header_wave_gray",
			"battle_header_wave_pink1",
			"battle_header_wave_pink2",
			"battle_header_wave_pink3",
			"battle_header_wave_pink4"
		};

		private Belredor.Data.BattlePlayingData refPlayingData;

		private Belredor.Data.BattleStageData refStageData;

		[SerializeField]
		private List<UILabel> itemCountLabelList = new List<UILabel>();

		public void SetBattleData(Belredor.Data.BattlePlayingData _refPlayingData, Belredor.Data.BattleStageData _refStageData)
		{
			this.refPlayingData = _refPlayingData;
			this.refStageData = _refStageData;
			//表示更新
			UpdateView();
		}

		#region unity関数
		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{}

		/// <summary>
		/// Update
		/// </summary>
		void Update()
		{
		}
		#endregion

		/// <summary>
		/// 状態による表示更新
		/// </summary>
		private void UpdateView()
		{
			// Without a BattleManager instance no part of the view is updated, including the wave
			// numbers and the gauge.
			BattleManager manager = BattleManager.GetInstance();
			if (manager != null)
			{
				switch(manager.GetPlayMode())
				{
					case Belredor.Data.BattlePlayingData.Mode.Honeymoon:
					case Belredor.Data.BattlePlayingData.Mode.Tutorial:
						this.menuBtn.isEnabled = false;
						break;
					default:
						this.menuBtn.isEnabled = true;
						break;
				}

				#region WAVE数関連
				if (this.nowWaveNumber != null) {
					this.nowWaveNumber.SetValue (refPlayingData.GetWaveIndex () + 1);
				}

				if (this.maxWaveNumber != null) {
					this.maxWaveNumber.SetValue (refStageData.WaveDataTable.Count);
				}
				#endregion

				#region QTEゲージ
				if (this.qteGaugeSprite != null && this.qteGaugeEffect != null)
				{
					float per = refPlayingData.GetQtePercent();

					//一個あたりの量
					float one = 100f / qteGaugeSpriteList.Count;

					if (per >= 100f)
					{
						this.qteGaugeSprite.spriteName = QTE_GAUGE_MAX_SPRITE;

						PlayQteMaxEffect();
					}
					else
					{
						// Truncation picks the step: 45 percent divided by 20 gives index 2
						// (pink2), and 99.9 gives index 4.
						int index = (int)(per / one);       // いま入っている数
						this.qteGaugeSprite.spriteName = qteGaugeSpriteList[index];

						//エフェクトは隠す
						this.qteGaugeEffect.gameObject.SetActive(false);
					}
				}
				#endregion
			}
		}

		/// <summary>
		/// QTEがMAXの時のエフェクト
		/// </summary>
		private void PlayQteMaxEffect()
		{
			// Stopping any running tween first keeps repeated calls at max from stacking pulses.
			iTween.Stop(this.qteGaugeEffect.gameObject);

			this.qteGaugeEffect.gameObject.SetActive(true);
			// Alpha goes from 0 to 1 and back, 0.5 seconds each way, and each value is passed to
			// OnUpdateQteEffect on this header object.
			iTween.ValueTo(this.qteGaugeEffect.gameObject, iTween.Hash("from", 0.0f, "to", 1.0f, "time", 0.5f, "loopType", "pingPong", "onupdate", "OnUpdateQteEffect", "onupdatetarget", this.gameObject));
		}

		private void OnUpdateQteEffect(float val)
		{
			this.qteGaugeEffect.alpha = val;
		}
	}
}
