/*
 * Shows one sale confirm popup with a fixed row of 10 item slots. Each slot shows either a
 * placeholder or an icon loaded through OmIconTextureAttach from a dictionary of item fields, and
 * the popup also shows the total price. Boot copies the selection and fills the slots. Its buttons
 * forward to callbacks that the owning screen assigns.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


public class EquipSaleConfirm : MonoBehaviour
{
    // [S] Define ==========
    public enum ConfirmType
    {
        None = 0,

        /// <summary>
        /// EquipSale chooses RarityConfirm when any selected item has rarity 3 or more.
        /// </summary>
        RarityConfirm,  //レア度が高いアイテムが含まれている
        SaleConfirm,    //上記項目以外
    }

    public enum DesignGender
    {
        None = 0,

        /// <summary>
        /// The numbers 1 and 2 match the gender value that Boot writes into each icon request.
        /// </summary>
        Man = 1,        //アバター性別：男の子
        Woman = 2,      //アバター性別：女の子
    }
    // [E] Define ==========

    // [S] SerializeField ==========
    [SerializeField]
    private List<UITexture> sellEquipTexture    = null;

    /// <summary>
    /// Paired by index with sellEquipTexture, and each slot shows one of the two.
    /// </summary>
    [SerializeField]
    private List<GameObject>    noneEquipObject = null;

    [SerializeField]
    private UILabel             getMoneyLabel   = null;
    // [E] SerializeField ==========


    // [S] Member ==========
    //選択中のアイテム
    private List<EquipmentDetail>   selectedEquipList   = new List<EquipmentDetail>();
    // [E] Member ==========


    // [S] HideInInspector ==========
    [HideInInspector]
    public System.Action    callbackDecide      = null;
    [HideInInspector]
    public System.Action    callbackCancel      = null;
    [HideInInspector]
    public System.Action    callbackChangeGender= null;
    // [E] HideInInspector ==========


    // [S] Public Function ==========
    public void Boot(List<EquipmentDetail> _list, ConfirmType _type, DesignGender _gender)
    {
        // Copies the entries into its own list, so a later clear of the caller's list does not
        // empty this one.
        if (selectedEquipList.Count > 0)
        {
            selectedEquipList.Clear();
        }

        foreach (EquipmentDetail data in _list)
        {
            selectedEquipList.Add(data);
        }

        //アイテムのペアレントが一つのデフォルト画像を表示している状態
        for (int i = 0; i < 10; ++i)
        {
            // The loop touches slots 0 to 9, so both inspector lists need at least 10 entries.
            sellEquipTexture[i].gameObject.SetActive(false);
            noneEquipObject[i].SetActive(true);
        }

        //アイテムを付ける
        if (selectedEquipList.Count > 0)
        {
            // For example, 3 selected items turn slots 0 to 2 into icons while slots 3 to 9 keep
            // their placeholders.
            for (int j = 0; j < selectedEquipList.Count; ++j)
            {
                noneEquipObject[j].SetActive(false);
                sellEquipTexture[j].gameObject.SetActive(true);
                noneEquipObject[j].SetActive(false);
                sellEquipTexture[j].gameObject.SetActive(true);

                // A slot without OmIconTextureAttach is shown but starts no icon load.
                OmIconTextureAttach     texAttach    = sellEquipTexture[j].GetComponent<OmIconTextureAttach>();
                if (texAttach != null)
                {
                    //先にNullしないと場合によって別のアイテムに見える問題が起こる
                    sellEquipTexture[j].mainTexture = null;

                    IDictionary dic = new Dictionary<string, object>();
                    dic.Add("item_type", 1);                                                    //装備アイテム
                    dic.Add("item_id", selectedEquipList[j].equipmentId);                       //アイテムのDB上のID
                    dic.Add("mng_id", selectedEquipList[j].manageId_man);

                    // Man gives 1 and any other value, None included, gives 2.
                    if (_gender == DesignGender.Man)
                    {
                        dic.Add("gender", 1);
                    }
                    else
                    {
                        dic.Add("gender", 2);
                    }

                    dic.Add("avatar_category", selectedEquipList[j].equipmentType);             //アバターの着るもののカテゴリー
                    dic.Add("rarity", selectedEquipList[j].rarity);                             //レアリティ


                    //アイコン画像の読み込み開始
                    texAttach.Load(dic);
                }
            }
        }

        //取得で得られるお金を表示
        if (getMoneyLabel != null)
        {
            // Summed from the copied list, so it matches the total EquipSale showed for the same
            // selection.
            int     totalmoney  = 0;

            foreach (EquipmentDetail data in selectedEquipList)
            {
                totalmoney  += data.price;
            }

            getMoneyLabel.text  = totalmoney.ToString();
        }
    }
    // [E] Public Function ==========


    // [S] Inspector Function ==========
    public void OnChangeGenderButton()
    {
        // Each button does nothing while its callback is unassigned.
        if (callbackChangeGender != null)
        {
            callbackChangeGender();
        }
    }

    public void OnDecideButton()
    {
        if (callbackDecide != null)
        {
            callbackDecide();
        }
    }

    public void OnCancelButton()
    {
        if (callbackCancel != null)
        {
            callbackCancel();
        }
    }
    // [E] Inspector Function ==========
}
