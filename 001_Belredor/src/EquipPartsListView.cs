/*
 * Builds and runs a scrollable grid of equipment entries for one equipment category, in one of
 * four list modes: basement buildup, basement evolution, buildup material, or sale. Each Boot
 * method clears the old rows and refreshes the category tabs and count labels. It then gets a
 * filtered, sorted list from GetEquipmentList and creates one EquipListItem per entry, wiring the
 * item's tap callbacks back into this view. Taps either report a single basement choice or toggle
 * membership in selectedDetailList, which is shared across rebuilds. Sort, filter, tab and reset
 * actions all end in UpdateEquipmentList, which re-runs the Boot method that matches listMode.
 * Popups for sort, gender design and "no items" share one container.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Belredor.Data;

/// <summary>
/// Manages the list view's state (category, sort, filter, selection, displayed gender) and rebuilds
/// its rows from sceneEquipment.equipmentList whenever that state changes.
/// </summary>
public class EquipPartsListView : MonoBehaviour 
{
    /// <summary>
    /// Scene controller that supplies equipmentList, possessionMaxCnt and the detail screen; each
    /// Boot method sets it, so a Boot method must run before any button handler that rebuilds or
    /// filters.
    /// </summary>
    private SceneEquipment sceneEquipment;

    /// <summary>
    /// Sort keys offered by the sort popup; Equipped (0) is the default and is restored by
    /// ResetSortCondition.
    /// </summary>
    public enum EquipSort
    {
        Equipped = 0,
        Number,
        Level,
        Day,
        Rarity,
    }
    /// <summary>
    /// Direction applied to the primary sort key; tie-break keys keep their own fixed direction in
    /// GetEquipmentList.
    /// </summary>
    public enum EquipSortType
    {
        Ascending = 0,
        Decending,
    }

    /**
     * Item list declaration
     */
    [SerializeField]
    private GameObject listPrefab;

    /// <summary>
    /// Row GameObjects created by the last Boot call; each rebuild detaches and destroys them
    /// before making new ones.
    /// </summary>
    private List<GameObject> itemList = new List<GameObject>();

    [SerializeField]
    private UITable table;

    [SerializeField]
    private UILabel selectedCountLabel;
    [SerializeField]
    private UILabel selectableCountLabel;
    /// <summary>
    /// Denominator shown in the "selected/max" label; reaching it only changes the label's colour
    /// markup, and it does not block further selection.
    /// </summary>
    private const int SELECT_COUNT_MAX = 10;
    /// <summary>
    /// NGUI colour markup wrapped around a count string once it reaches its limit, e.g. "10/10" or
    /// "50/50".
    /// </summary>
    private const string FORMAT_MAX_SELECT = "[F9E900]{0}[-]";

    [SerializeField]
    private UIScrollView scrollView;

    /// <summary>
    /// Indexed by (int)equCategory, so the inspector order of both tab lists must follow the
    /// EquipmentCategory enum order, with four entries each.
    /// </summary>
    [SerializeField]
    private List<GameObject> tabButtonOff;
    [SerializeField]
    private List<GameObject> tabButtonOn;

    [HideInInspector]
    public EquipListItem.ListMode listMode;

    /// <summary>
    /// Set by BasementBoot and called with the single entry picked as the basement.
    /// </summary>
    [HideInInspector]
    public Action<EquipmentDetail> callbackSelectBasement;
    /// <summary>
    /// Called with the full selection from OnDecideButton, or with null from OnBackButton.
    /// </summary>
    [HideInInspector]
    public Action<List<EquipmentDetail>> callbackSelectMaterial;
    /// <summary>
    /// Called by SelectMaterial with each entry whose selection state was toggled, in both material
    /// and sale modes.
    /// </summary>
    [HideInInspector]
    public Action<EquipmentDetail> callbackSelectSellEquip;
    /// <summary>
    /// Invoked at the end of OnResetButton after the selection is cleared and the list rebuilt.
    /// </summary>
    [HideInInspector]
    public Action callbackSaleReset;
    /// <summary>
    /// Entry already chosen as the basement in material mode; it is passed to every item so the
    /// item can mark it.
    /// </summary>
    private EquipmentDetail basement = null;

    /// <summary>
    /// Entries currently picked in material or sale mode; it is kept across rebuilds by copying it
    /// in UpdateEquipmentList before a Boot call clears it.
    /// </summary>
    private List<EquipmentDetail> selectedDetailList = new List<EquipmentDetail>();

    [SerializeField]
    private GameObject genderViewer_man;
    [SerializeField]
    private GameObject genderViewer_woman;

    /// <summary>
    /// Which gender's design the items show; every Boot except a Sale reboot resets it from the
    /// player's sex, and OnGenderButton overrides it until the next rebuild.
    /// </summary>
    private bool genderIsMan;

    /// <summary>
    /// Values index popupList directly, so popupList must hold the gender, sort and none-item
    /// popups in this order.
    /// </summary>
    private enum ListPopup
    {
        GenderDesign = 0,
        Sort,
        NoneItem,
    }
    [SerializeField]
    private GameObject popupObject;
    [SerializeField]
    private List<GameObject> popupList;

    // Data
    private PlayerEquipmentInfo.EquipmentCategory equCategory;
    /// <summary>
    /// Defaults to Equipped, the enum's zero value, and is changed only by SetSortingCondition or
    /// ResetSortCondition.
    /// </summary>
    private EquipSort sort;
    private EquipSortType sortType = EquipSortType.Decending;
    /// <summary>
    /// Filter values matched against attribute in GetEquipmentList; it starts empty and a Boot call
    /// fills it with 1 to 5 the first time.
    /// </summary>
    private List<int> filtering = new List<int>();

    [SerializeField]
    private UIWidget widget;
    /// <summary>
    /// Height of one four-item row; the content widget's height is this times the number of rows.
    /// </summary>
    private const int WIDGET_HEIGHT_BASE = 180;


    /// <summary>
    /// Shows entries so the player can pick one as the base for buildup or evolution; picking goes
    /// through Co_SelectBasement, which may first ask about gender design.
    /// </summary>
    public void BasementBoot(SceneEquipment _scene, EquipListItem.ListMode _mode, Action<EquipmentDetail> _callbackBase = null)
    {
        sceneEquipment = _scene;
        listMode = _mode;
        callbackSelectBasement = _callbackBase;

        scrollView.ResetPosition ();

        // Displayed gender starts as the player's own sex on every basement rebuild, so a manual
        // gender toggle lasts only until the next rebuild.
        genderIsMan = (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Man);

        // Rows are detached before Destroy so that the table.Reposition below lays out an empty
        // table, because Destroy takes effect only at the end of the frame.
        if (itemList != null && itemList.Count > 0)
        {
            foreach( GameObject item in itemList)
            {
                item.transform.parent = null;
                Destroy(item);
            }

            itemList.Clear();
        }
        table.Reposition();

        // Fills the default filter 1 to 5 only when it is empty, so a filter chosen in the sort
        // popup survives later rebuilds.
        if (filtering != null && filtering.Count <= 0)
        {
            for( int i = 1; i <= 5; i++)
            {
                filtering.Add(i);
            }
        }

        // Turns on the "on" graphic for the current category's tab and the "off" graphic for the
        // other three.
        for( int i = 0; i < 4; i++)
        {
            if( i == (int)equCategory)
            {
                tabButtonOff[i].SetActive(false);
                tabButtonOn[i].SetActive(true);
            }
            else
            {
                tabButtonOff[i].SetActive(true);
                tabButtonOn[i].SetActive(false);
            }
        }

        if (selectedCountLabel)
        {
            selectedCountLabel.gameObject.SetActive(false);
        }
        // Shows owned count over possession limit, e.g. 48 owned with a limit of 50 gives "48/50",
        // and 50 of 50 is wrapped in the highlight markup.
        string _count = sceneEquipment.equipmentList.Count + "/" + sceneEquipment.possessionMaxCnt;
        if( sceneEquipment.equipmentList.Count >= sceneEquipment.possessionMaxCnt)
        {
            _count = string.Format(FORMAT_MAX_SELECT, _count);
        }
        selectableCountLabel.text = _count;

        List<EquipmentDetail> dataList = GetEquipmentList();

        foreach( EquipmentDetail _detail in dataList)
        {
            GameObject equipListItemObj = Instantiate(listPrefab) as GameObject;
            equipListItemObj.transform.parent = table.transform;
            equipListItemObj.transform.localScale = Vector3.one;
            EquipListItem itemInfo = equipListItemObj.GetComponent<EquipListItem>();
            // The row stays inactive while it is booted and is activated only after its data and
            // callbacks are set.
            equipListItemObj.SetActive(false);

            if( itemInfo != null)
            {
                // Only the two basement modes boot the item here; in any other mode the row is
                // added unbooted.
                if( listMode == EquipListItem.ListMode.BasementBuildup || listMode == EquipListItem.ListMode.BasementEvolution)
                {
                    itemInfo.Boot(sceneEquipment, _detail, listMode, false, false, null, null);
                    itemInfo.ChangeGenderDesign(genderIsMan);

                    itemInfo.callbackSelectBasement = Co_SelectBasement;
                    itemInfo.callbackLongTap = Co_LongTap;
                }
            }

            equipListItemObj.SetActive(true);
            itemList.Add(equipListItemObj);
        }

        table.Reposition();


        scrollView.ResetPosition ();

        // Content height rounds up to whole rows of four, e.g. 9 entries gives 9/4 = 2 with
        // remainder 1, so 3 rows and a height of 540.
        if (widget != null)
        {
            int count = dataList.Count / 4;
            if( dataList.Count % 4 > 0)
            {
                count++;
            }
            widget.height = WIDGET_HEIGHT_BASE * count;
        }


        // Gender toggle buttons are shown inverted: when the man design is displayed, only the
        // woman viewer is active, and vice versa.
        if(genderIsMan)
        {
            genderViewer_man.SetActive(false);
            genderViewer_woman.SetActive(true);
        }
        else
        {
            genderViewer_man.SetActive(true);
            genderViewer_woman.SetActive(false);
        }
    }

    /// <summary>
    /// Routes a basement tap through the gender design popup when CheckOpenGenderPopup requires it,
    /// and calls callbackSelectBasement only after the popup confirms.
    /// </summary>
    private void Co_SelectBasement(EquipmentDetail _detail)
    {
        if(CheckOpenGenderPopup(_detail))
        {
            GameObject popObj = OpenPopup(ListPopup.GenderDesign);
            EquipListPopupGenderDesign POP_gender = popObj.GetComponent<EquipListPopupGenderDesign>();

            if (POP_gender != null)
            {
                POP_gender.Boot(_detail, () =>
                {
                    ClosePopup();
                    callbackSelectBasement(_detail);
                }
                );
            }
        }
        else
        {
            callbackSelectBasement(_detail);
        }
    }

    /// <summary>
    /// Shows entries for choosing buildup materials, pre-selecting the entries in _list and marking
    /// the basement entry; taps toggle selection through Co_SelectMaterial.
    /// </summary>
    public void MaterialBoot(List<EquipmentDetail> _list, SceneEquipment _scene, EquipListItem.ListMode _mode, EquipmentDetail _basement = null, Action<List<EquipmentDetail>> _callbackMaterial = null)
    {
        sceneEquipment = _scene;
        listMode = _mode;
        callbackSelectMaterial = _callbackMaterial;
        // Stored so UpdateEquipmentList can pass the same basement back in when the list is
        // rebuilt.
        basement = _basement;

        scrollView.ResetPosition ();

        if (itemList != null && itemList.Count > 0)
        {
            foreach( GameObject item in itemList)
            {
                item.transform.parent = null;
                Destroy(item);
            }

            itemList.Clear();
        }
        table.Reposition();

        genderIsMan = (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Man);

        if (filtering != null && filtering.Count <= 0)
        {
            for( int i = 1; i <= 5; i++)
            {
                filtering.Add(i);
            }
        }

        for( int i = 0; i < 4; i++)
        {
            if( i == (int)equCategory)
            {
                tabButtonOff[i].SetActive(false);
                tabButtonOn[i].SetActive(true);
            }
            else
            {
                tabButtonOff[i].SetActive(true);
                tabButtonOn[i].SetActive(false);
            }
        }

        // Replaces the selection with _list; callers must not pass selectedDetailList itself,
        // because it would be cleared before being copied (UpdateEquipmentList passes a copy).
        if( selectedDetailList != null && selectedDetailList.Count > 0)
        {
            selectedDetailList.Clear();
        }
        foreach( EquipmentDetail _detail in _list)
        {
            selectedDetailList.Add(_detail);
        }

        // Unlike BasementBoot, the selected-count label is shown in this mode, e.g. 3 picked gives
        // "3/10".
        if (selectedCountLabel)
        {
            selectedCountLabel.gameObject.SetActive(true);
            string count = selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString();
            if(selectedDetailList.Count >= SELECT_COUNT_MAX)
            {
                count = string.Format(FORMAT_MAX_SELECT, selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString());
            }
            selectedCountLabel.text = count;
        }
        string _count = sceneEquipment.equipmentList.Count + "/" + sceneEquipment.possessionMaxCnt;
        if( sceneEquipment.equipmentList.Count >= sceneEquipment.possessionMaxCnt)
        {
            _count = string.Format(FORMAT_MAX_SELECT, _count);
        }
        selectableCountLabel.text = _count;

        List<EquipmentDetail> dataList = GetEquipmentList();

        foreach( EquipmentDetail _detail in dataList)
        {
            GameObject equipListItemObj = Instantiate(listPrefab) as GameObject;
            equipListItemObj.transform.parent = table.transform;
            equipListItemObj.transform.localScale = Vector3.one;
            EquipListItem itemInfo = equipListItemObj.GetComponent<EquipListItem>();

            if( itemInfo != null)
            {
                // Matching is by reference equality, so only the same EquipmentDetail instance as
                // the basement is flagged.
                bool isBasement = (basement != null && _detail == basement);
                itemInfo.Boot(sceneEquipment, _detail, listMode, selectedDetailList.Contains(_detail), isBasement, this, basement);

                itemInfo.ChangeGenderDesign(genderIsMan);

                itemInfo.callbackSelectMaterial = Co_SelectMaterial;
                itemInfo.callbackLongTap = Co_LongTap;
            }

            itemList.Add(equipListItemObj);
        }

        table.Reposition();

        scrollView.ResetPosition ();

        if (widget != null)
        {
            int count = dataList.Count / 4;
            if( dataList.Count % 4 > 0)
            {
                count++;
            }
            widget.height = WIDGET_HEIGHT_BASE * count;
        }


        if(genderIsMan)
        {
            genderViewer_man.SetActive(false);
            genderViewer_woman.SetActive(true);
        }
        else
        {
            genderViewer_man.SetActive(true);
            genderViewer_woman.SetActive(false);
        }
    }

    /// <summary>
    /// Shows entries for selling, pre-selecting _list; isReboot set to true clears the selection
    /// first and keeps the current displayed gender instead of resetting it from the player's data.
    /// </summary>
    public void SaleBoot(SceneEquipment _scene, EquipListItem.ListMode _mode, Action<EquipmentDetail> _callback, bool isReboot, List<EquipmentDetail> _list = null)
    {
        sceneEquipment = _scene;
        listMode = _mode;
        callbackSelectSellEquip = _callback;

        if (isReboot)
        {
            selectedDetailList.Clear();
        }

        if( selectedDetailList != null && selectedDetailList.Count > 0)
        {
            selectedDetailList.Clear();
        }
        if( _list != null && _list.Count > 0)
        {
            foreach( EquipmentDetail _detail in _list)
            {
                selectedDetailList.Add(_detail);
            }
        }

        if (itemList != null && itemList.Count > 0)
        {
            foreach( GameObject item in itemList)
            {
                item.transform.parent = null;
                Destroy(item);
            }

            itemList.Clear();
        }
        table.Reposition();
        scrollView.ResetPosition ();

        // UpdateEquipmentList always passes false, so a sort, tab or reset rebuild in sale mode
        // resets the displayed gender to the player's sex.
        if (!isReboot)
        {
            genderIsMan = (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Man);
        }

        if (filtering != null && filtering.Count <= 0)
        {
            for( int i = 1; i <= 5; i++)
            {
                filtering.Add(i);
            }
        }

        for( int i = 0; i < 4; i++)
        {
            if( i == (int)equCategory)
            {
                tabButtonOff[i].SetActive(false);
                tabButtonOn[i].SetActive(true);
            }
            else
            {
                tabButtonOff[i].SetActive(true);
                tabButtonOn[i].SetActive(false);
            }
        }

        if (selectedCountLabel)
        {
            selectedCountLabel.gameObject.SetActive(true);
            string count = selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString();
            if(selectedDetailList.Count >= SELECT_COUNT_MAX)
            {
                count = string.Format(FORMAT_MAX_SELECT, selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString());
            }
            selectedCountLabel.text = count;
        }
        string _count = sceneEquipment.equipmentList.Count + "/" + sceneEquipment.possessionMaxCnt;
        if( sceneEquipment.equipmentList.Count >= sceneEquipment.possessionMaxCnt)
        {
            _count = string.Format(FORMAT_MAX_SELECT, _count);
        }
        selectableCountLabel.text = _count;

        List<EquipmentDetail> dataList = GetEquipmentList();

        foreach( EquipmentDetail _detail in dataList)
        {
            GameObject equipListItemObj = Instantiate(listPrefab) as GameObject;
            equipListItemObj.transform.parent = table.transform;
            equipListItemObj.transform.localScale = Vector3.one;
            EquipListItem itemInfo = equipListItemObj.GetComponent<EquipListItem>();

            if( itemInfo != null)
            {
                // Sale rows never carry a basement, so the basement flag is false and the basement
                // argument is null.
                itemInfo.Boot(sceneEquipment, _detail, listMode, selectedDetailList.Contains(_detail), false, this, null);

                itemInfo.ChangeGenderDesign(genderIsMan);

                itemInfo.callbackSelectMaterial = Co_SelectMaterial;
                itemInfo.callbackLongTap = Co_LongTap;
            }

            itemList.Add(equipListItemObj);
        }

        table.Reposition();

        scrollView.ResetPosition ();

        if (widget != null)
        {
            int count = dataList.Count / 4;
            if( dataList.Count % 4 > 0)
            {
                count++;
            }
            widget.height = WIDGET_HEIGHT_BASE * count;
        }


        if(genderIsMan)
        {
            genderViewer_man.SetActive(false);
            genderViewer_woman.SetActive(true);
        }
        else
        {
            genderViewer_man.SetActive(true);
            genderViewer_woman.SetActive(false);
        }
    }

    /// <summary>
    /// Public entry for material and sale taps; opens the gender design popup when needed,
    /// otherwise toggles the entry's selection at once.
    /// </summary>
    public void Co_SelectMaterial(EquipmentDetail _detail)
    {
        if(CheckOpenGenderPopup(_detail))
        {
            GameObject popObj = OpenPopup(ListPopup.GenderDesign);
            EquipListPopupGenderDesign POP_gender = popObj.GetComponent<EquipListPopupGenderDesign>();

            if (POP_gender != null)
            {
                POP_gender.Boot(_detail, () =>
                                {
                                    ClosePopup();
                                    SelectMaterial(_detail);
                                }
                                );
            }
        }
        else
        {
            SelectMaterial(_detail);
        }
    }

    /// <summary>
    /// Toggles the entry in selectedDetailList, refreshes the "selected/max" label and reports the
    /// toggled entry; it does not check SELECT_COUNT_MAX, so counts above it are shown with the
    /// highlight markup.
    /// </summary>
    private void SelectMaterial(EquipmentDetail _detail)
    {
        {
            if (selectedDetailList.Contains(_detail))
            {
                selectedDetailList.Remove(_detail);
            }
            else
            {
                selectedDetailList.Add(_detail);
            }

            string count = selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString();
            if(selectedDetailList.Count >= SELECT_COUNT_MAX)
            {
                count = string.Format(FORMAT_MAX_SELECT, selectedDetailList.Count.ToString() + "/" + SELECT_COUNT_MAX.ToString());
            }
            // selectedCountLabel is used without the null check the Boot methods apply, so this
            // needs the label assigned in the inspector.
            selectedCountLabel.text = count;

            // This callback is set only by SaleBoot, so in material mode the toggle is reported
            // only through the label and the later decide or back call.
            if (callbackSelectSellEquip != null)
            {
                callbackSelectSellEquip(_detail);
            }
        }
    }

    /// <summary>
    /// In material and sale modes the detail screen gets Co_RegistedFavorite, so toggling favourite
    /// there can change the current selection; the other modes pass no callback.
    /// </summary>
    private void Co_LongTap(EquipmentDetail _detail)
    {
        if (listMode == EquipListItem.ListMode.BuildupMaterial || listMode == EquipListItem.ListMode.Sale)
        {
            sceneEquipment.ShowEquipmentDetail(_detail, Co_RegistedFavorite);
        }
        else
        {
            sceneEquipment.ShowEquipmentDetail(_detail, null);
        }
    }

    /// <summary>
    /// When the detail screen reports a favourite change for an entry that is currently selected,
    /// SelectMaterial removes it from the selection, whatever the flag's value.
    /// </summary>
    private void Co_RegistedFavorite(bool isFavorite, EquipmentDetail detail)
    {
        if (selectedDetailList.Contains(detail))
        {
            SelectMaterial(detail);
        }
    }

    /// <summary>
    /// Rebuilds the list with the current mode, category, sort, filter and selection.
    /// </summary>
    public void ReloadList()
    {
        UpdateEquipmentList();
    }

    public int GetMaterialSelectedCount()
    {
        return selectedDetailList.Count;
    }

    /// <summary>
    /// Returns true when a tap should first show the gender design popup. An entry that is already
    /// selected returns false, so deselecting never asks. A missing player record returns true.
    /// Player sex None returns false. A common-design entry returns false. Otherwise it returns
    /// true only when the displayed gender differs from the player's sex.
    /// </summary>
    private bool CheckOpenGenderPopup(EquipmentDetail _detail)
    {
        if (selectedDetailList.Contains(_detail))
        {
            return false;
        }

        PlayerData pldt = OmGlobalValues.GetInstance().GetMyselfPlayerData ();
        if(pldt == null)
        {
            return true;
        }
        if (pldt.Sex == PlayerData.PlayerSex.None)
        {
            return false;
        }

        if (_detail.isCommonDesign)
        {
            return false;
        }

        if (pldt.Sex == PlayerData.PlayerSex.Man)
        {
            if (genderIsMan == false)
            {
                return true;
            }
        }
        else if (pldt.Sex == PlayerData.PlayerSex.Woman)
        {
            if (genderIsMan == true)
            {
                return true;
            }
        }

        return false;
    }

    /**
     * 装備リストの取得
     */
    private List<EquipmentDetail> GetEquipmentList()
    {
        // Filters the scene's equipment to the current category and filter values, then orders it
        // by the current sort; it returns an empty list if nothing matches.
        List<EquipmentDetail> list = new List<EquipmentDetail>();

        List<EquipmentDetail> temp = new List<EquipmentDetail>();
        List<EquipmentDetail> showList = new List<EquipmentDetail>();

        // フィルタ選択
        foreach( int fil in filtering)
        {
            // Category enum value plus one is compared with equipmentType, and each filter value
            // plus one with attribute, e.g. filter value 1 keeps entries whose attribute is 2.
            temp = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == ((int)equCategory + 1) && x.attribute == fil + 1);

            if( temp != null && temp.Count > 0)
            {
                foreach( EquipmentDetail _detail in temp)
                {
                    showList.Add(_detail);
                }
            }
            temp.Clear();
        }

        // 存在する場合
        if( showList != null && showList.Count > 0)
        {
            // Each sort has a primary key in the chosen direction, then fixed tie-breaks (usually
            // level descending, then equipmentId ascending) so that equal keys have a stable
            // order.
            switch(sort)
            {
            case EquipSort.Equipped:
                // Equipped sort puts first the one entry (if any) whose equippedType is 2, then
                // all entries whose equippedType is 3 ordered by equipmentId, then the rest
                // ordered by rarity in the chosen direction.
                EquipmentDetail main = showList.Find(x => x.equippedType == 2);
                if( main != null)
                {
                    list.Add(main);
                    showList.Remove(main);
                }

                List<EquipmentDetail> sub = showList.FindAll(x => x.equippedType == 3);
                sub = sub.OrderBy(x => x.equipmentId).ToList();
                if( sub != null && sub.Count > 0)
                {
                    foreach( EquipmentDetail _detail in sub)
                    {
                        list.Add(_detail);
                        showList.Remove(_detail);
                    }
                }

                if( sortType == EquipSortType.Ascending)
                {
                    showList = showList.OrderBy(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }
                else if (sortType == EquipSortType.Decending)
                {
                    showList = showList.OrderByDescending(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }

                foreach( EquipmentDetail _detail in showList)
                {
                    list.Add(_detail);
                }
                break;

            case EquipSort.Number:
                if( sortType == EquipSortType.Ascending)
                {
                    list = showList.OrderBy(x => x.equipmentId).ThenByDescending(x => x.level).ToList();
                }
                else if (sortType == EquipSortType.Decending)
                {
                    list = showList.OrderByDescending(x => x.equipmentId).ThenByDescending(x => x.level).ToList();
                }
                break;

            case EquipSort.Level:
                if( sortType == EquipSortType.Ascending)
                {
                    list = showList.OrderBy(x => x.level).ThenByDescending(x => x.rarity).ThenBy(x => x.equipmentId).ToList();
                }
                else if (sortType == EquipSortType.Decending)
                {
                    list = showList.OrderByDescending(x => x.level).ThenByDescending(x => x.rarity).ThenBy(x => x.equipmentId).ToList();
                }
                break;

            case EquipSort.Day:
                if( sortType == EquipSortType.Ascending)
                {
                    // createdAt is parsed with DateTime.Parse for each entry, so every createdAt
                    // string in the filtered set must parse in the current culture or the sort
                    // throws.
                    list = showList.OrderBy(x => DateTime.Parse(x.createdAt)).ThenByDescending(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }
                else if (sortType == EquipSortType.Decending)
                {
                    list = showList.OrderByDescending(x => DateTime.Parse(x.createdAt)).ThenByDescending(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }
                break;

            case EquipSort.Rarity:
                if( sortType == EquipSortType.Ascending)
                {
                    list = showList.OrderBy(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }
                else if (sortType == EquipSortType.Decending)
                {
                    list = showList.OrderByDescending(x => x.rarity).ThenByDescending(x => x.level).ThenBy(x => x.equipmentId).ToList();
                }
                break;

            }
        }

        return list;
    }

    /**
     * ソート条件の設定
     */
    private void SetSortingCondition(EquipSort _sort, EquipSortType _sortType, List<int> _filter)
    {
        // Applies the sort popup's choice only if the new filter leaves at least one entry in the
        // current category; otherwise it opens the no-item popup and keeps the previous sort,
        // order and filter.
        List<EquipmentDetail> temp = new List<EquipmentDetail>();
        List<EquipmentDetail> showList = new List<EquipmentDetail>();

        // フィルタ選択
        foreach( int fil in _filter)
        {
            temp = sceneEquipment.equipmentList.FindAll(x => x.equipmentType == ((int)equCategory + 1) && x.attribute == fil + 1);

            if( temp != null && temp.Count > 0)
            {
                foreach( EquipmentDetail _detail in temp)
                {
                    showList.Add(_detail);
                }
            }
            temp.Clear();
        }

        if( showList != null && showList.Count > 0)
        {
            sort = _sort;
            sortType = _sortType;
            // The filter is copied value by value into the existing list, so a list handed to the
            // sort popup by OnSortButton is the same instance that gets updated here.
            if( filtering != null && filtering.Count > 0)
            {
                filtering.Clear();
                foreach( int fil in _filter)
                {
                    filtering.Add(fil);
                }
            }

            ClosePopup();
            UpdateEquipmentList();
        }
        else
        {
            // The sort popup stays hidden behind the no-item popup, and its close callback closes
            // the whole popup container.
            GameObject popObj = OpenPopup(ListPopup.NoneItem);
            if( popObj != null)
            {
                EquipListNoneEquipPopup POP = popObj.GetComponent<EquipListNoneEquipPopup>();
                if( POP != null)
                {
                    POP.callback = ClosePopup;
                }
            }
        }
    }

    /// <summary>
    /// Restores Equipped sort, descending order and all five filter values; it does not rebuild the
    /// list, so the caller must trigger a reload.
    /// </summary>
    public void ResetSortCondition()
    {
        sort = EquipSort.Equipped;
        sortType = EquipSortType.Decending;
        filtering.Clear();

        for( int i = 1; i <= 5; i++)
        {
            filtering.Add(i);
        }
    }

    /// <summary>
    /// Re-runs the Boot method that matches listMode, so that tab, sort and reset changes take
    /// effect while the current selection is kept.
    /// </summary>
    private void UpdateEquipmentList()
    {
        // A copy is needed because MaterialBoot and SaleBoot clear selectedDetailList before
        // refilling it from the list they are given.
        List<EquipmentDetail> _tb = new List<EquipmentDetail>();
        foreach( EquipmentDetail check in selectedDetailList)
        {
            _tb.Add(check);
        }

        switch(listMode)
        {
        case EquipListItem.ListMode.BasementBuildup:
        case EquipListItem.ListMode.BasementEvolution:
            BasementBoot(sceneEquipment, listMode, callbackSelectBasement);
            break;

        case EquipListItem.ListMode.BuildupMaterial:
            MaterialBoot(_tb, sceneEquipment, listMode, basement, callbackSelectMaterial);
            break;

        case EquipListItem.ListMode.Sale:
            SaleBoot(sceneEquipment, listMode, callbackSelectSellEquip, false, _tb);
            break;

        // Any other list mode leaves the current rows unchanged.
        default:
            // 何もしない
            break;
        }
    }

    /**
     * ポップアップの開放
     */
    private GameObject OpenPopup(ListPopup _pop)
    {
        // Hides every popup, shows the shared container, then enables the one indexed by the
        // ListPopup value, so only one popup is visible at a time.
        foreach( GameObject item in popupList)
        {
            item.SetActive(false);
        }
        popupObject.SetActive(true);

        GameObject popup = popupList[(int)_pop];
        popup.SetActive(true);

        return popup;
    }

    /**
     * ポップアップを閉じる
     */
    private void ClosePopup()
    {
        // Hides every popup and the container; the back-key handlers treat an inactive container
        // as "no popup open".
        foreach( GameObject item in popupList)
        {
            item.SetActive(false);
        }
        popupObject.SetActive(false);
    }

    /**
     * ボタン：並び替え条件
     */
    public void OnSortButton()
    {
        // Opens the sort popup with the current settings; its decide callback routes through
        // SetSortingCondition, which re-checks that the result is non-empty before applying it.
        GameObject popObj = OpenPopup(ListPopup.Sort);
        if( popObj != null)
        {
            EquipListSortPopup POP_Sort = popObj.GetComponent<EquipListSortPopup>();
            if(POP_Sort != null)
            {
                POP_Sort.Boot(sort, sortType, filtering);
                POP_Sort.callbackDecide = SetSortingCondition;
                POP_Sort.callbackClose = ClosePopup;
            }
        }
    }

    /// <summary>
    /// Clears the selection state on every row and in selectedDetailList, rebuilds the list, and
    /// then notifies callbackSaleReset.
    /// </summary>
    public void OnResetButton()
    {
        foreach( GameObject item in itemList)
        {
            EquipListItem _item = item.GetComponent<EquipListItem>();
            if( _item != null)
            {
                _item.RemoveSelect();
            }
        }
        selectedDetailList.Clear();

        UpdateEquipmentList();

        if (callbackSaleReset != null)
        {
            callbackSaleReset();
        }
    }

    /**
     * ボタン：性別切り替え
     */
    public void OnGenderButton(GameObject obj)
    {
        // The button's GameObject name decides the gender, which must be exactly "Man" or "Woman";
        // any other name keeps genderIsMan and only re-applies it to the rows.
        if (obj.name.Equals("Man"))
        {
            genderViewer_man.SetActive(false);
            genderViewer_woman.SetActive(true);
            genderIsMan =  true;
        }
        else if (obj.name.Equals("Woman"))
        {
            genderViewer_man.SetActive(true);
            genderViewer_woman.SetActive(false);
            genderIsMan =  false;
        }

        // Re-skins the existing rows in place without rebuilding the list.
        foreach( GameObject item in itemList)
        {
            EquipListItem _item = item.GetComponent<EquipListItem>();
            if( _item != null)
            {
                _item.ChangeGenderDesign(genderIsMan);
            }
        }
    }

    /**
     * ボタン：タブ切り替え
     */
    public void OnTubButton(GameObject obj)
    {
        /**
         * Object name
         * - Weapon
         * - Head
         * - Tops
         * - Bottoms
         */

        string name = obj.name.Replace("Tab", string.Empty);
        // Strips the "Tab" and "Off" parts of the button name, e.g. "TabWeaponOff" becomes
        // "Weapon", which is then matched against the four category names.
        name = name.Replace("Off", string.Empty);

        switch(name)
        {
        case "Weapon":
            equCategory = PlayerEquipmentInfo.EquipmentCategory.Weapon;
            break;

        case "Head":
            equCategory = PlayerEquipmentInfo.EquipmentCategory.Head;
            break;

        case "Tops":
            equCategory = PlayerEquipmentInfo.EquipmentCategory.Tops;
            break;

        case "Bottoms":
            equCategory = PlayerEquipmentInfo.EquipmentCategory.Bottoms;
            break;

        // An unmatched name keeps the current category, but the tabs are still refreshed and the
        // list is rebuilt.
        default:
            //何もしない
            break;
        }

        for( int i = 0; i < 4; i++)
        {
            if( i == (int)equCategory)
            {
                tabButtonOff[i].SetActive(false);
                tabButtonOn[i].SetActive(true);
            }
            else
            {
                tabButtonOff[i].SetActive(true);
                tabButtonOn[i].SetActive(false);
            }
        }

        UpdateEquipmentList();
    }

    /**
     * ボタン：戻る
     */
    public void OnBackButton()
    {
        // A null argument tells the receiver that the player backed out without deciding.
        if (callbackSelectMaterial != null)
        {
            callbackSelectMaterial(null);
        }
    }

    /**
     * ボタン：決定
     */
    public void OnDecideButton()
    {
        // Passes the selectedDetailList field itself, so the receiver sees any later changes made
        // to the selection by this view.
        if (callbackSelectMaterial != null)
        {
            callbackSelectMaterial(selectedDetailList);
        }
    }

    /// <summary>
    /// Back key closes the open popup first: the gender popup handles the key itself, and any other
    /// popup is closed. With no popup open, the key acts as the back button.
    /// </summary>
    public void CallOnBackKey()
    {
        if( popupObject.activeSelf)
        {
            if( popupList[(int)ListPopup.GenderDesign].activeSelf)
            {
                EquipListPopupGenderDesign POP = popupList[(int)ListPopup.GenderDesign].GetComponent<EquipListPopupGenderDesign>();
                if( POP != null)
                {
                    POP.CallOnBackKey();
                }
            }
            else
            {
                ClosePopup();
            }
        }
        else
        {
            OnBackButton();
        }
    }

    /// <summary>
    /// Same popup handling as CallOnBackKey, but with no popup open it does nothing and returns
    /// false, so the caller can handle the key.
    /// </summary>
    public bool CallOnBackKey_Other()
    {
        if( popupObject.activeSelf)
        {
            if( popupList[(int)ListPopup.GenderDesign].activeSelf)
            {
                EquipListPopupGenderDesign POP = popupList[(int)ListPopup.GenderDesign].GetComponent<EquipListPopupGenderDesign>();
                if( POP != null)
                {
                    POP.CallOnBackKey();
                }
            }
            else
            {
                ClosePopup();
            }

            // True reports that an open popup consumed the back key.
            return true;
        }
        else
        {
            return false;
        }
    }
}
