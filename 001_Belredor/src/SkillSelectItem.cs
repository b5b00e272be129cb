/*
 * Fills five attribute-item slots from the scene's held items and turns a tap on one of them into
 * a ConfirmItem step of the skill screen. Each slot i is tied to attributeArray[i]. A slot shows
 * the held count capped at the item's maximum, loads its icon, and is grayed and made untappable
 * when the count is zero. OnClose and the back key clear the chosen item and return to skill
 * selection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 能力選択時に使用する属性アイテムを選択する処理
/// </summary>
public class SkillSelectItem : MonoBehaviour {
	private SceneChangeGeneration changeGeneration;

	[SerializeField] private ChangeGenerationSkill ChangeSkillStep;

	[SerializeField] private List<UITexture> itemTexture;

	[SerializeField] private List<UILabel> itemCountLabel;

	/// <summary>
	/// Item id for each slot, in slot order. OnUseItem reads the same array through the object's
	/// name, so its order and the names Item1 to Item5 must match.
	/// </summary>
	int[] attributeArray = new int[]{
		4,
		2,
		6,
		5,
		3
	};

	public void Boot (SceneChangeGeneration _scene)
	{
		changeGeneration = _scene;

		// The five item slots are always filled; a slot whose item is not held is disabled.
		{
			for(int i = 0;i < 5;i++) {
				int count = 0;
				// The item is looked up by id. When it is not held, count stays 0 and the label
				// keeps its previous text.
				var item = changeGeneration.attributeItems.Find(x => x.id == attributeArray[i]);

				if (item != null) {
					count = item.count;
					// 上限以上の場合は表示を上限にする
					if(count >= item.max) {
						// For example, a count of 120 with a max of 99 is shown as 99.
						count = item.max;
					}
					itemCountLabel[i].text = count.ToString();
				}

                OmIconTextureAttach icon_attach = itemTexture[i].GetComponent<OmIconTextureAttach>();
                if (icon_attach != null)
                {
                    // アイコンロード中に更新された場合に前のアイコンが残るのを防ぐ
                    itemTexture[i].mainTexture = null;
                    IDictionary param = new Dictionary<string, object>();
                    param.Add("item_type", 10);       // icon_locationの種別がMaterialCategory基準のため...
                    param.Add("item_id", attributeArray[i]);
                    icon_attach.Load(param, null);
                }

				// アイテムが0個の時はボタンを無効にする
				if(count <= 0) {
					itemTexture[i].color = Color.gray;

					UIEventTrigger trigger = itemTexture[i].gameObject.GetComponent<UIEventTrigger>();
					if(trigger != null) {
						// Removing the event trigger makes a zero-count slot unclickable. The gray
						// tint only marks it.
						Destroy(trigger);
					}
				}
			}
		}
	}

	/// <summary>
	/// アイテム選択時
	/// </summary>
	/// <param name="obj">Object.</param>
	public void OnUseItem(GameObject obj) {
		// テクスチャ名から使用するアイテムを決定する
		string select_number = obj.name.Replace("Item", string.Empty);
		int item_id;
		if(int.TryParse(select_number, out item_id)) {
            if (ChangeSkillStep != null) {
				// The number in the name is 1-based. "Item3" yields 3 and selects
				// attributeArray[2]. A name without a number fails TryParse and the tap is
				// ignored.
				ChangeSkillStep.useItemId = attributeArray[item_id - 1];
				ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.ConfirmItem);
			}
		}
	}

	/// <summary>
	/// 能力のはりかえ時の戻るボタン
	/// </summary>
	public void OnClose() {
		// A useItemId of 0 marks that no item is chosen before returning to skill selection.
		ChangeSkillStep.useItemId = 0;
        ChangeSkillStep.ChangeStep(ChangeGenerationSkill.Step.SelectSkill);
	}
    public void CallBackKey()
    {
        OnClose();
    }

}
