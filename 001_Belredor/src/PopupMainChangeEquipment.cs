/*
 * Fills an equipment detail popup from one EquipmentDetail and passes its three buttons on to
 * callbacks supplied by the caller. Boot must run first. It stores the scene, the item and the
 * callbacks, then uses the ShowType to pick the title and which action button is shown. When an
 * item is given, it also fills the name, icon, level and EXP gauge, skills and abilities from the
 * scene's build-up EXP table and the global parameter lookups. The button handlers only invoke
 * whichever callback Boot stored, and do nothing when that callback is null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Torteza;

/// <summary>
/// シーン武具枠変更の装備変更詳細ポップアップクラス.
/// </summary>
public class PopupMainChangeEquipment : MonoBehaviour
{

	/// <summary>
	/// ポップアップ表示種別.
	/// </summary>
	public enum ShowType
	{
		/// <summary>
		/// おきかえの確認画面.
		/// </summary>
		ChangeConfirm,

		/// <summary>
		/// 装備済み(メイン武具)の確認画面.
		/// </summary>
		EquippedMain,

		/// <summary>
		/// 装備済み(サブ武具)の確認画面.
		/// </summary>
		EquippedSub,

		/// <summary>
		/// 武具の決定時の確認画面.
		/// </summary>
		DecideConfirm,
	}

	/// <summary>
	/// 各プロパティ用.
	/// </summary>
	SceneEquipment scene;

	/// <summary>
	/// タイトルラベル.
	/// </summary>
	[SerializeField, Header("タイトルラベル")]
	UILabel titleLabel;

	/// <summary>
	/// 装備ID表示ラベル.
	/// </summary>
	[SerializeField, Header("名前や武器画像")]
	UILabel equipmentIdLabel;

	/// <summary>
	/// 装備名称表示ラベル.
	/// </summary>
	[SerializeField]
	UILabel equipmentNameLabel;

	/// <summary>
	/// 装備テクスチャ.
	/// </summary>
	[SerializeField]
	UITexture equipmentTexture;

	/// <summary>
	/// レベルBOXのレベル表示ラベル（レベルMAX使用不可.
	/// </summary>
	[SerializeField, Header("レベルや経験値")]
	GameObject equipLevelObj;

	/// <summary>
	/// レベル表示MAXラベルオブジェクト.
	/// </summary>
	[SerializeField]
	GameObject equipLevelMaxObj;

	/// <summary>
	/// 現在の装備レベル表示ラベル.
	/// </summary>
	[SerializeField]
	UILabel equipmentLevelLabel;

	/// <summary>
	/// EXPゲージ表示.
	/// </summary>
	[SerializeField]
	UISlider expGauge;

	//以下は共通の装備性能

	/// <summary>
	/// 呪力解放スキルオブジェクト.
	/// </summary>
	[SerializeField, Header("呪力解放")]
	GameObject burstSkillObject;

	/// <summary>
	/// 呪力解放スキル説明文ラベル.
	/// </summary>
	[SerializeField]
	UILabel burstSkillDescription;

	/// <summary>
	/// 呪装スキルオブジェクト.
	/// </summary>
	[SerializeField, Header("呪装スキル")]
	GameObject equipSkillObject;

	/// <summary>
	/// 呪装スキルランク表示ラベル.
	/// </summary>
	[SerializeField]
	UILabel equipSkillRankLabel;

	/// <summary>
	/// 呪装スキルランクMAX表示ラベル.
	/// </summary>
	[SerializeField]
	UISprite equipSkillRankMaxSpr;

	/// <summary>
	/// 呪装スキル説明文ラベル.
	/// </summary>
	[SerializeField]
	UILabel equipSkillDescription;

	/// <summary>
	/// アビリティ1オブジェクト.
	/// </summary>
	[SerializeField, Header("アビリティ")]
	GameObject ability1Object;

	/// <summary>
	/// アビリティ1説明文ラベル.
	/// </summary>
	[SerializeField]
	UILabel ability1Description;

	/// <summary>
	/// アビリティ2オブジェクト.
	/// </summary>
	[SerializeField]
	GameObject ability2Object;

	/// <summary>
	/// アビリティ2説明文ラベル.
	/// </summary>
	[SerializeField]
	UILabel ability2Description;

	/// <summary>
	/// 選択して装備ボタン.
	/// </summary>
	[SerializeField, Header("実行ボタン")]
	UIButton changeDecideButton;

	/// <summary>
	/// 選択しないボタン.
	/// </summary>
	[SerializeField]
	UIButton removeDecideButton;

	/// <summary>
	/// 装備の詳細.
	/// </summary>
	EquipmentDetail equDetail;

	/// <summary>
	/// Decideボタン押下時のコールバック.
	/// </summary>
	System.Action callbackDecide;
	/// <summary>
	/// Set by Boot and invoked by OnCancelButon; it may stay null, in which case that handler does
	/// nothing.
	/// </summary>
	System.Action callbackCancel;

	/// <summary>
	/// 装備詳細ボタン押下時のコールバック.
	/// </summary>
	System.Action callbackDetail;

	/// <summary>
	/// アイコンアタッチ.
	/// </summary>
	OmIconTextureAttach equipTextureAttach;

	/// <summary>
	/// アイコン情報.
	/// </summary>
	IDictionary iconInfo = new Dictionary<string, object>();

	/// <summary>
	/// ポップアップを開いた際の初期化.
	/// </summary>
	public void Boot(SceneEquipment _scene, EquipmentDetail _equip, ShowType _type, System.Action _decide = null, System.Action _cancel = null, System.Action _detail = null)
	{
		scene = _scene;
		equDetail = _equip;

		callbackDecide = _decide;
		callbackCancel = _cancel;
		callbackDetail = _detail;
		// Fetched on every Boot; when the texture has no OmIconTextureAttach, the icon step below
		// is skipped and the texture keeps whatever it showed before.
		equipTextureAttach = equipmentTexture.GetComponent<OmIconTextureAttach>();

		// ChangeConfirm and DecideConfirm set up the same view, and the two Equipped types differ
		// only in whether the remove button can be pressed: disabled for main, enabled for sub.
		// Any other value leaves the title and buttons as they were.
		switch ( _type ) {
		case ShowType.ChangeConfirm:
			titleLabel.text = Localize.GetWord("change_equip_title_change");
			changeDecideButton.gameObject.SetActive( true );//選択して装備
			removeDecideButton.gameObject.SetActive( false );//選択しない
			break;
		case ShowType.EquippedMain:
			titleLabel.text = Localize.GetWord("change_equip_title_equipped");
			changeDecideButton.gameObject.SetActive( false );//選択して装備
			removeDecideButton.gameObject.SetActive( true );//選択しない
			removeDecideButton.isEnabled = false;
			break;
		case ShowType.EquippedSub:
			titleLabel.text = Localize.GetWord("change_equip_title_equipped");
			changeDecideButton.gameObject.SetActive( false );//選択して装備
			removeDecideButton.gameObject.SetActive( true );//選択しない
			removeDecideButton.isEnabled = true;
			break;
		case ShowType.DecideConfirm:
			titleLabel.text = Localize.GetWord("change_equip_title_change");
			changeDecideButton.gameObject.SetActive( true );//選択して装備
			removeDecideButton.gameObject.SetActive( false );//選択しない
			break;
		}

		// With no item, only the title and buttons are set, and every detail field keeps its
		// previous contents.
		if ( equDetail != null )
		{
			// These are the EXP table rows for this item's rarity. needExp is read as the
			// cumulative EXP needed to reach a level, which is why the gauge below subtracts the
			// current level's row.
			List<BuildupExp> buildupExps = scene.buildupExpList.FindAll(x => x.rarity == equDetail.rarity);
			buildupExps = buildupExps.OrderBy(x => (x.level)).ToList();

			//No.な装備ID「00001」みたいな表示にする Masterからとるデータ.
			equipmentIdLabel.text = "No." + string.Format("{0:00000}", equDetail.sortId);

			//装備名　Masterからとるデータ
			string equipmentName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, equDetail.equipmentId.ToString());
			// An empty name leaves the label's previous text in place.
			if ( !string.IsNullOrEmpty(equipmentName) ) {
				equipmentNameLabel.text = equipmentName;
			}

			//テクスチャ Masterにあるアセット名をもとに取得する
			if ( equipTextureAttach != null ) {
				// Clearing the texture first keeps the previous item's icon from showing while the
				// new one loads; iconInfo is a shared field, so it is emptied before being
				// refilled.
				equipmentTexture.mainTexture = null;
				iconInfo.Clear();
				iconInfo.Add("item_type", 1);
				iconInfo.Add("item_id", equDetail.equipmentId);
				iconInfo.Add("mng_id", equDetail.manageId_man);
				iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
				iconInfo.Add("avatar_category", equDetail.equipmentType);
				iconInfo.Add("rarity", equDetail.rarity);
				equipTextureAttach.Load(iconInfo, null);
			}

			//------------------------------------------------- Sliderの処理
			//レベル表示OR最大時表示
			if ( equDetail.level >= equDetail.maxLevel ) {
				equipLevelObj.SetActive( false );
				equipLevelMaxObj.SetActive( true );
				// At or above maxLevel the gauge is drawn full and the MAX object replaces the
				// level number.
				expGauge.value = 1f;
			} else {
				//Slider計算ここから
				equipLevelMaxObj.SetActive( false );
				equipLevelObj.SetActive( true );

				//次のレベルに必要なEXPをとるために、次のレベルの必要EXPから現在のレベルの必要EXPを引く
				equipmentLevelLabel.text = equDetail.level.ToString();

				// This is the width of the current level's band: the next level's cumulative need
				// minus the current level's. Level 1 uses the level 2 need as it is.
				int necessaryNextExp = (buildupExps.Find(x => x.level == (equDetail.level + 1))).needExp;
				if ( equDetail.level > 1 ) {
					necessaryNextExp -= (buildupExps.Find(x => x.level == equDetail.level)).needExp;
				}

				//必要EXPを現在のEXPから引いて。装備に加算されていくEXPをとる
				int currentExp = equDetail.exp;
				if ( equDetail.level > 1 ) {
					currentExp -= (buildupExps.Find(x => x.level == equDetail.level)).needExp;
				}

				// Example: at level 3, with needExp 100 at level 3 and 250 at level 4 and exp 160,
				// the band is 250 - 100 = 150 and progress is 160 - 100 = 60, so the gauge is 0.4.
				// At level 1 nothing is subtracted, so the raw exp is divided by the level 2 need.
				expGauge.value = ( (float)currentExp / (float)necessaryNextExp );

				//ここまでSlider計算
			}

			//呪力解放スキル
			if ( equDetail.burstSkill <= 0 ) {
				// With no burst skill only the description text changes; the active state of
				// burstSkillObject is left as it was.
				burstSkillDescription.text = Localize.GetWord("burst_skill_not_weapon");
			} else {
				burstSkillObject.SetActive( true );
				string burstSkillDesc = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.BurstSkill, equDetail.burstSkill.ToString());
				// A missing description becomes empty text, so the previous item's text does not
				// linger.
				if ( string.IsNullOrEmpty(burstSkillDesc) ) {
					burstSkillDesc = string.Empty;
				}
				burstSkillDescription.text = burstSkillDesc;
			}

			//装備ランク (最大ならMAX表示に)
			if ( equDetail.skillRank >= equDetail.maxSkillRank ) {
				// At or above maxSkillRank the MAX sprite replaces the number; otherwise the rank
				// is shown as an int.
				equipSkillRankLabel.gameObject.SetActive( false );
				equipSkillRankMaxSpr.gameObject.SetActive( true );
			} else {
				equipSkillRankMaxSpr.gameObject.SetActive( false );
				equipSkillRankLabel.gameObject.SetActive( true );
				equipSkillRankLabel.text = ( (int)equDetail.skillRank).ToString();
			}

			//装備スキル　Masterからとるデータ
			string equipmentSkillDesc = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.EquipmentSkill, equDetail.equipmentSkill.ToString());
			if ( string.IsNullOrEmpty(equipmentSkillDesc) ) {
				equipmentSkillDesc = string.Empty;
			}
			equipSkillDescription.text = equipmentSkillDesc;

			//ここからアビリティの表示制御
			//1つ目 進化1回以上で表示
			if(equDetail.evolutedCount >= 1 ){
				// The first ability's text appears once evolutedCount reaches 1; before that a
				// localized placeholder is shown in its place.
				string ability1Desc = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, equDetail.passiveAbility1.ToString());
				if ( string.IsNullOrEmpty(ability1Desc) ) {
					ability1Desc = string.Empty;
				}
				ability1Description.text = ability1Desc;
			} else {
				ability1Description.text = Localize.GetWord("passive_skill_secret_1");
			}

			//2つ目 進化2回以上で表示
			if ( equDetail.evolutedCount >= 2 ) {
				string ability2Desc = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, equDetail.passiveAbility2.ToString());
				if ( string.IsNullOrEmpty(ability2Desc) ) {
					ability2Desc = string.Empty;
				}
				ability2Description.text = ability2Desc;
			} else {
				ability2Description.text = Localize.GetWord("passive_skill_secret_2");
			}
		}
	}

	/// <summary>
	/// 新しい装備を装備箇所に装着ボタン押下時の処理.
	/// </summary>
	public void OnDecideButton()
	{
		// Nothing happens when Boot was given no decide callback.
		if ( callbackDecide != null )
		{
			callbackDecide();
		}
	}

	/// <summary>
	/// 装備を外すボタン押下時の処理.
	/// </summary>
	public void OnCancelButon()
	{
		if ( callbackCancel != null )
		{
			callbackCancel();
		}
	}

	/// <summary>
	/// 詳細表示押下時の処理.
	/// </summary>
	public void OnDetailButton()
	{
		if ( callbackDetail != null )
		{
			callbackDetail();
		}
	}
}
