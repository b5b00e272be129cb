/*
 * Shows the two saved appearance sets side by side and routes the player's choice to save into,
 * overwrite or call up a set. Boot reads the scene's set data, resolves each entry to its
 * equipment detail, sorts those by equipment type and loads one icon per type. An empty set
 * instead shows its placeholder background and hides its icons and buttons. The button handlers
 * read the set number from the clicked object's name and pass it to the callbacks given to Boot,
 * together with the resolved details for a call-up.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


/// <summary>
/// 外観セット情報ポップアップ
/// </summary>
public class PopupAppearanceSetInfomation : MonoBehaviour {

    #region プライベート変数
    /// <summary>
    /// Supplies equipSetData and equipmentList, which are read only during Boot.
    /// </summary>
    private SceneEquipment sceneEquipment;
    /// <summary>
    /// The set lists are re-read and the detail lists cleared on every Boot, so the popup can be
    /// booted again on each open.
    /// </summary>
    private List<EquipmentSetData> equipSet1 = new List<EquipmentSetData>();
    /// <summary>
    /// Filled by Boot from the entries with setId 6; this is the data behind set 2.
    /// </summary>
    private List<EquipmentSetData> equipSet2 = new List<EquipmentSetData>();
    /// <summary>
    /// Equipment details for set 1, sorted by equipmentType and handed to callbackCallEquipSet when
    /// set 1 is called up.
    /// </summary>
    private List<EquipmentDetail>  equipSet1Details = new List<EquipmentDetail>();
    private List<EquipmentDetail>  equipSet2Details = new List<EquipmentDetail>();
    #endregion

    #region シリアライズ変数
    /// <summary>
    /// Set 1's filled background, shown exactly when set 1 has entries and always opposite to
    /// backgroud1_none.
    /// </summary>
    [Header("セット1")]
    [SerializeField]
    private GameObject backgroud1;
    [SerializeField]
    private GameObject backgroud1_none;
    [SerializeField]
    private GameObject equipmentTextureObject1;
    /// <summary>
    /// Indexed by equipmentType minus 2, so type 2 uses slot 0 and type 3 uses slot 1.
    /// </summary>
    [SerializeField]
    private List<UITexture> equipmentTexture1;
    [SerializeField]
    private GameObject overWriteButton1;
    [SerializeField]
    private GameObject callSetButton1;

    /// <summary>
    /// Set 2 mirrors set 1 field for field.
    /// </summary>
    [Header("セット2")]
    [SerializeField]
    private GameObject backgroud2;
    [SerializeField]
    private GameObject backgroud2_none;
    [SerializeField]
    private GameObject equipmentTextureObject2;
    [SerializeField]
    private List<UITexture> equipmentTexture2;
    [SerializeField]
    private GameObject overWriteButton2;
    [SerializeField]
    private GameObject callSetButton2;
    #endregion

    #region コールバック変数
    private Action callbackClosePopup;
    /// <summary>
    /// Receives 1 or 2. Both the empty-slot save button and the overwrite button report through it.
    /// </summary>
    private Action<int> callbackOverwrite;
    private Action<int, List<EquipmentDetail>> callbackCallEquipSet;
    #endregion

    #region プライベートクラス変数
    /// <summary>
    /// One dictionary is reused for every icon request. Boot clears it before each fill because
    /// Dictionary.Add throws on a key that is already present.
    /// </summary>
    private IDictionary iconInfo = new Dictionary<string, object>();
    #endregion

    /// <summary>
    /// 起動
    /// </summary>
    public void Boot(SceneEquipment _scene, Action _callbackClose, Action<int> _callbackOverwrite, Action<int, List<EquipmentDetail>> _callbackCall) {
        
        // コールバック初期化
        sceneEquipment          = _scene;
        callbackClosePopup      = _callbackClose;
        callbackOverwrite       = _callbackOverwrite;
        callbackCallEquipSet    = _callbackCall;
        // Boot appends to these lists, so without this clearing a second open would show earlier
        // entries twice.
        equipSet1Details.Clear(); equipSet2Details.Clear();

        // 外観セット情報をいったん取得.
        equipSet1 = sceneEquipment.equipSetData.FindAll(x => x.setId == 5);
        equipSet2 = sceneEquipment.equipSetData.FindAll(x => x.setId == 6);

        #region 外観セット1初期化
        if (equipSet1 != null && equipSet1.Count > 0) {
            backgroud1_none.SetActive(false);
            backgroud1.SetActive(true);
            equipmentTextureObject1.SetActive(true);
            overWriteButton1.SetActive(true);
            callSetButton1.SetActive(true);
            using (var itr = equipSet1.GetEnumerator()) {
                EquipmentSetData set1Dat;
                while (itr.MoveNext()) {
                    set1Dat = itr.Current;
                    // Entries whose id matches no owned equipment are skipped, so a set can show
                    // fewer icons than it has entries.
                    var equip = sceneEquipment.equipmentList.Find(x => x.id == set1Dat.id);
                    if (equip != null) {
                        equipSet1Details.Add(equip);
                    }
                }
            }
            // Sorting by type fixes the order of the list passed on a call-up. The icon slot
            // itself comes from the type.
            equipSet1Details = equipSet1Details.OrderBy(x => x.equipmentType).ToList();
            foreach (var equ in equipSet1Details) {
                var texAttach = equipmentTexture1[equ.equipmentType - 2].GetComponent<OmIconTextureAttach>();
                if (texAttach != null) {
                    // Cleared first because the same dictionary served the previous icon.
                    iconInfo.Clear();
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
        else {
            // With no entries only the placeholder is shown, so no overwrite or call button can be
            // pressed for this set.
            backgroud1_none.SetActive(true);
            backgroud1.SetActive(false);
            equipmentTextureObject1.SetActive(false);
            overWriteButton1.SetActive(false);
            callSetButton1.SetActive(false);
        }
        #endregion
        #region 外観セット2初期化
        // Same steps as set 1, using the set 2 fields and detail list.
        if (equipSet2 != null && equipSet2.Count > 0) {
            backgroud2_none.SetActive(false);
            backgroud2.SetActive(true);
            equipmentTextureObject2.SetActive(true);
            overWriteButton2.SetActive(true);
            callSetButton2.SetActive(true);
            using (var itr = equipSet2.GetEnumerator()) {
                EquipmentSetData set2Dat;
                while (itr.MoveNext()) {
                    set2Dat = itr.Current;
                    var equip = sceneEquipment.equipmentList.Find(x => x.id == set2Dat.id);
                    if (equip != null) {
                        equipSet2Details.Add(equip);
                    }
                }
            }
            equipSet2Details = equipSet2Details.OrderBy(x => x.equipmentType).ToList();
            foreach (var equ in equipSet2Details) {
                var texAttach = equipmentTexture2[equ.equipmentType - 2].GetComponent<OmIconTextureAttach>();
                if (texAttach != null) {
                    // Cleared for the same reason as in set 1, since the one dictionary is shared
                    // by both sets.
                    iconInfo.Clear();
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
        else {
            backgroud2_none.SetActive(true);
            backgroud2.SetActive(false);
            equipmentTextureObject2.SetActive(false);
            overWriteButton2.SetActive(false);
            callSetButton2.SetActive(false);
        }
        #endregion
    }

    #region イベント処理
    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public void OnCloseButton() {
        if (callbackClosePopup != null) {
            callbackClosePopup();
        }
    }

    /// <summary>
    /// 外観セットリーダー
    /// </summary>
    public void OnFirstSetSaveButton(GameObject obj) {
        // An object named "SetNone2" yields "2". Any other result sends nothing.
        var set = obj.name.Replace("SetNone", string.Empty);
        if (callbackOverwrite != null) {
            switch (set) {
                case "1":
                    callbackOverwrite(1);
                    break;
                case "2":
                    callbackOverwrite(2);
                    break;
            }
        }
    }

    /// <summary>
    /// セット上書き
    /// </summary>
    public void OnOverwriteButton(GameObject obj) {
        // "BtnOverwrite1" yields "1" and overwrites set 1 through the same callback as an
        // empty-slot save.
        var set = obj.name.Replace("BtnOverwrite", string.Empty);
        if (callbackOverwrite != null) {
            switch (set) {
                case "1":
                    callbackOverwrite(1);
                    break;
                case "2":
                    callbackOverwrite(2);
                    break;
            }
        }
    }

    /// <summary>
    /// セットを呼ぶ
    /// </summary>
    public void OnCallSetButton(GameObject obj) {
        // Passes the detail list built at Boot, so it reflects the sets as they were when the
        // popup opened.
        var set = obj.name.Replace("BtnCall", string.Empty);
        if (callbackCallEquipSet != null) {
            switch (set) {
                case "1":
                    callbackCallEquipSet(1, equipSet1Details);
                    break;
                case "2":
                    callbackCallEquipSet(2, equipSet2Details);
                    break;
            }
        }
    }
    #endregion
}
