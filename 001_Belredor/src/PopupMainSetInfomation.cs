/*
 * Fills a popup that shows two saved equipment loadouts and forwards its buttons to the callbacks
 * that Boot supplies. Boot takes the scene's set entries with setId 2 for the first slot and 3 for
 * the second. It resolves each entry to an EquipmentDetail by id and shows either the filled panel
 * with icons or the empty panel. The button handlers read the slot number from the pressed
 * object's name and pass 1 or 2; the call button also passes the stored detail lists. Boot must
 * therefore run before any button is pressed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PopupMainSetInfomation : MonoBehaviour
{

    /// <summary>
    /// The source of equipSetData and equipmentList, set by Boot.
    /// </summary>
    private SceneEquipment sceneEquipment;

    [SerializeField, Header("セット1")]
    private GameObject backgroud1;

    [SerializeField]
    private GameObject backgroud1_none;

    [SerializeField]
    private GameObject equipmentTextureObject1;

    [SerializeField]
    private List<UITexture> equipmentTexture1;

    [SerializeField]
    private GameObject overWriteButton1;

    [SerializeField]
    private GameObject callSetButton1;

    [SerializeField, Header("セット2")]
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

    /// <summary>
    /// Any of these may be null, in which case the matching button handler does nothing.
    /// </summary>
    private System.Action callbackClosePopup;
    private System.Action<int> callbackOverwrite;
    private System.Action<int, List<EquipmentDetail>, List<EquipmentDetail>> callbackCallEquipSet;
    /// <summary>
    /// The loadout lists are re-read and the detail lists cleared on every Boot, so the popup can
    /// be booted again on each open.
    /// </summary>
    private List<EquipmentSetData> equipSet1 = new List<EquipmentSetData>();
    private List<EquipmentSetData> equipSet2 = new List<EquipmentSetData>();
    private List<EquipmentDetail> equipSet1Details = new List<EquipmentDetail>();
    /// <summary>
    /// These hold only items whose set entry has position 0, and only they get icons.
    /// </summary>
    private List<EquipmentDetail> equipSet1MainDetails = new List<EquipmentDetail>();
    private List<EquipmentDetail> equipSet2Details = new List<EquipmentDetail>();
    private List<EquipmentDetail> equipSet2MainDetails = new List<EquipmentDetail>();
    /// <summary>
    /// Reused for every icon: it is cleared and refilled before each Load call.
    /// </summary>
    private IDictionary iconInfo = new Dictionary<string, object>();

    public void Boot(SceneEquipment _scene, System.Action _callbackClose = null, System.Action<int> _callbackOverwrite = null,
                     System.Action<int, List<EquipmentDetail>, List<EquipmentDetail>> _callbackCall = null)
    {
        // init
        sceneEquipment = _scene;
        callbackClosePopup = _callbackClose;
        callbackOverwrite = _callbackOverwrite;
        callbackCallEquipSet = _callbackCall;
        equipSet1Details.Clear(); equipSet1MainDetails.Clear();
        equipSet2Details.Clear(); equipSet2MainDetails.Clear();

        // get equipment set
        equipSet1 = sceneEquipment.equipSetData.FindAll(x => x.setId == 2);
        equipSet2 = sceneEquipment.equipSetData.FindAll(x => x.setId == 3);

        if (equipSet1 != null && equipSet1.Count > 0)
        {
            backgroud1_none.SetActive(false);
            backgroud1.SetActive(true);
            equipmentTextureObject1.SetActive(true);
            overWriteButton1.SetActive(true);
            callSetButton1.SetActive(true);

            // datas load
            foreach (EquipmentSetData set1Dat in equipSet1)
            {
                // Entries whose id has no match in equipmentList are skipped. A slot can therefore
                // show the filled panel with fewer icons, or none.
                EquipmentDetail equipmentDetail = sceneEquipment.equipmentList.Find(x => x.id == set1Dat.id);
                if (equipmentDetail != null)
                {
                    equipSet1Details.Add(equipmentDetail);
                    // Every resolved item goes into the full list, and items at position 0 also go
                    // into the main list.
                    if (set1Dat.position == 0)
                        equipSet1MainDetails.Add(equipmentDetail);
                }
            }

            // sort
            equipSet1Details = equipSet1Details.OrderBy(x => x.equipmentType).ToList();
            equipSet1MainDetails = equipSet1MainDetails.OrderBy(x => x.equipmentType).ToList();
            foreach (EquipmentDetail data in equipSet1MainDetails)
            {
                // equipmentType picks the texture by 1-based index: type 1 uses
                // equipmentTexture1[0] and type 3 uses [2]. A type of 0 or one beyond the list
                // size throws. If two main items share a type, the later one loads into the same
                // texture last.
                OmIconTextureAttach iconAttach = equipmentTexture1[data.equipmentType - 1].GetComponent<OmIconTextureAttach>();
                if (iconAttach != null)
                {
                    iconInfo.Clear();
                    // The icon request uses an item_type of 1, the item's equipment and manage
                    // ids, the player's sex cast to int as gender, the type as avatar_category,
                    // and the rarity.
                    iconInfo.Add("item_type", 1);
                    iconInfo.Add("item_id", data.equipmentId);
                    iconInfo.Add("mng_id", data.manageId_man);
                    iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                    iconInfo.Add("avatar_category", data.equipmentType);
                    iconInfo.Add("rarity", data.rarity);
                    iconAttach.Load(iconInfo, null);
                }
            }
        }
        else
        {
            // With no entries, the slot shows only the empty background and hides its icons and
            // both buttons.
            backgroud1_none.SetActive(true);
            backgroud1.SetActive(false);
            equipmentTextureObject1.SetActive(false);
            overWriteButton1.SetActive(false);
            callSetButton1.SetActive(false);
        }

        // Slot 2 repeats the slot 1 steps with its own objects, lists and equipmentTexture2.
        if (equipSet2 != null && equipSet2.Count > 0)
        {
            backgroud2_none.SetActive(false);
            backgroud2.SetActive(true);
            equipmentTextureObject2.SetActive(true);
            overWriteButton2.SetActive(true);
            callSetButton2.SetActive(true);

            // datas load
            foreach (EquipmentSetData set2Dat in equipSet2)
            {
                EquipmentDetail equipmentDetail = sceneEquipment.equipmentList.Find(x => x.id == set2Dat.id);
                if (equipmentDetail != null)
                {
                    equipSet2Details.Add(equipmentDetail);
                    if (set2Dat.position == 0)
                        equipSet2MainDetails.Add(equipmentDetail);
                }
            }

            equipSet2Details = equipSet2Details.OrderBy(x => x.equipmentType).ToList();
            equipSet2MainDetails = equipSet2MainDetails.OrderBy(x => x.equipmentType).ToList();
            foreach (EquipmentDetail data in equipSet2MainDetails)
            {
                OmIconTextureAttach iconAttach = equipmentTexture2[data.equipmentType - 1].GetComponent<OmIconTextureAttach>();
                if (iconAttach != null)
                {
                    iconInfo.Clear();
                    iconInfo.Add("item_type", 1);
                    iconInfo.Add("item_id", data.equipmentId);
                    iconInfo.Add("mng_id", data.manageId_man);
                    iconInfo.Add("gender", (int)OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex);
                    iconInfo.Add("avatar_category", data.equipmentType);
                    iconInfo.Add("rarity", data.rarity);
                    iconAttach.Load(iconInfo, null);
                }
            }
        }
        else
        {
            backgroud2_none.SetActive(true);
            backgroud2.SetActive(false);
            equipmentTextureObject2.SetActive(false);
            overWriteButton2.SetActive(false);
            callSetButton2.SetActive(false);
        }

    }

    public void OnCloseButton()
    {
        if (callbackClosePopup != null) callbackClosePopup();
    }

    public void OnFirstSetSaveButton(GameObject obj)
    {
        // The slot comes from the object name with SetNone removed, so SetNone1 gives 1. Any other
        // remainder is ignored. The empty-slot button reports through the same overwrite callback
        // as the overwrite button.
        var name = obj.name.Replace("SetNone", string.Empty);
        if (callbackOverwrite != null)
        {
            switch (name)
            {
                case "1":
                    callbackOverwrite(1);
                    break;
                case "2":
                    callbackOverwrite(2);
                    break;
            }
        }
    }

    public void OnOverwriteButton(GameObject obj)
    {
        // The slot comes from the name with BtnOverwrite removed, so BtnOverwrite2 gives 2.
        var name = obj.name.Replace("BtnOverwrite", string.Empty);
        if (callbackOverwrite != null)
        {
            switch (name)
            {
                case "1":
                    callbackOverwrite(1);
                    break;
                case "2":
                    callbackOverwrite(2);
                    break;
            }
        }
    }

    public void OnCallSetButton(GameObject obj)
    {
        // BtnCall1 passes slot 1 with its main and full detail lists as the last Boot filled them.
        var name = obj.name.Replace("BtnCall", string.Empty);
        if (callbackCallEquipSet != null)
        {
            switch (name)
            {
                case "1":
                    callbackCallEquipSet(1, equipSet1MainDetails, equipSet1Details);
                    break;
                case "2":
                    callbackCallEquipSet(2, equipSet2MainDetails, equipSet2Details);
                    break;
            }
        }
    }
}
