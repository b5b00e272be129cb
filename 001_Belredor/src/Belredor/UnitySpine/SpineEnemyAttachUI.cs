/*
 * Drives an enemy's battle UI overlay. SetEnemyData fills the name, attribute icon and boss plate
 * once. Each frame, Update refreshes the HP gauge and, every two seconds, reloads status IDs from
 * the enemy and shows five at a time, paging through longer lists.
 */
using UnityEngine;
using Belredor.Data;

namespace Belredor.UnitySpine
{
	public class SpineEnemyAttachUI : SpineBaseAttachUI
	{
		[SerializeField]
		private UISprite attributeSprite;

		[SerializeField]
		private UISprite bossPlateSprite;

		public SpineBaseSprite targetSprite;
		private Animator uiAnimator;
		
		private EnemyData enemyData;

		//　ステータス変化アイコン
		private float statusIconUpdateSec; 	// ステータスアイコンを更新する秒数
		/// <summary>
		/// Start index of the five-icon page shown next.
		/// </summary>
		private int nextIconIndex;			// ステータスアイコンを表示する開始インデックス
		private System.Collections.Generic.List<int> statusIdList = new System.Collections.Generic.List<int>();	// ステータス変化IDリスト


		// Use this for initialization
		void Start ()
		{
			this.uiAnimator = GetComponent<Animator>();
		}

		// ターゲットアニメーションを再生する
		public void PlaySelectTargetAnimation()
		{
			if(this.targetSprite != null && this.uiAnimator != null)
			{
				// Only enemy sprites trigger the animation.
				var target = this.targetSprite as SpineEnemySprite;

				if(target != null)
				{
					this.uiAnimator.Play("Target");
				}
			}
		}

		// 敵データをセットする
		public void SetEnemyData(EnemyData _enemyData)
		{
			this.enemyData 	= _enemyData;
			
			if(this.enemyData != null)
			{
				if(this.nameLabel != null)
				{
					this.nameLabel.text	= this.enemyData.Name;
				}

				if(this.attributeSprite != null)
				{
					OmProjectSettings.Attribute	attribute	= (OmProjectSettings.Attribute)this.enemyData.Attribute;

					this.attributeSprite.spriteName	= "battle_attribute_icon" + OmProjectSettings.GetAttributeSuffix(attribute);
				}

				if( bossPlateSprite != null )
				{
					if( enemyData.IsBoss )
					{
						bossPlateSprite.gameObject.SetActive( true );
					}else
					{
						bossPlateSprite.gameObject.SetActive( false );
					}
				}
			}
		}

		private void UpdateUI()
		{
			if(this.enemyData != null && this.hpGauge != null)
			{
				// Gauge is the HP ratio, e.g. 30 / 120 gives 0.25.
				this.hpGauge.fillAmount 	= (float)this.enemyData.CurrentHp / (float)this.enemyData.MaxHp;
			}
		}

		// 状態アイコン更新
		private void UpdateStatusIcon()
		{
			if( this.enemyData == null || ( this.statusIconSpriteList == null ) )
			{
				return;
			}
			
			if(this.statusIconSpriteList.Length == 0)
			{
				return;
			}
			
			// Counts down each frame, so icons refresh only once it reaches zero.
			if(this.statusIconUpdateSec > 0.0f)
			{
				this.statusIconUpdateSec -= Time.deltaTime;
				
				return;
			}
			
			this.enemyData.GetBattleStatusIcon(ref this.statusIdList);
			
			SetBattleStatusIcon(this.nextIconIndex, statusIdList);
			
			// Example: with 12 statuses, pages start at 0, 5 and 10, then 15 >= 12 wraps to 0.
			// Fewer than five fit on one page, so the index stays 0.
			if(statusIdList.Count >= 5)
			{
				this.nextIconIndex += 5;
				
				if(this.nextIconIndex >= statusIdList.Count)
				{
					this.nextIconIndex = 0;
				}
			}
			else
			{
				this.nextIconIndex = 0;
			}
			
			// Each page stays up for two seconds.
			this.statusIconUpdateSec = 2.0f;
		}
		
		// Update is called once per frame
		void Update ()
		{
			UpdateUI();
			UpdateStatusIcon();
		}
	}
	
}
