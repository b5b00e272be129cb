/*
 * Shows one equipment skill as a button. LoadImage builds an asset name from the skill's icon id
 * and starts an asynchronous load, then a coroutine polls it each frame, puts the image on the
 * icon texture and raises IsDoneImages. SetSkillInfo is called with the skill's current state; it
 * shows the rounded-up recast seconds and tints and enables or disables the collider found in
 * Start. The loader is kept until OnDestroy disposes it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Torteza;
using Torteza.Resource;
using Belredor.Data;

namespace Belredor.Battle
{
	public class BattleEquipmentSkillButton : MonoBehaviour
	{
		[SerializeField]
		private UITexture iconTexture;
		[SerializeField]
		private UILabel recastSecLabel;


		/// <summary>
		/// Taken from the icon texture's object in Start; while it is null, SetSkillInfo only
		/// changes the label and color.
		/// </summary>
		private BoxCollider buttonColider;
		private AesBaseFileLoader iconLoader;
		private float beforeSec = 0f;
		private bool  isDone  = false;
		private string assetName = string.Empty;

		private static Color ENABLE_COLOR = new Color(1f, 1f, 1f);
		private static Color DISABLE_COLOR = new Color(0.5f, 0.5f, 0.5f);

		public bool IsDoneImages
		{
			get { return isDone; }
			private set{ isDone = value; }
		}

		void Start()
		{
			if (iconTexture != null) {
				buttonColider = iconTexture.GetComponent<BoxCollider>();
			}
		}

		void OnDestroy()
		{
			if (iconLoader != null)
			{
				iconLoader.Dispose(true);
				iconLoader = null;
			}
		}

		public void LoadImage(Belredor.Data.PlayerSkillInfo.Data skillData)
		{
			// With D5 zero padding, an IconId of 42 gives the asset name battle_skill_icon_00042
			// inside this bundle.
			string abName = "battle_skill_icon/battle_skill" + AppConfig.AesAssetBundleExtension;		//アセットバンドル名

			//スキルアイコンのアセット名
			assetName	= String.Format("battle_skill_icon_{0:D5}", skillData.IconId);						// アセットファイル名
			iconLoader 	= ResourceManager.LoadAssetFile(abName, assetName, null, false, false);
			StartCoroutine (LoadingImage());
		}

		/// <summary>
		/// 画像の逐次読み
		/// </summary>
		private IEnumerator LoadingImage()
		{
			while (true)
			{
				yield return null;

				// IsDone also covers a failed load, so the loop ends and IsDoneImages is set even
				// when no image was applied.
				if (iconLoader.IsDone())
				{
					if (!iconLoader.IsError() && iconTexture != null)
					{
						//マスク画像差し替え
						iconTexture.mainTexture = iconLoader.GetImageByName(assetName);
					}
					isDone = true;
					break;
				}
			}
		}

		/// <summary>
		/// スキルの情報をセットする
		/// </summary>
		public void SetSkillInfo(bool canUsedSkill, Belredor.Data.PlayerSkillInfo.Data skillData)
		{
			// Rounding up keeps a partial second visible: 0.2 seconds remaining shows 1 and keeps
			// the button disabled until the value reaches 0.
			int currntSec = Mathf.CeilToInt(skillData.RecastCurrntSeconds);				//現在の再始動までの時間
			recastSecLabel.text = currntSec.ToString();
			if (currntSec <= 0) { 
				recastSecLabel.gameObject.SetActive (false);
			} else {
				recastSecLabel.gameObject.SetActive (true);
			}

			//再発動コマンド情報が無いのは理由があるから弾く
			if (canUsedSkill == false) {
				this.iconTexture.color = DISABLE_COLOR;			//無効色に染める
				// Like the branch below, this path checks for a null collider, so it
				// skips the collider if Start has not yet found one.
				if (buttonColider != null) {
					buttonColider.enabled = false;				//反応は無効
				}
				return;
			}
			if (this.buttonColider != null) { 
				//再起動時間が初期時間になった時が使用出来る時
				if (currntSec <= 0) { 
					iconTexture.color = ENABLE_COLOR;			//有効色に染める
					buttonColider.enabled = true;				//反応は有効
				} else { 
					iconTexture.color = DISABLE_COLOR;			//無効色に染める
					buttonColider.enabled = false;				//反応は無効
				}
			}
			beforeSec = skillData.RecastCurrntSeconds;
		}

		public void PlayPressAnimation()
		{
			// Stop all iTween action for myself.
			iTween.Stop(this.gameObject);
			iTween.ScaleTo(this.gameObject, iTween.Hash("x", 1.05f, "y", 1.05f, "z", 1.05f, "time", 0.1f));     // Scale up
			// The 0.15 second delay starts the scale-down after the 0.1 second scale-up has
			// finished.
			iTween.ScaleTo(this.gameObject, iTween.Hash("x", 1f, "y", 1f, "z", 1f, "time", 0.1f, "delay", 0.15f));    // Scale down
		}

		// Update is called once per frame
		void Update()
		{
		}
	}
}
