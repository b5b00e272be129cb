/*
 * Previews a favorite avatar in the load popup and reports the decide button to the caller. Boot
 * keeps the scene and the favorite and starts CreateAvatar. CreateAvatar creates a Spine sprite
 * once from a clone of the player's own data and swaps in the favorite's part for every category
 * from Tops up to Max that the favorite defines. It then waits for the reload and shows the sprite
 * with edit parts on, the weapon off and the head following the scene's setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using AvatarCategory = Belredor.Avatar.AvatarEquipmentInfo.Category;
/// <summary>
/// アバターシーン用 お気名入り読込みポップアップ
/// </summary>
public class SceneAvatarPopupFavoriteLoad : MonoBehaviour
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
    /// 読込対象お気に入り
    /// </summary>
    private Belredor.Avatar.AvatarEquipmentInfo favoriteAvatarInfo = null;
    /// <summary>
    /// キャラ再生成用のプレイヤーデータ
    /// </summary>
    private Belredor.Data.PlayerData plData = null;
    [HideInInspector]
    public System.Action callback = null;

    /// <summary>
    /// 初期設定
    /// </summary>
    public void Boot(SceneAvatar _scene, Belredor.Avatar.AvatarEquipmentInfo favorite)
    {
        this.sceneAvatar = _scene;
        this.favoriteAvatarInfo = favorite;
        StartCoroutine(CreateAvatar());
    }
    /// <summary>
    /// アバター生成
    /// </summary>
    /// <returns></returns>
    IEnumerator CreateAvatar()
    {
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
            // Categories the favorite has no part for keep whatever the cloned player data already
            // holds.
            if (parts == null) 
                continue;

            Belredor.Avatar.AvatarEquipmentInfo avatarInfo = playerSprite.GetPlayerData().avatarInfo;
            if (avatarInfo == null) 
                continue;

            // Removal uses the category reported by the part itself, not the loop index, before
            // the favorite's part and its color number are added.
            avatarInfo.RemoveCategoryParts(parts.GetCategory());
            avatarInfo.AddCategoryPartsFace(parts, parts.GetColorNumber(), Belredor.Avatar.AvatarEquipmentInfo.Category.None, string.Empty);
        }
        playerSprite.ReloadAvatar();

        //アバター生成待ち
        while (!playerSprite.IsDoneAvatar())
        {
            yield return null;
        }

        playerSprite.SetEditPartsVisible(true);
        // Reads sceneAvatar here, so Boot must receive a non-null scene or this throws after
        // loading.
        playerSprite.SetVisibleHead(sceneAvatar.isShowHead);
        playerSprite.SetVisibleWeapon(false);

        //表示ON
        playerSprite.SetVisible(true);
    }
    /// <summary>
    /// お気に入り読込ボタン押下時コールバック
    /// </summary>
    public void OnDecideButton()
    {
        // Nothing happens on press until the caller assigns callback.
        if (callback != null)
        {
            callback();
        }
    }
}
