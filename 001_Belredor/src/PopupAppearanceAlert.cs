/*
 * Reports that an appearance set was saved and runs the assigned callback when OK is pressed. If
 * no callback is set, OK does nothing.
 */
using UnityEngine;
using System;

/// <summary>
/// 外観セット保存完了通知ポップアップ
/// </summary>
public class PopupAppearanceAlert : MonoBehaviour {

    #region シンボル変数
    [HideInInspector]
    public Action callback;
    #endregion
    
    #region イベント処理
    /// <summary>
    /// OKボタン
    /// </summary>
    public void OnOkButton() {
        if (callback != null) {
            callback();
        }
    }
    #endregion
}
