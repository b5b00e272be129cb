/*
 * Shows a preview of a favorite avatar outfit inside a popup and relays its two buttons to the
 * caller. Boot stores the scene and the favorite, then starts the CreateAvatar coroutine. The
 * coroutine builds a Spine sprite from what Clone returns for the player's own data, replaces the
 * parts of each category from Tops onward with the favorite's, and shows the sprite once loading
 * finishes. The load and overwrite buttons only invoke whatever actions the caller has put in the
 * two public callback fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AvatarCategory = Belredor.Avatar.AvatarEquipmentInfo.Category;
/// <summary>
/// アバターシーン用 お気に入り保存/上書きポップアップ
/// 基本構造は SceneAvatarPopupFavoriteLoad を元にする
/// </summary>
public class SceneAvatarPopupFavorite : MonoBehaviour
{
    [SerializeField]
    private Transform spineRoot = null;
    /// <summary>
    /// シーン本体
    /// </summary>
    private SceneAvatar sceneAvatar = null;
    /// <summary>
    /// 組み立て結果
    /// </summary>
    private Belredor.UnitySpine.SpinePlayerSprite playerSprite = null;
    /// <summary>
    /// お気に入り保存対象のアバター
    /// </summary>
    private Belredor.Avatar.AvatarEquipmentInfo favoriteAvatarInfo = null;
    /// <summary>
    /// キャラ再生成用のプレイヤーデータ
    /// </summary>
    private Belredor.Data.PlayerData plData = null;
    /// <summary>
    /// Set by the owner of the popup; while it is null, the load button does nothing.
    /// </summary>
    [HideInInspector]
    public System.Action callbackLoad = null;
    [HideInInspector]
    public System.Action callbackOverWrite = null;
    /// <summary>
    /// 初期設定
    /// </summary>
    public void Boot(SceneAvatar _scene, Belredor.Avatar.AvatarEquipmentInfo favorite)
    {
        this.sceneAvatar = _scene;
        this.favoriteAvatarInfo = favorite;
        // Both fields must be set first, because the coroutine reads favoriteAvatarInfo in its
        // loop and sceneAvatar after loading.
        StartCoroutine(CreateAvatar());
    }
    /// <summary>
    /// アバター生成
    /// </summary>
    /// <returns></returns>
    IEnumerator CreateAvatar()
    {
        // The sprite is built only on the first run; a later Boot reuses it and reapplies the
        // favorite's parts on top of what it already wears.
        if (playerSprite == null)
        {
            //アバター生成用にプレイヤーデータをコピー
            plData = OmGlobalValues.GetInstance().GetMyselfPlayerData().Clone();
            playerSprite = Belredor.UnitySpine.SpinePlayerSprite.Create(plData, spineRoot);
        }

        //表示OFF
        playerSprite.SetVisible(false);

        int startCategory = (int)AvatarCategory.Tops;
        for (int category = startCategory; category < (int)AvatarCategory.Max; ++category) {
            Belredor.Avatar.AvatarEquipmentInfo.PartsInfo parts = favoriteAvatarInfo.GetCategoryParts((AvatarCategory)category);
            if (parts == null)
                continue;

            Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
            if (avatarInfo == null)
                continue;

            avatarInfo.RemoveCategoryParts(parts.GetCategory());
            avatarInfo.AddCategoryPartsFace(parts, parts.GetColorNumber(), Belredor.Avatar.AvatarEquipmentInfo.Category.None, string.Empty);
        }
        playerSprite.ReloadAvatar();

        //アバター生成待ち
        while (!playerSprite.IsDoneAvatar())
        {
            // Checks once per frame, keeping the sprite hidden until IsDoneAvatar reports that the
            // reload has finished.
            yield return null;
        }

        playerSprite.SetEditPartsVisible(true);
        playerSprite.SetVisibleHead(sceneAvatar.isShowHead);
        playerSprite.SetVisibleWeapon(false);

        //表示ON
        playerSprite.SetVisible(true);
    }
    /// <summary>
    /// お気に入り読込ボタン押下時コールバック
    /// </summary>
    public void OnCallLoadButton()
    {
        if (callbackLoad != null)
        {
            callbackLoad();
        }
    }
    /// <summary>
    /// お気に入り上書きしのボタン押下時コールバック
    /// </summary>
    public void OnCallOverWriteButton()
    {
        if (callbackOverWrite != null)
        {
            callbackOverWrite();
        }
    }
}
