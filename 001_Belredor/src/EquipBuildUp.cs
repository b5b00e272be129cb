using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 装備品強化のページ.
/// </summary>
public class EquipBuildUp : MonoBehaviour
{
	/// <summary>
	/// シーン.
	/// </summary>
	private SceneEquipment sceneEquipment;

	/// <summary>
	/// 強化する装備 (母艦).
	/// </summary>
	private EquipmentDetail basement;

	/// <summary>
	/// The material list returns the chosen equipment on its decide button and null on its back
	/// button.
	/// </summary>
	[SerializeField]
	private EquipPartsListView materialList;

	/// <summary>
	/// 母艦のレベル表示.
	/// </summary>
	[SerializeField]
	private UILabel levelLabel;

	private GameObject tutorialPanel = null;

	/// <summary>
	/// 起動処理.
	/// </summary>
	public void Boot(SceneEquipment _scene, EquipmentDetail _detail)
	{
		sceneEquipment = _scene;
		basement = _detail;

		// 強化のチュートリアルは1回だけ
		if (sceneEquipment.isTutorialBuildup) {
			tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(TutorialPanelController.PANEL_ID_BUILDUP, gameObject.transform, () => {
				tutorialPanel = null;
			});
			sceneEquipment.isTutorialBuildup = false;
		}

		if (materialList != null) {
			materialList.ResetSortCondition();
		}
		BootMaterialList();
	}

	/// <summary>
	/// リストの更新依頼 (装備詳細から戻った時).
	/// </summary>
	public void CallReloadList()
	{
		if (materialList != null) {
			materialList.ReloadList();
		}
		UpdateView();
	}

	/// <summary>
	/// The list closes its own popups first; otherwise it acts as its back button, which comes
	/// back here as a null selection.
	/// </summary>
	public void CallOnBackKey()
	{
		if (materialList != null) {
			materialList.CallOnBackKey();
		} else {
			OnBackButton();
		}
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

	private void BootMaterialList()
	{
		if (materialList != null) {
			materialList.MaterialBoot(new List<EquipmentDetail>(), sceneEquipment, EquipListItem.ListMode.BuildupMaterial, basement, Co_SelectedMaterial);
		}
		UpdateView();
	}

	/// <summary>
	/// 素材の決定 (null は戻る).
	/// </summary>
	private void Co_SelectedMaterial(List<EquipmentDetail> _list)
	{
		if (_list == null) {
			OnBackButton();
			return;
		}
		if (_list.Count <= 0 || basement == null) {
			return;
		}
		// The list passes its live selection, so a copy is sent.
		StartCoroutine(sceneEquipment.EquipmentBuildup(basement, Co_EndBuildup, new List<EquipmentDetail>(_list)));
	}

	/// <summary>
	/// 強化終了 (装備、大成功か、ランクアップしたか). 使った素材はシーンの一覧から消えているので選択を空にして作り直す.
	/// </summary>
	private void Co_EndBuildup(EquipmentDetail _detail, bool isGreat, bool isRankup)
	{
		if (_detail != null) {
			basement = _detail;
		}
		BootMaterialList();
	}

	private void UpdateView()
	{
		if (levelLabel != null && basement != null) {
			levelLabel.text = basement.level.ToString() + "/" + basement.maxLevel.ToString();
		}
	}
}
