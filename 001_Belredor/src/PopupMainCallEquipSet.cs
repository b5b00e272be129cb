/*
 * Confirms calling up an equipment set. Boot shows the set number and, for each main equipment
 * item, its name and icon in the slot for its type. The decide button returns both the main list
 * and the set list exactly as received. The set list is only stored and passed back, never shown.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Belredor;
using Belredor.Data;
using Belredor.Avatar;
using Belredor.UnitySpine;

/// <summary>
/// メイン呼出のギャラリー
/// </summary>
public class PopupMainCallEquipSet : MonoBehaviour {

    #region プライベート変数
    private SceneEquipment sceneEquipment;
    #endregion

    #region シリアライズ変数
    [SerializeField]
    private UILabel infomationSetNumberLabel;
    [SerializeField]
    private List<UITexture> equipmentTexture;
    [SerializeField]
    private List<UILabel>   equipmentNameLabel;
    #endregion

    #region プライベート変数
    private Action callbackCancel;
    private Action<List<EquipmentDetail>, List<EquipmentDetail>> callbackDecide;
    private List<EquipmentDetail> mainEquipments;
    /// <summary>
    /// Held only to be returned to callbackDecide alongside mainEquipments.
    /// </summary>
    private List<EquipmentDetail> setEquipments;
    #endregion

    /// <summary>
    /// 起動
    /// </summary>
    public void Boot(SceneEquipment _scene, int setNumber, List<EquipmentDetail> mainList, List<EquipmentDetail> list, Action<List<EquipmentDetail>, List<EquipmentDetail>> _callbackDecide, Action _callbackCancel) {
        // シンボル変数の初期化
        mainEquipments  = mainList;
        setEquipments   = list;
        callbackDecide  = _callbackDecide;
        callbackCancel  = _callbackCancel;

        infomationSetNumberLabel.text = setNumber.ToString();

        // The slot index is equipmentType minus 1, so type 1 fills slot 0. Two items of one type
        // write the same slot, and the later one wins.
        foreach (var equ in mainEquipments) {
            string name = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Equipment, equ.equipmentId.ToString());
            // An empty name lookup leaves the label's existing text in place.
            if (!string.IsNullOrEmpty(name)) {
                equipmentNameLabel[equ.equipmentType - 1].text = name;
            }

            // アイコンをアタッチ.
            var texAttach = equipmentTexture[equ.equipmentType - 1].GetComponent<OmIconTextureAttach>();
            if (texAttach != null) {
                // A fresh dictionary is built for each icon, so each Load call gets its own
                // dictionary.
                IDictionary iconInfo = new Dictionary<string, object>();
                iconInfo.Add("item_type", 1);
                iconInfo.Add("item_id", equ.equipmentId);
                iconInfo.Add("mng_id", equ.manageId_man);
                iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                iconInfo.Add("avatar_category", equ.equipmentType);
                iconInfo.Add("rarity", equ.rarity);
                texAttach.Load(iconInfo);
            }
        }
    }

    #region イベント処理
    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void OnDecideButton() {
        if (callbackDecide != null) {
            // Passes the lists Boot received, not copies.
            callbackDecide(mainEquipments, setEquipments);
        }
    }

    /// <summary>
    /// キャンセルボタン
    /// </summary>
    public void OnCancelButton() {
        if (callbackCancel != null) {
            callbackCancel();
        }
    }
    #endregion
}
