/*
 * Shows a guardian's profile for one attribute variant, together with the four equipment slot
 * icons. Boot must run first. It shows only the attribute's object from the serialized lists and
 * fills that variant's name, reading, description and texture. It then hides the slot icons the
 * guardian has no equipment for and disables those where the player owns nothing. The buttons
 * route back to the scene or open an expansion view whose close callback this class sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class EquipGuardianDetail : MonoBehaviour
{
    private SceneEquipment sceneEquipment;

    [SerializeField]
    private List<GameObject> attributeObject;

    [SerializeField]
    private List<UILabel> guardianNameLabel;
    [SerializeField]
    private List<UILabel> guardianFuriganaLabel;
    [SerializeField]
    private List<UITexture> guardianTexture;
    [SerializeField]
    private List<UILabel> guardianDescription;

    [SerializeField]
    private GameObject guardianExpansionObj;

    [SerializeField]
    private UIButton weaponIcon, headIcon, topsIcon, bottomsIcon;

    int guardianId;

    /// <summary>
    /// attribute indexes every serialized list at attribute - 2, so attribute 2 uses the first
    /// entry; each list needs an entry at that index.
    /// </summary>
    public void Boot(SceneEquipment _scene, int id, int attribute)
    {
        sceneEquipment = _scene;

        guardianId = id;

        guardianExpansionObj.SetActive(false);

        // All variants are hidden first, so only the one for this attribute stays visible.
        foreach (var go in attributeObject) { go.SetActive(false); }

        attributeObject[attribute - 2].SetActive(true);

        //守護者名を設定
        string tempGuName = OmGlobalValues.GetInstance().GetParamNameById(OmGlobalValues.ParamType.Guardian, guardianId.ToString());
        if (!string.IsNullOrEmpty(tempGuName))
        {
            guardianNameLabel[attribute - 2].text = tempGuName;
        }

        //ふりがな
        string tempGuFuri = OmGlobalValues.GetInstance().GetParamStringAtById(OmGlobalValues.ParamType.Guardian, guardianId.ToString(), 4);
        if (!string.IsNullOrEmpty(tempGuFuri))
        {
            guardianFuriganaLabel[attribute - 2].text = tempGuFuri;
        }
        else
        {
            guardianFuriganaLabel[attribute - 2].text = string.Empty;
        }

        string tempGuComment = OmGlobalValues.GetInstance().GetParamDescriptionById(OmGlobalValues.ParamType.Guardian, guardianId.ToString());
        if (!string.IsNullOrEmpty(tempGuComment))
        {
            guardianDescription[attribute - 2].text = tempGuComment;
        }

        OmGuardianTextureAttach attach = guardianTexture[attribute - 2].GetComponent<OmGuardianTextureAttach>();
        if (attach != null)
        {
            //差し替え前にテクスチャを破棄すると描画メモリが減る
            guardianTexture[attribute - 2].mainTexture = null;

            attach.Load(guardianId);
        }

        // If the scene has no entry for the guardian, the icons keep whatever state they already
        // had.
        var seriesEquipIds = sceneEquipment.guardianEquipId.Find(x => x.guardianId == guardianId);
        if (seriesEquipIds != null)
        {
            if (seriesEquipIds.weaponIds.Count <= 0)
            {
                weaponIcon.gameObject.SetActive(false);
            }
            else
            {
                weaponIcon.gameObject.SetActive(true);
                weaponIcon.isEnabled = CheckEquipIds(seriesEquipIds.weaponIds);
            }

            if (seriesEquipIds.headIds.Count <= 0)
            {
                headIcon.gameObject.SetActive(false);
            }
            else
            {
                headIcon.gameObject.SetActive(true);
                headIcon.isEnabled = CheckEquipIds(seriesEquipIds.headIds);
            }

            if (seriesEquipIds.topsIds.Count <= 0)
            {
                topsIcon.gameObject.SetActive(false);
            }
            else
            {
                topsIcon.gameObject.SetActive(true);
                topsIcon.isEnabled = CheckEquipIds(seriesEquipIds.topsIds);
            }

            if (seriesEquipIds.bottomsIds.Count <= 0)
            {
                bottomsIcon.gameObject.SetActive(false);
            }
            else
            {
                bottomsIcon.gameObject.SetActive(true);
                bottomsIcon.isEnabled = CheckEquipIds(seriesEquipIds.bottomsIds);
            }
        }

    }

    /// <summary>
    /// Returns true if any ID in list matches an item in the scene's equipment list; it keeps
    /// scanning after a match, and an empty list gives false.
    /// </summary>
    private bool CheckEquipIds(List<int> list)
    {
        bool isHave = false;
        foreach (int equId in list)
        {
            if (sceneEquipment.equipmentList.Find(x => x.equipmentId == equId) != null)
            {
                isHave = true;
            }
        }

        return isHave;
    }

    public void OnBackButton()
    {
        sceneEquipment.BackGuardianDetail();
    }

    //M-VIP-078
    public void OnZoomInButton()
    {
        guardianExpansionObj.SetActive(true);

        EquipGuardianExpansion expanSceneGuardian = guardianExpansionObj.GetComponent<EquipGuardianExpansion>();
        if (expanSceneGuardian != null)
        {
            expanSceneGuardian.Boot(guardianId);

            // The close callback is reassigned on every zoom, replacing any earlier one, and only
            // hides the expansion object.
            expanSceneGuardian.callbackClose = () => {
                guardianExpansionObj.SetActive(false);
            };
        }
    }

    //M-VIP-078
    public void OnEquipPartsButton(GameObject obj)
    {
        // Strips "Btn" from the button name, so "BtnTops" becomes "Tops", and passes the matching
        // slot category to the scene.
        var objName = obj.name.Replace("Btn", string.Empty);
        switch (objName)
        {
            case "Weapon":
                sceneEquipment.ShowEquipDetail_Guardian(Belredor.Data.PlayerEquipmentInfo.EquipmentCategory.Weapon);
                break;
            case "Head":
                sceneEquipment.ShowEquipDetail_Guardian(Belredor.Data.PlayerEquipmentInfo.EquipmentCategory.Head);
                break;
            case "Tops":
                sceneEquipment.ShowEquipDetail_Guardian(Belredor.Data.PlayerEquipmentInfo.EquipmentCategory.Tops);
                break;
            case "Bottoms":
                sceneEquipment.ShowEquipDetail_Guardian(Belredor.Data.PlayerEquipmentInfo.EquipmentCategory.Bottoms);
                break;
        }
    }

    public void CallOnBackKey()
    {
        // While the expansion is open, the back key goes to it, so it is dismissed first rather
        // than leaving this panel.
        if (guardianExpansionObj.activeSelf)
        {
            EquipGuardianExpansion expanSceneGuardian = guardianExpansionObj.GetComponent<EquipGuardianExpansion>();
            if (expanSceneGuardian != null)
            {
                expanSceneGuardian.CallOnBackKey();
            }
        }
        else
        {
            OnBackButton();
        }
    }
}
