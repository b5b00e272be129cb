/*
 * Asks the player to confirm calling up an appearance set, then runs the decide or cancel callback
 * that Boot stored for the pressed button.
 */
using UnityEngine;
using System;

/// <summary>
/// 外観セット呼出し確認ポップアップ
/// </summary>
public class PopupAppearanceRefConfirm : MonoBehaviour {

    #region プライベート変数
    private Action callbackDecide;
    private Action callbackCancel;
    #endregion
    
    /// <summary>
    /// 起動
    /// </summary>
    public void Boot(Action _decide, Action _cancel) {
        callbackDecide = _decide;
        callbackCancel = _cancel;
    }

    #region イベント処理
    /// <summary>
    /// 決定ボタン
    /// </summary>
    public void OnDecideButton() {
        if (callbackDecide != null) {
            callbackDecide();
        }
    }

    /// <summary>
    /// キャンセルボタン
    /// </summary>
    public void OnCancelButton() {
        if (callbackCancel != null) {
            callbackCancel();
        }
    }
    #endregion
}
