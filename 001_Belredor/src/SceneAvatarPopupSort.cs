/*
 * Lets the player pick a sort order and a filter for the avatar list and returns both when
 * confirmed. Boot copies the current choices, finds the OmModalDialog on the same object and shows
 * the matching icons. Each option button only changes the local copy and refreshes its icons. The
 * scene sees the new choices only when OnDecideButton passes them to callbackDecide, while
 * Android's back key closes the dialog from Update without calling it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
/// <summary>
/// アバター一覧場面用 ソート/フィルタリングポップアップ
/// </summary>
public class SceneAvatarPopupSort : MonoBehaviour
{
    private SceneAvatar sceneAvatar = null;

    /// <summary>
    /// ソート：選択中選択肢
    /// </summary>
    [Header("ソート条件")]
    [SerializeField]
    private List<GameObject> selectedSortIcon = null;

    /// <summary>
    /// フィルタリング：選択中選択肢
    /// </summary>
    [Header("フィルタリング")]
    [SerializeField]
    private List<GameObject> selectedFilterIcon = null;

    /// <summary>
    /// Working copies of the choices; they differ from the scene's values until decide is pressed.
    /// </summary>
    private SceneAvatar.Sort sort;
    private SceneAvatar.Filter filter;

    private OmModalDialog dialog;

    [HideInInspector]
    public System.Action<SceneAvatar.Sort, SceneAvatar.Filter> callbackDecide;

    /// <summary>
    /// 初期設定
    /// </summary>
    /// <param name="_sort">現在のソート形式</param>
    /// <param name="_filter">現在のフィルタリング条件</param>
    public void Boot(SceneAvatar _scene, SceneAvatar.Sort _sort, SceneAvatar.Filter _filter)
    {
        sceneAvatar = _scene;

        sort = _sort;
        filter = _filter;

        // Update relies on this component, so the popup object needs an OmModalDialog.
        dialog = gameObject.GetComponent<OmModalDialog>();

        //現在のソート条件に合わせてアイコン表示を更新
        UpdateSortIcon();

        //現在のフィルタリング条件に合わせてアイコン表示を切り替え
        UpdateFilterIcon();
    }

    /// <summary>
    /// 更新処理
    /// </summary>
    private void Update()
    {
        //Androidの戻るボタンを押したらポップアップを閉じる
        if (Application.platform == RuntimePlatform.Android)
        {
            // Unity reports Android's back button as KeyCode.Escape, and GetKeyDown is true only
            // in the frame of the press.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                dialog.OnCloseWindow();
            }
        }
    }

    #region ソートボタン押下処理
    /// <summary>
    /// ソートアイコンを更新
    /// </summary>
    private void UpdateSortIcon()
    {
        foreach (GameObject all in selectedSortIcon)
        {
            all.SetActive(false);
        }
        // The icon list is indexed by the enum's integer value, so it needs one entry per Sort
        // value in enum order; a value past the list's end throws.
        selectedSortIcon[(int)sort].SetActive(true);
    }

    /// <summary>
    /// 日付順ソートボタン押下時コールバック
    /// </summary>
    public void OnSortDateButton()
    {
        sort = SceneAvatar.Sort.Date;
        UpdateSortIcon();
    }
    /// <summary>
    /// 番号順ソートボタン押下時コールバック
    /// </summary>
    public void OnSortNumberButton()
    {
        sort = SceneAvatar.Sort.Number;
        UpdateSortIcon();
    }
    #endregion ソートボタン押下処理
    #region フィルタボタン押下処理
    /// <summary>
    /// フィルタって条件アイコンを更新
    /// </summary>
    private void UpdateFilterIcon()
    {
        foreach (GameObject all in selectedFilterIcon)
        {
            all.SetActive(false);
        }
        // Same rule as the sort icons: only the element at index (int)filter is left active, so
        // the list order must follow the Filter enum.
        selectedFilterIcon[(int)filter].SetActive(true);
    }

    /// <summary>
    /// 男性向けフィルタボタン押下時コールバック
    /// </summary>
    public void OnFilterMaleButton()
    {
        filter = SceneAvatar.Filter.Male;
        UpdateFilterIcon();
    }
    /// <summary>
    /// 女性向けフィルタボタン押下時コールバック
    /// </summary>
    public void OnFilterFemaleButton()
    {
        filter = SceneAvatar.Filter.Female;
        UpdateFilterIcon();
    }
    /// <summary>
    /// コラボ向けフィルタボタン押下時コールバック
    /// </summary>
    public void OnFilterCollaborateButton()
    {
        filter = SceneAvatar.Filter.Collaborate;
        UpdateFilterIcon();
    }
    /// <summary>
    /// 全部ボタン押下時コールバック
    /// </summary>
    public void OnFilterAllPartsButton()
    {
        filter = SceneAvatar.Filter.All;
        UpdateFilterIcon();
    }
    #endregion フィルタボタン押下処理

    /// <summary>
    /// 変更確定ボタン押下時コールバック
    /// </summary>
    public void OnDecideButton()
    {
        if (callbackDecide != null)
            callbackDecide(sort, filter);
    }
}
