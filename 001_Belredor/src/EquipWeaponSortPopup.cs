/*
 * Keeps a working copy of an equipment list's sort key, sort direction and element filter while
 * the popup is open, and hands them back through callbackDecide. Boot seeds that state and redraws
 * all three icon groups. Each button handler changes one part of the state, read from the clicked
 * object's name, and redraws only its own group. The decide button stays disabled whenever the
 * filter is empty.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 埂E匁喰矽刁喰ち犬刁じき｣
/// </summary>
public class EquipWeaponSortPopup : MonoBehaviour {

    #region SerializeField var
    /// <summary>
    /// Indexed by the EquipSort value cast to int, so the order of these icons must follow that
    /// enum's order.
    /// </summary>
    [SerializeField]
    private List<GameObject> sortIcon;
    /// <summary>
    /// Indexed by the EquipSortType value cast to int, in the same way as sortIcon.
    /// </summary>
    [SerializeField]
    private List<GameObject> sortTypeIcon;
    /// <summary>
    /// Slot n-1 shows filter value n, so Fire (1) lights slot 0 and Earth (5) lights slot 4.
    /// </summary>
    [SerializeField]
    private List<GameObject> filterIcon;
    [SerializeField]
    private UIButton decideButton;
    #endregion
    
    #region private var
    private EquipWeaponEquipmentList.EquipSort sort;
    private EquipWeaponEquipmentList.EquipSortType sortType;
    /// <summary>
    /// Boot copies the caller's values into this list rather than keeping the caller's list. Values
    /// run from 1 to 5 and are put in ascending order after each toggle.
    /// </summary>
    private List<int> filter = new List<int>();
    #endregion
    
    #region symbol var
    /// <summary>
    /// OnDecideButton calls this with the current key, the direction and the popup's own filter
    /// list, not a copy. Nothing is called while it is unassigned.
    /// </summary>
    [HideInInspector]
    public Action<EquipWeaponEquipmentList.EquipSort, EquipWeaponEquipmentList.EquipSortType, System.Collections.Generic.List<int>> callbackDecide;
    [HideInInspector]
    public Action callbackClose;
    #endregion

    /// <summary>
    /// 埂E匹昀
    /// </summary>
    public void Boot(EquipWeaponEquipmentList.EquipSort _sort, EquipWeaponEquipmentList.EquipSortType _sortType, List<int> _filter) {
        sort = _sort;
        sortType = _sortType;
        if (filter.Count > 0) {
            filter.Clear();
        }
        foreach (var d in _filter) {
            filter.Add(d);
        }
        // An empty starting filter disables decide, the same rule that OnFilterButton applies.
        decideButton.isEnabled = filter.Count > 0;

        // UI更新
        UpdateSortIcon();
        UpdateSortTypeIcon();
        UpdateFilterIcon();
    }

    /// <summary>
    /// ソートアイコン更新
    /// </summary>
    private void UpdateSortIcon() {
        foreach (var d in sortIcon) {
            d.SetActive(false);
        }
        sortIcon[(int)sort].SetActive(true);
    }

    /// <summary>
    /// ソートタイプアイコン更新
    /// </summary>
    private void UpdateSortTypeIcon() {
        foreach (var d in sortTypeIcon) {
            d.SetActive(false);
        }
        sortTypeIcon[(int)sortType].SetActive(true);
    }

    /// <summary>
    /// フィルターアイコン更新
    /// </summary>
    private void UpdateFilterIcon() {
        foreach (var d in filterIcon) {
            d.SetActive(false);
        }
        foreach (var d in filter) {
            // Every filter value must lie in 1 to 5, because value n lights icon n-1.
            filterIcon[d - 1].SetActive(true);
        }
    }

    #region イベント処理
    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void OnDecideButton() {
        if (callbackDecide != null) {
            callbackDecide(sort, sortType, filter);
        }
    }

    /// <summary>
    /// 閉じるボタン
    /// </summary>
    public void OnCloseButton() {
        if (callbackClose != null) {
            callbackClose();
        }
    }

    /// <summary>
    /// ソートボタン
    /// </summary>
    public void OnSortButton(GameObject obj) {
        // A radio named "RadioLevel" becomes "Level". A name that matches no case leaves sort
        // unchanged, but the icons are still redrawn.
        string radio = obj.name.Replace("Radio", string.Empty);

        switch (radio) {
            case "Equipped":
                sort = EquipWeaponEquipmentList.EquipSort.Equipped;
                break;
            case "Number":
                sort = EquipWeaponEquipmentList.EquipSort.Number;
                break;
            case "Level":
                sort = EquipWeaponEquipmentList.EquipSort.Level;
                break;
            case "Day":
                sort = EquipWeaponEquipmentList.EquipSort.Day;
                break;
            case "Rarity":
                sort = EquipWeaponEquipmentList.EquipSort.Rarity;
                break;
        }
        UpdateSortIcon();
    }

    /// <summary>
    /// ソートタイプボタン
    /// </summary>
    public void OnSortTypeButton(GameObject obj) {
        // "RadioAscending" becomes "Ascending". Unknown names keep the current direction.
        string radio = obj.name.Replace("Radio", string.Empty);

        switch (radio) {
            case "Ascending":
                sortType = EquipWeaponEquipmentList.EquipSortType.Ascending;
                break;
            case "Decending":
                sortType = EquipWeaponEquipmentList.EquipSortType.Decending;
                break;
        }
        UpdateSortTypeIcon();
    }

    /// <summary>
    /// 木火土金水ボタン
    /// </summary>
    public void OnFilterButton(GameObject obj) {
        int type = 0;
        // "CheckBoxWater" becomes "Water" and maps to 2. An unknown name keeps type at 0, so the
        // filter is left untouched.
        string sample = obj.name.Replace("CheckBox", string.Empty);

        switch (sample) {
            case "Fire":
                type = 1;
                break;
            case "Water":
                type = 2;
                break;
            case "Wood":
                type = 3;
                break;
            case "Metal":
                type = 4;
                break;
            case "Earth":
                type = 5;
                break;
        }
        if (type != 0) {
            // Each click toggles the value, so the list never holds a duplicate.
            if (filter.Contains(type)) {
                filter.Remove(type);
            }
            else {
                filter.Add(type);
            }
        }
        // Keeps decide unusable while no element is chosen.
        if (filter.Count <= 0) {
            decideButton.isEnabled = false;
        }
        else {
            decideButton.isEnabled = true;
            // Re-sorting after an append keeps the list ascending; for example, [1, 4] plus 2
            // becomes [1, 2, 4].
            filter = filter.OrderBy(x => x).ToList();
        }
        UpdateFilterIcon();
    }
    #endregion
}
