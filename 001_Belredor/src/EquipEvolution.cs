/*
 * Runs the evolution of one base equipment. Boot stores the scene and base, shows the tutorial
 * panel once, and calls UpdateView. UpdateView finds the base's recipe in the scene's evolution
 * list by equipment id and fills the labels and the decide button from it. That recipe is shared
 * state read by IsEnough, BoosterIds and BoosterCounts, so UpdateView must run before them. Decide
 * starts the scene's evolution coroutine, and its callback swaps in the new base and refreshes the
 * view.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 装備品進化のページ.
/// </summary>
public class EquipEvolution : MonoBehaviour
{
	/// <summary>
	/// シーン.
	/// </summary>
	private SceneEquipment sceneEquipment;

	/// <summary>
	/// 進化する装備 (母艦).
	/// </summary>
	private EquipmentDetail basement;

	/// <summary>
	/// 母艦の進化に必要なもの (無ければ null).
	/// </summary>
	private Evolution evolution;

	/// <summary>
	/// 必要ゲームマネー.
	/// </summary>
	[SerializeField]
	private UILabel gameMoneyLabel;

	/// <summary>
	/// One label per booster slot of the recipe (1 to 4), showing owned/needed; unused slots are
	/// hidden.
	/// </summary>
	[SerializeField]
	private List<UILabel> boosterCountLabelList = new List<UILabel>();

	[SerializeField]
	private UIButton decideButton;

	private GameObject tutorialPanel = null;

	/// <summary>
	/// 起動処理.
	/// </summary>
	public void Boot(SceneEquipment _scene, EquipmentDetail _detail)
	{
		sceneEquipment = _scene;
		basement = _detail;

		// 進化のチュートリアルは1回だけ
		if (sceneEquipment.isTutorialEvolution) {
			tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(TutorialPanelController.PANEL_ID_PROMOTER, gameObject.transform, () => {
				tutorialPanel = null;
			});
			// The flag is cleared on the scene, so a later Boot in the same scene skips the panel.
			sceneEquipment.isTutorialEvolution = false;
		}

		UpdateView();
	}

	/// <summary>
	/// バックキー呼び出し.
	/// </summary>
	public void CallOnBackKey()
	{
		OnBackButton();
	}

	/// <summary>
	/// 母艦の選択に戻る.
	/// </summary>
	public void OnBackButton()
	{
		if (sceneEquipment != null) {
			sceneEquipment.CallChangeView(SceneEquipment.ViewState.BasementList);
		}
	}

	public void OnDecideButton()
	{
		// The check is made again here because the button's state only reflects the last
		// UpdateView.
		if (IsEnough()) {
			StartCoroutine(sceneEquipment.EquipmentEvolution(basement, Co_EndEvolution));
		}
	}

	/// <summary>
	/// 進化終了. The evolved equipment is a new record and becomes the base.
	/// </summary>
	private void Co_EndEvolution(EquipmentDetail _detail)
	{
		if (_detail != null) {
			basement = _detail;
		}
		UpdateView();
	}

	private int[] BoosterIds()
	{
		// Slot i here matches slot i of BoosterCounts; both read evolution, so call them only when
		// it is not null.
		return new int[] { evolution.boosterId_1, evolution.boosterId_2, evolution.boosterId_3, evolution.boosterId_4 };
	}

	private int[] BoosterCounts()
	{
		return new int[] { evolution.boosterCnt_1, evolution.boosterCnt_2, evolution.boosterCnt_3, evolution.boosterCnt_4 };
	}

	private int GetOwnedCount(int boosterId)
	{
		// A booster that is missing from the scene's item list counts as 0 owned.
		EvolutionItem item = sceneEquipment.evolutionItemList.Find(x => x.id == boosterId);
		return (item != null) ? item.count : 0;
	}

	/// <summary>
	/// ゲームマネーとブースターが足りているか (ID 0 の枠は使わない).
	/// </summary>
	private bool IsEnough()
	{
		if (evolution == null || sceneEquipment.gameMoney < evolution.gameMoney) {
			return false;
		}
		int[] ids = BoosterIds();
		int[] counts = BoosterCounts();
		for (int i = 0; i < ids.Length; i++) {
			// Example: ids {3,0,0,0} and counts {2,…} with 1 owned gives false. Slots with id 0
			// are skipped, so their counts never matter.
			if (ids[i] != 0 && GetOwnedCount(ids[i]) < counts[i]) {
				return false;
			}
		}
		return true;
	}

	private void UpdateView()
	{
		// The recipe is reset first, so a base with no recipe disables the button instead of
		// keeping the previous recipe.
		evolution = null;
		if (sceneEquipment != null && basement != null) {
			evolution = sceneEquipment.evolutionList.Find(x => x.equipmetId == basement.equipmentId);
		}

		if (gameMoneyLabel != null) {
			gameMoneyLabel.text = (evolution != null) ? evolution.gameMoney.ToString() : "0";
		}

		// With no recipe, the empty arrays make every label hidden.
		int[] ids = (evolution != null) ? BoosterIds() : new int[0];
		int[] counts = (evolution != null) ? BoosterCounts() : new int[0];
		for (int i = 0; i < boosterCountLabelList.Count; i++) {
			UILabel label = boosterCountLabelList[i];
			if (label == null) {
				continue;
			}
			// Labels past the four slots, or for slots with id 0, are hidden.
			bool used = i < ids.Length && ids[i] != 0;
			label.gameObject.SetActive(used);
			if (used) {
				label.text = GetOwnedCount(ids[i]).ToString() + "/" + counts[i].ToString();
			}
		}

		if (decideButton != null) {
			decideButton.isEnabled = IsEnough();
		}
	}
}
