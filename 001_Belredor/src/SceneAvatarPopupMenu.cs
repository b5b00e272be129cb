/*
 * Routes the four footer menu buttons to actions supplied by the scene. Boot stores the actions,
 * and each button handler invokes its own action only if it is not null. Presses made before Boot,
 * or for an action passed as null, are ignored.
 */
using UnityEngine;
using System;
/// <summary>
/// アバターシーン用 フッターメニューポップアップ
/// </summary>
public class SceneAvatarPopupMenu : MonoBehaviour
{
    private Action callbackDefault;
    private Action callbackRandom;
    private Action callbackFavorite;
    private Action callbackClose;

    /// <summary>
    /// 初期設定
    /// </summary>
    public void Boot(Action cbDefault, Action cbRandom, Action cbFavorite, Action cbClose)
    {
        // Calling Boot again replaces all four actions, including with null.
        this.callbackDefault = cbDefault;
        this.callbackRandom = cbRandom;
        this.callbackFavorite = cbFavorite;
        this.callbackClose = cbClose;
    }

    /// <summary>
    /// デフォルトボタン押下時コールバック
    /// </summary>
    public void OnDefaultButton()
    {
        if (callbackDefault != null)
            callbackDefault();
    }

    /// <summary>
    /// ランダムボタン押下時コールバック
    /// </summary>
    public void OnRandomButton()
    {
        if (callbackRandom != null)
            callbackRandom();
    }

    /// <summary>
    /// お気に入りボタン押下時コールバック
    /// </summary>
    public void OnFavoriteButton()
    {
        if (callbackFavorite != null)
            callbackFavorite();
    }

    /// <summary>
    /// 閉じるボタン押下時コールバック
    /// </summary>
    public void OnCloseButton()
    {
        if (callbackClose != null)
            callbackClose();
    }

}
