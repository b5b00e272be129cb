/*
 * Fills in the single-result popup for one drawn equipment item. Boot stores the scene, the result
 * and the optional play mode, picks the single or multi button set, then UpdateGashaResultView
 * writes every label, icon and texture from that result. The view checks
 * buttonObject_single.activeSelf, so the button set chosen in Boot decides whether the fever icon
 * and replay button are updated at all. Closing and redrawing happen outside: the button handlers
 * only invoke callbackClose or callbackReplay, which the owner assigns.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GashaPopupGashaResult : MonoBehaviour {

	/// <summary>
	/// Kept from Boot and read only for isFever while the single button set is shown.
	/// </summary>
	private SceneGasha sceneGasha;

	// 画像部分.
	[Header("画像部分")]
	[SerializeField] private UISprite newIcon;
	[SerializeField] private UITexture guardianTexture;
	[SerializeField] private UITexture equipThumbnail;
	/// <summary>
	/// Index 0 is the rarity 3 icon, so the list needs one entry for each rarity from 3 up to the
	/// highest that can be drawn.
	/// </summary>
	[SerializeField] private List<UISprite> rarityIconList;
	/// <summary>
	/// Indexed by attack attribute minus 2, as explained where the background is chosen.
	/// </summary>
	[SerializeField] private List<GameObject> guardianBackgroundList;

	// 呪装具詳細.
	[Header("呪装具詳細-名称など")]
	[SerializeField] private UILabel equipmentNameLabel;
	[SerializeField] private UILabel equipmentLevelLabel;
	[SerializeField] private UILabel guardianNameLabel;

	[Header("呪装具詳細-スキル系")]
	[SerializeField] private GameObject burstSkillObject;
	[SerializeField] private UILabel burstSkillDescription;

	[SerializeField] private GameObject equipSkillObject;
	[SerializeField] private UILabel equipSkillDescription;
	[SerializeField] private UILabel equipSkillRankLabel;
	[SerializeField] private GameObject equipSkillRankMaxObj;

	[SerializeField] private GameObject equipAbility1Object;
	[SerializeField] private UILabel equipAbility1Description;

	[SerializeField] private GameObject equipAbility2Object;
	[SerializeField] private UILabel equipAbility2Description;

	// ボタン.
	[Header("ボタン表示")]
	[SerializeField] private GameObject buttonObject_single;
	[SerializeField] private UIButton nextDrawButton;
	[SerializeField] private GameObject feverTimeIcon;
	[SerializeField] private GameObject buttonObject_multi;

	// コールバック.
	[HideInInspector]
	public System.Action callbackClose;
	[HideInInspector]
	public System.Action callbackReplay;
	
	/// <summary>
	/// Looked up in Boot before the view is filled; if the thumbnail has no such component, the
	/// equipment image step is skipped.
	/// </summary>
	private OmIconTextureAttach equipTextureAttach;

	// アイコンインフォ.
	private IDictionary iconInfo = new Dictionary<string, object>();

	// ガチャ結果.
	private GashaResultItem gashaResult;

	// ガチャ状態.
	private GashaPlayMode playMode;
	

	/// <summary>
	/// With the default null mode, the replay button's enabled state is left as it was.
	/// </summary>
	public void Boot(SceneGasha scene, GashaResultItem result, bool isMulti, GashaPlayMode mode=null) {
		sceneGasha = scene;
		gashaResult = result;
		playMode = mode;

		// This must run before UpdateGashaResultView, which reads buttonObject_single.activeSelf
		// to decide whether to touch the fever icon and replay button.
		if (isMulti) {
			buttonObject_single.SetActive(false);
			buttonObject_multi.SetActive(true);
		} else {
			buttonObject_multi.SetActive(false);
			buttonObject_single.SetActive(true);
		}

		// 呪装具テクスチャの攻撃属性アイコン用
		equipTextureAttach = equipThumbnail.GetComponent<OmIconTextureAttach>();
		UpdateGashaResultView();
	}

	private void UpdateGashaResultView() {
		// 「NEW」アイコンの表示オン/オフ.
		newIcon.gameObject.SetActive(gashaResult.isNew);

		// 呪装具名称.
		var equipmentName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, gashaResult.itemId.ToString());
		// An empty lookup leaves the label with whatever text it already had, such as from an
		// earlier result.
		if (!string.IsNullOrEmpty(equipmentName)) {
			equipmentNameLabel.text = equipmentName;
		}

		// 守護神名称.
		var guardianName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, gashaResult.guardianId.ToString());
		if (!string.IsNullOrEmpty(guardianName)) {
			guardianNameLabel.text = string.Format(Torteza.Localize.GetWord("gasha_result_guardian_name"), guardianName);
		}

		// All rarity icons are hidden first so a reused popup never shows two at once.
		foreach (var sprite in rarityIconList) {
			sprite.gameObject.SetActive(false);
		}
		// レアリティは1から開始されるので、comingのあるレア3から配列に入れる。
		if (gashaResult.rarity >= 3) {
			// For example, rarity 5 selects index 2 and rarity 3 selects index 0, while rarities 1
			// and 2 show no icon.
			rarityIconList[gashaResult.rarity - 3].gameObject.SetActive(true);
		}

		// 属性背景.
		foreach (var bg in guardianBackgroundList) {
			// Every background is hidden first so only the one picked from the attribute stays
			// visible.
			bg.SetActive(false);
		}
			// 攻撃属性は2から開始される（超、冷、熱、雷、闇、光の順）が、
			// 背景用配列は0から開始される（超、冷、熱、雷、闇、光の順）ので、
			// -2を入れる.
		guardianBackgroundList[gashaResult.attribute - 2].SetActive(true);

		// 守護神画像.
		OmGuardianTextureAttach guardianTextureAttach = guardianTexture.GetComponent<OmGuardianTextureAttach>();
		// If the component is missing, the guardian texture is left untouched.
		if (guardianTextureAttach != null) {
			// The old texture is cleared before Load so the previous result's image is removed.
			guardianTexture.mainTexture = null;
			guardianTextureAttach.Load(gashaResult.guardianId);
		}

		// 呪装具レベル表示
		equipmentLevelLabel.text = "Lv" + gashaResult.level;
		// 呪装具スキルランク
		equipSkillRankLabel.text = gashaResult.skillRank.ToString();

		// 呪装具の画像
		if (equipTextureAttach != null) {
			// Cleared for the same reason as the guardian texture before the new load.
			equipThumbnail.mainTexture = null;

			// 呪装具画像用パラメーターのクリア&詰め替え
			iconInfo.Clear();
			// item_type is fixed at 1; the other values come from the result and the player's own
			// sex.
			iconInfo.Add("item_type", 1);
			iconInfo.Add("item_id", gashaResult.itemId);
			iconInfo.Add("mng_id", gashaResult.manageId);
			iconInfo.Add("gender", (int)(OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex));
			iconInfo.Add("avatar_category", gashaResult.equipmentType);
			iconInfo.Add("rarity", gashaResult.rarity);
			equipTextureAttach.Load(iconInfo);
		}

		// バーストスキル.
			// 武器IDが0の場合は、「武器なし」なので、「武器に紐付かない」固定文言を表示する.
		string tmpSkillDescription = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.BurstSkill, gashaResult.burstSkill.ToString());
		// A burst skill id of 0 replaces whatever the lookup returned with the fixed wording.
		if (gashaResult.burstSkill == 0) {
			tmpSkillDescription = Torteza.Localize.GetWord("burst_skill_not_weapon");
		}
		// A null or empty description is set to string.Empty before it is assigned.
		if (string.IsNullOrEmpty(tmpSkillDescription)) {
			tmpSkillDescription = string.Empty;
		}
		burstSkillDescription.text = tmpSkillDescription;

		// 呪装具スキル.
		string equipSkillDescriptionStr = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.EquipmentSkill, gashaResult.equipmentSkill.ToString());
		if (string.IsNullOrEmpty(equipSkillDescriptionStr)) {
			equipSkillDescriptionStr = string.Empty;
		}
		equipSkillDescription.text = equipSkillDescriptionStr;

		// 呪装具スキル(パッシブ)の説明文.
			// ガチャ結果画面は「未覚醒」が1度でも起きた呪装具をガチャから排出された場合はすべて未覚醒として提示するため、どれかの進化が起きているかでチェックしないでください.
			// evolutedCountは、これまで繰り返し進化した回数を表しているので、消さないでください.
		string ability1Description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, gashaResult.passiveAbility1.ToString());
		// evolutedCount picks what is revealed: 0 hides both passives, 1 shows only the first, and
		// 2 or more shows both.
		if (gashaResult.evolutedCount < 1) {
			ability1Description = Torteza.Localize.GetWord("passive_skill_secret_1");
		}
		if (string.IsNullOrEmpty(ability1Description)) {
			ability1Description = string.Empty;
		}
		equipAbility1Description.text = ability1Description;

		string ability2Description = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.PassiveAbility, gashaResult.passiveAbility2.ToString());
		if (gashaResult.evolutedCount < 2) {
			ability2Description = Torteza.Localize.GetWord("passive_skill_secret_2");
		}
		if (string.IsNullOrEmpty(ability2Description)) {
			ability2Description = string.Empty;
		}
		equipAbility2Description.text = ability2Description;

		// シングル表示時のみ.
		if (buttonObject_single.activeSelf) {
			// フィーバータイムのホロ字アイコン表示.
			feverTimeIcon.SetActive(sceneGasha.isFever);

			// 再抽選ボタン。
			if (playMode != null) {
				// chargedType 2 or 4 keeps the button enabled; otherwise it needs userCount of at
				// least chargedCount, so userCount 4 against chargedCount 5 disables it.
				if (playMode.chargedType != 2 && playMode.chargedType != 4) {
					// 残り枚数が足りない場合はボタン押せない.
					if (playMode.userCount < playMode.chargedCount) {
						nextDrawButton.isEnabled = false;
					} else {
						nextDrawButton.isEnabled = true;
					}
				} else {
					// チケットの場合は、ボタン押し続けられるように常に有効にしておく.
					nextDrawButton.isEnabled = true;
				}
			}
		}
	}

	// フィーバー終わり.
	public void FinishFever() {
		// Only the icon is hidden; sceneGasha.isFever is not changed here.
		feverTimeIcon.SetActive(false);
	}

	// 戻る👈
	public void OnCancelButton() {
		// Both this and the return button invoke callbackClose, and nothing happens if it was
		// never assigned.
		if(callbackClose != null) callbackClose();
	}

	// もう一回引く
	public void OnNextDrawButton() {
		if (callbackReplay != null) callbackReplay();
	}

	// 結果に戻る.
	public void OnReturnResultButton() {
		if (callbackClose != null) callbackClose();
	}

}
