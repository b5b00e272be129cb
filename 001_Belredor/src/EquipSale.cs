/*
 * Runs the equipment sale screen, from picking items through confirming them to the sale itself.
 * The list view reports each tapped part to Co_SelectedParts, which toggles it in saleEquipList,
 * re-sums the prices into getTotalMoney, and enables the decide button only when that total is
 * positive. Deciding opens a confirm popup, first a rarity confirm if any selected item has rarity
 * 3 or more, then a sale confirm. A sale that would pass the money cap shows a money-over popup,
 * whose decide still sells. ExecEquipmentSale waits for the scene's sale, closes all popups and
 * resets the selection through ReBoot. Boot must run first, because it stores the scene that the
 * sale and the cap check use.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class EquipSale : MonoBehaviour
{
    // [S] Define ==========
    private enum SalePopup
    {
        /// <summary>
        /// The values are used as indexes into popupList, so the inspector order of popupList must
        /// be rarity man, rarity woman, sale man, sale woman, money over.
        /// </summary>
        RarityConfirmMan = 0,
        RarityConfirmWoman,

        SaleConfirmMan,
        SaleConfirmWoman,

        MoneyOver, //所持上限を超える
    }
    // [E] Define ==========

    // [S] SerializeField ==========
    private SceneEquipment      sceneEquipment      = null;

    [SerializeField]
    private UILabel             getMoneyLabel       = null;

    [SerializeField]
    private EquipPartsListView  equipmentList       = null;

    [SerializeField]
    private UIButton            decideSellButton    = null;

    //ポップアップ
    [SerializeField]
    private GameObject          popupObject         = null;
    /// <summary>
    /// These are children of popupObject, indexed by SalePopup; every open hides all entries before
    /// showing one, so only one popup is visible at a time.
    /// </summary>
    [SerializeField]
    private List<GameObject>    popupList           = null;
    // [E] SerializeField ==========


    // [S] Member ==========
    private List<EquipmentDetail>       saleEquipList   = new List<EquipmentDetail>();

    /// <summary>
    /// The sum of price over saleEquipList, rebuilt from zero on each change; for example, items
    /// priced 100 and 250 give 350.
    /// </summary>
    private int                         getTotalMoney       = 0;


    //ポップアップ
    private EquipSaleConfirm.ConfirmType    confirmType     = EquipSaleConfirm.ConfirmType.None;
    /// <summary>
    /// Set from the player's sex when a confirm opens and flipped by Co_ChangeGender; together with
    /// confirmType it picks which popupList entry is shown.
    /// </summary>
    private EquipSaleConfirm.DesignGender   designGender    = EquipSaleConfirm.DesignGender.None;
    private EquipSale.SalePopup             showPopup       = SalePopup.RarityConfirmMan;
    // [E] Member ==========


    // [S] Public Function ==========
    public void Boot(SceneEquipment _scene)
    {
        sceneEquipment  = _scene;

        getTotalMoney   = 0;

        if (saleEquipList.Count > 0)
        {
            saleEquipList.Clear();
        }

        //リストの並び替え情報をリセットして、再びクリック時にもリストが崩れないようにする
        if (equipmentList != null)
        {
            // The sort reset happens only here and not in ReBoot, which passes true instead of
            // false as the last argument and does not reassign callbackSaleReset.
            equipmentList.ResetSortCondition();
            equipmentList.SaleBoot(sceneEquipment, EquipListItem.ListMode.Sale, Co_SelectedParts, false);
            // Lets the list view clear this screen's selection through SaleEquipReset.
            equipmentList.callbackSaleReset = SaleEquipReset;
        }

        getMoneyLabel.text          = getTotalMoney.ToString();
        // Nothing is selected yet, so selling is blocked until Co_SelectedParts finds a total
        // above zero.
        decideSellButton.isEnabled  = false;
    }

    /// <summary>
    /// Runs after a completed sale; it empties the selection, rebuilds the list, then unloads
    /// unreferenced assets and forces a collection before resetting the label and button.
    /// </summary>
    private void ReBoot()
    {
        getTotalMoney   = 0;

        if (saleEquipList.Count > 0)
        {
            saleEquipList.Clear();
        }

        //リストの並び替え情報をリセットして、再びクリック時にもリストが崩れないようにする
        if (equipmentList != null)
        {
            equipmentList.SaleBoot(sceneEquipment, EquipListItem.ListMode.Sale, Co_SelectedParts, true);
        }

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        getMoneyLabel.text          = getTotalMoney.ToString();
        decideSellButton.isEnabled  = false;
    }

    /// <summary>
    /// The list's selection callback; a second call with the same detail removes it again, and a
    /// null detail only recomputes the total.
    /// </summary>
    public void Co_SelectedParts(EquipmentDetail detail)
    {
        if (detail != null)
        {
            if (saleEquipList.Contains(detail))
            {
                saleEquipList.Remove(detail);
            }
            else
            {
                saleEquipList.Add(detail);
            }
        }

        getTotalMoney       = 0;
        foreach (EquipmentDetail data in saleEquipList)
        {
            getTotalMoney += data.price;
        }

        // Items that are all priced 0 leave the button disabled, so they cannot be sold alone.
        decideSellButton.isEnabled = (getTotalMoney > 0);

        getMoneyLabel.text  = getTotalMoney.ToString();
    }

    /// <summary>
    /// Called by the list view; after the clear the total is 0, the label shows 0 and the decide
    /// button is disabled.
    /// </summary>
    public void SaleEquipReset()
    {
        saleEquipList.Clear();

        getTotalMoney       = 0;
        foreach (EquipmentDetail data in saleEquipList)
        {
            getTotalMoney += data.price;
        }

        decideSellButton.isEnabled = (getTotalMoney > 0);
        getMoneyLabel.text  = getTotalMoney.ToString();
    }


    public void CallReloadList()
    {
        equipmentList.ReloadList();
    }
    // [E] Public Function ==========


    // [S] Private Function ==========
    private void DecideSaleEquip()
    {
        // One item is enough to route the whole selection through the rarity confirm; for example,
        // rarities 1, 2, 3 give RarityConfirm and 1, 2, 2 give SaleConfirm.
        bool haveRarityHigh = false;

        foreach (EquipmentDetail data in saleEquipList)
        {
            if (data.rarity >= 3)
            {
                haveRarityHigh = true;
            }
        }

        if (haveRarityHigh)
        {
            confirmType     = EquipSaleConfirm.ConfirmType.RarityConfirm;
        }
        else
        {
            confirmType     = EquipSaleConfirm.ConfirmType.SaleConfirm;
        }

        // Man maps to the Man design and any other sex to the Woman design.
        designGender        = (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == Belredor.Data.PlayerData.PlayerSex.Man ? EquipSaleConfirm.DesignGender.Man : EquipSaleConfirm.DesignGender.Woman);

        OpenConfirmPopUp();
    }

    /// <summary>
    /// Flips between the Man and Woman variants of the current step and reopens, so the other popup
    /// of the same type is shown; None stays None.
    /// </summary>
    public void Co_ChangeGender()
    {
        if (confirmType == EquipSaleConfirm.ConfirmType.RarityConfirm)
        {
            if (designGender == EquipSaleConfirm.DesignGender.Man)
            {
                designGender = EquipSaleConfirm.DesignGender.Woman;
            }
            else if (designGender == EquipSaleConfirm.DesignGender.Woman)
            {
                designGender = EquipSaleConfirm.DesignGender.Man;
            }
        }
        else if (confirmType == EquipSaleConfirm.ConfirmType.SaleConfirm)
        {
            if (designGender == EquipSaleConfirm.DesignGender.Man)
            {
                designGender = EquipSaleConfirm.DesignGender.Woman;
            }
            else if (designGender == EquipSaleConfirm.DesignGender.Woman)
            {
                designGender = EquipSaleConfirm.DesignGender.Man;
            }
        }

        OpenConfirmPopUp();
    }

    /// <summary>
    /// The step after the rarity confirm; the design goes back to the player's sex, so a toggle
    /// made on the rarity screen does not carry over.
    /// </summary>
    public void Co_DecideRarity()
    {
        confirmType     = EquipSaleConfirm.ConfirmType.SaleConfirm;
        designGender    = (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == Belredor.Data.PlayerData.PlayerSex.Man ? EquipSaleConfirm.DesignGender.Man : EquipSaleConfirm.DesignGender.Woman);

        OpenConfirmPopUp();
    }

    public void Co_DecideSale()
    {
        // For example, with gameMoney 9900, a total of 300 and a cap of 10000, 10200 is over the
        // cap and the money-over popup opens; a result equal to the cap sells at once.
        if ((sceneEquipment.gameMoney + getTotalMoney) > sceneEquipment.maxGameMoney)
        {
            OpenMoneyOverPopup();
        }
        else
        {
            StartCoroutine(ExecEquipmentSale());
        }
    }

    /// <summary>
    /// Decide from the money-over popup sells without checking the cap again.
    /// </summary>
    public void Co_ExecSale()
    {
        StartCoroutine(ExecEquipmentSale());
    }

    //ポップアップ表示-----
    private void OpenConfirmPopUp()
    {
        if (popupObject.activeSelf == false)
        {
            popupObject.SetActive(true);
        }

        foreach (GameObject popup in popupList)
        {
            popup.SetActive(false);
        }

        if (confirmType == EquipSaleConfirm.ConfirmType.RarityConfirm)
        {
            if (designGender == EquipSaleConfirm.DesignGender.Man)
            {
                showPopup = SalePopup.RarityConfirmMan;
            }
            else if (designGender == EquipSaleConfirm.DesignGender.Woman)
            {
                showPopup = SalePopup.RarityConfirmWoman;
            }
        }
        else if (confirmType == EquipSaleConfirm.ConfirmType.SaleConfirm)
        {
            if (designGender == EquipSaleConfirm.DesignGender.Man)
            {
                showPopup = SalePopup.SaleConfirmMan;
            }
            else if (designGender == EquipSaleConfirm.DesignGender.Woman)
            {
                showPopup = SalePopup.SaleConfirmWoman;
            }
        }

        // When either confirmType or designGender is None, showPopup keeps its previous value.
        GameObject    obj       = popupList[(int)showPopup];
        obj.SetActive(true);

        EquipSaleConfirm    confirm     = obj.GetComponent<EquipSaleConfirm>();
        if (confirm != null)
        {
            // Boot and the callbacks are redone on each open, so the popup shows the current
            // selection and gender and its decide goes to the right step.
            confirm.Boot(saleEquipList, confirmType, designGender);
            confirm.callbackCancel      = ClosePopup;
            confirm.callbackChangeGender= Co_ChangeGender;

            if (confirmType == EquipSaleConfirm.ConfirmType.RarityConfirm)
            {
                confirm.callbackDecide  = Co_DecideRarity;
            }
            else if (confirmType == EquipSaleConfirm.ConfirmType.SaleConfirm)
            {
                confirm.callbackDecide  = Co_DecideSale;
            }
        }
    }

    private void OpenMoneyOverPopup()
    {
        if (popupObject.activeSelf == false)
        {
            popupObject.SetActive(true);
        }

        foreach (GameObject obj in popupList)
        {
            obj.SetActive(false);
        }

        // Shows the money-over entry regardless of confirmType or designGender.
        popupList[(int)SalePopup.MoneyOver].SetActive(true);

        EquipSaleMoneyOver  moneyOver    = popupList[(int)SalePopup.MoneyOver].GetComponent<EquipSaleMoneyOver>();

        if (moneyOver != null)
        {
            moneyOver.callbackDecide      = Co_ExecSale;
            moneyOver.callbackCancel      = ClosePopup;
        }
    }

    /// <summary>
    /// Used by cancel, by the back key and after a sale has finished.
    /// </summary>
    private void ClosePopup()
    {
        foreach (GameObject obj in popupList)
        {
            obj.SetActive(false);
        }

        popupObject.SetActive(false);
    }

    private IEnumerator ExecEquipmentSale()
    {
        // saleEquipList stays untouched until the scene's sale coroutine finishes, and only then
        // are the popups closed and the list reset.
        yield return StartCoroutine(sceneEquipment.EquipmentSale(saleEquipList));

        ClosePopup();

        ReBoot();

        yield break;
    }
    //ポップアップ表示-----
    // [E] Private Function ==========


    // [S] DecideButton Function ==========
    public void OnBackButton()
    {
        if (sceneEquipment != null)
        {
            sceneEquipment.ShowBackTop();
        }
    }

    public void OnDecideButton()
    {
        DecideSaleEquip();
    }

    //Android用処理
    public void CallOnBackKey()
    {
        // The list view gets the back key first; when it reports true, nothing else happens here,
        // otherwise an open popup is closed or the screen goes back to the top.
        if (equipmentList.CallOnBackKey_Other() == true)
        {
            return;
        }

        //ポップアップを開いている場合
        if (popupObject.activeSelf == true)
        {
            ClosePopup();
        }
        else
        {
            OnBackButton();
        }
    }
    // [E] DecideButton Function ==========
}
