using UnityEngine;
using System.Collections.Generic;

namespace Belredor.Battle
{
	/// <summary>
	/// 敵ステータスUI（HP等）
	/// </summary>
	public class BattleEnemyStatusUI : MonoBehaviour
	{
		/// <summary>
		/// 状態異常アイコン.横方向の表示感覚
		/// </summary>
		private const int ICON_SPAN_WIDTH = -60;
		/// <summary>
		/// 状態異常アイコン.最大表示数
		/// </summary>
		private const int ICON_MAX = 8;

		/// <summary>
		/// １ＵＩ設定_反映元の名前ラベル
		/// </summary>
		public UILabel nameLabel;

		/// <summary>
		/// ゲージ
		/// </summary>
		public BattleGauge hpGauge;

		/// <summary>
		/// 状態異常アイコン.ルート
		/// </summary>
		public Transform iconRoot;

		/// <summary>
		/// Holds exactly ICON_MAX icons once Awake has run; entries are never added or removed
		/// after that.
		/// </summary>
		public List<BattleStatusIcon> statusIconList = new List<BattleStatusIcon>();

		/// <summary>
		/// Awake
		/// </summary>
		void Awake()
		{

			// Icons run leftwards from the root origin: icon i sits at x = i * -60, so the eighth
			// icon is at -420.
			Vector3 pos = Vector3.zero;
			for (int i = 0; i < ICON_MAX; i++)
			{
				//アイコン生成
				BattleStatusIcon instanceBattleStatusIcon = BattleStatusIcon.Create(iconRoot);
				//子供側でPositionを調整
				instanceBattleStatusIcon.transform.localPosition = pos;
				//リストの中に格納
				statusIconList.Add(instanceBattleStatusIcon);
				//ポジションをずらす
				pos.x += ICON_SPAN_WIDTH;
			}

		}

		public void SyncEnemySprite(Belredor.UnitySpine.SpineEnemySprite sprite)
		{
			// A missing sprite or one without enemy data hides the name, gauge and icons rather
			// than showing stale values.
			if(
				sprite != null &&
				sprite.enemyData != null
			) {
				Belredor.Data.EnemyData enemyData = sprite.enemyData;
				this.nameLabel.gameObject.SetActive(true);
				this.hpGauge.gameObject.SetActive(true);
				this.iconRoot.gameObject.SetActive(true);
				//ゲージ計算
				this.nameLabel.text = enemyData.Name;
				// Only sets the target percent; BattleGauge applies it on its next Update.
				this.hpGauge.gaugePercent = enemyData.GetHpPercent();
			} else {
				this.nameLabel.gameObject.SetActive(false);
				this.hpGauge.gameObject.SetActive(false);
				this.iconRoot.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{}
		
		// Update is called once per frame
		void Update()
		{

		}
	}
}
