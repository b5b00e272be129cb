/*
 * Shows which items are equipped before they are saved as a numbered equipment set. Boot stores
 * the callbacks and the set number and writes the number label. For each item whose equippedType
 * is 2, it then fills the name label and icon in the slot chosen by its equipmentType.
 * OnDecideButton returns the stored set number to the caller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シーン武具枠変更で保存する武具セットのポップアップクラス.
/// </summary>
public class PopupMainSaveEquipSet : MonoBehaviour {

	/// <summary>
	/// メインメニュークラスをいっぱい参照すると泣きそうなので、武具シーンクラスを持つ
	/// </summary>
	private SceneEquipment sceneEquipment;

	/// <summary>
	/// 武具セット「1」とかの保存する武具セット表示数字ラベル.
	/// </summary>
	[SerializeField]
	UILabel infomationSetNumberLabel;

	/// <summary>
	/// 装備中の武具テクスチャ.
	/// </summary>
	[SerializeField]
	List<UITexture> equipmentTexture;

	/// <summary>
	/// 装備中の武具の名前表示ラベル.
	/// </summary>
	[SerializeField]
	List<UILabel> equipmentNameLabel;

	/// <summary>
	/// Cancelボタン押下時のコールバック.
	/// </summary>
	System.Action callbackCancel;

	/// <summary>
	/// Decideボタン押下時のコールバック.
	/// </summary>
	System.Action<int> callbackDecide;

	/// <summary>
	/// 武具セットのインデックス
	/// </summary>
	int setIndex;

	/// <summary>
	/// ポップアップを開いた際の初期化.
	/// </summary>
	public void Boot(SceneEquipment _scene, int setNumber, System.Action<int> _callbackDecide, System.Action _callbackCancel)
	{
		sceneEquipment = _scene;

		callbackDecide = _callbackDecide;
		callbackCancel = _callbackCancel;
		// Kept so that OnDecideButton returns the same number the label shows.
		setIndex = setNumber;

		//情報のセットインデックス
		infomationSetNumberLabel.text = setNumber.ToString();

		//メイン武具登録
		List<EquipmentDetail> equipments = sceneEquipment.equipmentList.FindAll(x => x.equippedType == 2);
		foreach ( EquipmentDetail equipment in equipments ) {
			//装備名.
			string equipmentName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, equipment.equipmentId.ToString());
			if ( !string.IsNullOrEmpty(equipmentName) ) {
				// Slots are chosen by equipmentType - 1, so type 1 fills index 0, and both lists
				// need an entry for every type that appears. Slots with no equipped item keep
				// their earlier contents.
				equipmentNameLabel[equipment.equipmentType - 1].text = equipmentName;
			}

			//テクスチャ.
			OmIconTextureAttach equipTexture = equipmentTexture[equipment.equipmentType - 1].GetComponent<OmIconTextureAttach>();
			if ( equipTexture != null
				 )
			{
				// A new dictionary is built for each item, with the same keys the detail popup
				// passes to OmIconTextureAttach.
				IDictionary iconInfo = new Dictionary<string, object>();
				iconInfo.Add("item_type", 1);
				iconInfo.Add("item_id", equipment.equipmentId);
				iconInfo.Add("mng_id", equipment.manageId_man);
				iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
				iconInfo.Add("avatar_category", equipment.equipmentType);
				iconInfo.Add("rarity", equipment.rarity);
				equipTexture.Load(iconInfo, null);
			}
		}
	}

	/// <summary>
	/// 保存する武具セット OKボタン.
	/// </summary>
	public void OnDecideButton()
	{
		if ( callbackDecide != null )
		{
			// Passes back the set number stored by Boot, so Boot must run before this button is
			// pressed.
			callbackDecide(setIndex);
		}
	}

	/// <summary>
	/// 保存する武具セット Cancelボタン.
	/// </summary>
	public void OnCancelButton()
	{
		if ( callbackCancel != null )
		{
			callbackCancel();
		}
	}
}
