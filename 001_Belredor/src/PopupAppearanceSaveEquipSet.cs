/*
 * Previews the player's current look on a Spine avatar before it is saved into an appearance set,
 * and reports the chosen set number through a decide callback. Boot fills the gender and
 * set-number labels and starts a coroutine. The coroutine dresses the avatar with the main weapon
 * and every equipment entry flagged for the main view, then waits for the reload. While it runs,
 * isLoadedAvatar is false and both buttons are ignored.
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
/// 外観セットギャラリー
/// </summary>
public class PopupAppearanceSaveEquipSet : MonoBehaviour {

    #region プライベート変数
    /// <summary>
    /// Source of the equipment list whose equipedMainView entries are worn in the preview.
    /// </summary>
    private SceneEquipment sceneEquipment;
    #endregion
    
    #region シリアライズ変数
    [SerializeField]
    private UILabel genderLabel;
    [SerializeField]
    private UILabel setIndexLabel;
    [SerializeField]
    private Transform spineRoot;
    #endregion
    
    #region プライベート変数
    private SpinePlayerSprite          playerSprite;

    private Action callbackCancel;
    private Action<int> callbackDecide;
    private int                        setIndex;

    /// <summary>
    /// Starts true so the buttons respond when no avatar is built because spineRoot is unset.
    /// </summary>
    private bool isLoadedAvatar = true;
    #endregion
    
    /// <summary>
    /// 起動
    /// </summary>
    public void Boot(SceneEquipment _scene, int setNumber, List<EquipmentDetail> mainEquip, Action<int> _callbackDecide, Action _callbackCancel) {
        // シンボル変数の初期化
        sceneEquipment = _scene;
        callbackDecide = _callbackDecide;
        callbackCancel = _callbackCancel;
        setIndex = setNumber;

        // 表示初期化
        string genderText = string.Empty;
        // Only Man and Woman get a localized word. Otherwise the label is left empty.
        if (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Man) {
            genderText = Torteza.Localize.GetWord("player_sex_man");
        }
        else if (OmGlobalValues.GetInstance().GetMyselfPlayerData().Sex == PlayerData.PlayerSex.Woman) {
            genderText = Torteza.Localize.GetWord("player_sex_woman");
        }
        genderLabel.text = genderText;
        setIndexLabel.text = setIndex.ToString();

        StartCoroutine(CreateAvatar(mainEquip));
    }

    /// <summary>
    /// アバター生成
    /// </summary>
    private IEnumerator CreateAvatar(List<EquipmentDetail> mainEquip) {

        if (spineRoot != null) {
            isLoadedAvatar = false;
            // Created on the first Boot and reused afterwards, so later boots redress the same
            // avatar.
            if (playerSprite == null) {
                PlayerData plData = OmGlobalValues.GetInstance().GetMyselfPlayerData();
                playerSprite = SpinePlayerSprite.Create(plData, spineRoot);
            }
            playerSprite.SetVisible(false);

            // アバター着用
            var wep = mainEquip.Find(x => x.equipmentType == 1);
            if (wep != null) {
                playerSprite.GetPlayerData().avatarInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType);
                playerSprite.GetPlayerData().avatarInfo.AddCategoryParts((AvatarEquipmentInfo.Category)wep.equipmentType, wep.manageId_man, 1, 0);
            }
            // The worn items come from the scene's list at the moment the coroutine runs, not from
            // a list passed to Boot.
            var appearanceEquip = sceneEquipment.equipmentList.FindAll(x => x.equipedMainView == true);
            if (appearanceEquip != null && appearanceEquip.Count > 0) {
                foreach (var equ in appearanceEquip) {
                    // The category is removed before the new part is added, so each category holds
                    // one part.
                    playerSprite.GetPlayerData().avatarInfo.RemoveCategoryParts((AvatarEquipmentInfo.Category)equ.equipmentType);
                    playerSprite.GetPlayerData().avatarInfo.AddCategoryParts((AvatarEquipmentInfo.Category)equ.equipmentType, equ.manageId_man, 1, 0);
                }
            }

            playerSprite.ReloadSkeletonData();
            // アバター差し替えて完了までしばし待機
            playerSprite.ReloadAvatar(null);
            // Waits one frame at a time until the reload reports that it is done.
            while (!playerSprite.IsDoneAvatar()) { yield return null; }
            playerSprite.SetVisible(true);
            isLoadedAvatar = true;
        }
    }

    #region イベント処理
    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void OnDecideButton() {
        if (callbackDecide != null && isLoadedAvatar) {
            // Only the set number is passed back, not the items shown in the preview.
            callbackDecide(setIndex);
        }
    }

    /// <summary>
    /// キャンセルボタン
    /// </summary>
    public void OnCancelButton() {
        if (callbackCancel != null && isLoadedAvatar) {
            callbackCancel();
        }
    }
    #endregion
}
