using UnityEngine;

namespace Belredor.Battle
{
	/// <summary>
	/// ゲージ
	/// </summary>
	public class BattleGauge : MonoBehaviour
	{
		public UISprite minSprite;
		public UISprite baseSprite;
		
		public float gaugePercent = 100;
		public float minPercent = 10;

		/// <summary>
		/// 比べるため
		/// </summary>
		private float oldPercent = -1;

		// Use this for initialization
		void Start()
		{
		}
		
		// Update is called once per frame
		void Update()
		{
			//パーセンテージが変わる場合のみ更新する
			if (gaugePercent != oldPercent)
			{
				// Values above 100 are clamped in place, so the field itself ends up as 100;
				// values below zero are not clamped.
				if (gaugePercent > 100)
				{
					gaugePercent = 100;
				}
				// At or below minPercent the bar is hidden and minSprite fills proportionally;
				// with minPercent 10, a value of 5 gives a fill of 0.5.
				if (gaugePercent <= minPercent)
				{
					//画像を隠す
					baseSprite.gameObject.SetActive(false);
					//画像の表示比率を指定
					this.minSprite.fillAmount = gaugePercent / minPercent;
				}
				else
				{
					//画像の表示比率
					float per = gaugePercent / 100f;

					//画像を表示する
					baseSprite.gameObject.SetActive(true);
					// Width scales linearly with percent, for example 40 gives an x scale of 0.4,
					// while minSprite stays full underneath.
					baseSprite.transform.localScale = new Vector3(per, 1, 1);
					
					//画像の表示比率を指定
					this.minSprite.fillAmount = 1.0f;                // 常にぴったんこ
				}
				//次回の比較用に保持
				oldPercent = gaugePercent;
			}
		}
	}
}
