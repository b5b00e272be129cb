/*
 * Previews the avatar that is about to be overwritten in the overwrite popup and reports the
 * decide button to the caller. Boot stores the scene and the avatar info to show. CreateAvatar
 * then builds a Spine sprite once from a clone of the player's own data and replaces each
 * category's part from Tops up to Max with the one in that info. It waits until the sprite
 * finishes reloading and only then makes it visible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AvatarCategory = Belredor.Avatar.AvatarEquipmentInfo.Category;
/// <summary>
/// アバターシーン用 お気に入り上書きポップアップ
/// </summary>
public class SceneAvatarPopupFavoriteOver : MonoBehaviour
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
    /// 上書き対象
    /// </summary>
    private Belredor.Avatar.AvatarEquipmentInfo nowInfo = null;
    /// <summary>
    /// キャラ再生成用のプレイヤーデータ
    /// </summary>
    private Belredor.Data.PlayerData plData = null;
    [HideInInspector]
    public System.Action callback = null;

    /// <summary>
    /// 初期設定
    /// </summary>
    public void Boot(SceneAvatar _scene, Belredor.Avatar.AvatarEquipmentInfo _now)
    {
        this.sceneAvatar = _scene;
        this.nowInfo = _now;
        StartCoroutine(CreateAvatar());
    }
    /// <summary>
    /// アバター生成
    /// </summary>
    /// <returns></returns>
    IEnumerator CreateAvatar()
    {
        // Created only on the first call; repeated Boot calls edit and reload the same sprite.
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
            Belredor.Avatar.AvatarEquipmentInfo.PartsInfo parts = nowInfo.GetCategoryParts((AvatarCategory)category);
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
            // Yields one frame per check until IsDoneAvatar is true; if it never becomes true, the
            // sprite stays hidden.
            yield return null;
        }

        playerSprite.SetEditPartsVisible(true);
        playerSprite.SetVisibleHead(sceneAvatar.isShowHead);
        playerSprite.SetVisibleWeapon(false);

        //表示ON
        playerSprite.SetVisible(true);
    }
    /// <summary>
    /// お気に入り上書きボタン押下時コールバック
    /// </summary>
    public void OnDecideButton()
    {
        // Does nothing while callback is null.
        if (callback != null)
        {
            callback();
        }
    }
}
