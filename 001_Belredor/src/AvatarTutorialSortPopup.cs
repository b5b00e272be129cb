/*
 * Popup where the player picks a sort order and a filter for the avatar part lists. Boot stores
 * the scene and the current sort and filter, then highlights their icons. The buttons change only
 * the popup's own sort and filter fields and move the highlight. OnDecideButton hands both values
 * to callbackDecide, so nothing outside the popup changes until it is pressed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*! Sceneアバター設定のデコレートタブのソートポップアップDialogクラス.
*/
public class AvatarTutorialSortPopup : MonoBehaviour
{
    SceneAvatarTutorial scene = null;
    [SerializeField]
    [Header("ソート条件")]
    List<GameObject> selectedSortIcon = null;            // ソートの条件
    [Header("フィルタリング")]
    [SerializeField]
    List<GameObject> selectedFilterIcon = null;          // そーちのフィルタリング条件
    /// <summary>
    /// The pending choices, held until OnDecideButton passes them on.
    /// </summary>
    private SceneAvatarTutorial.Sort sort;
    private SceneAvatarTutorial.Filter filter;

    OmModalDialog dialog = null;

    [HideInInspector]public Action<SceneAvatarTutorial.Sort, SceneAvatarTutorial.Filter> callbackDecide = null;    //コールバック

    //Instance化されたときに一度だけ呼ばれる
    public void Boot(SceneAvatarTutorial _scene, SceneAvatarTutorial.Sort _sort, SceneAvatarTutorial.Filter _filter)
    {
        scene = _scene;
        sort = _sort;
        filter = _filter;

        //アニメゲット
        dialog = base.gameObject.GetComponent<OmModalDialog>();

        UpdateSortIcon();
        UpdateFilterIcon();
    }

    //ソートアイコン更新
    private void UpdateSortIcon()
    {
        foreach(GameObject obj in selectedSortIcon)
        {
            obj.SetActive(false);
        }

        // The enum value is used as the list index, so selectedSortIcon must be ordered like the
        // Sort values.
        selectedSortIcon[(int)sort].SetActive(true);
    }

    //ソートのフィルタリングの更新
    private void UpdateFilterIcon()
    {
        foreach(GameObject obj in selectedFilterIcon)
        {
            obj.SetActive(false);
        }

        // The same index rule applies here: selectedFilterIcon must follow the order of the Filter
        // values.
        selectedFilterIcon[(int)filter].SetActive(true);
    }

    //作成日時の選択
    public void OnSortDateButton()
    {
        sort = SceneAvatarTutorial.Sort.Date;
        UpdateSortIcon();
    }
    
    //番号の選択
    public void OnSortNumberButton()
    {
        sort = SceneAvatarTutorial.Sort.Number;
        UpdateSortIcon();
    }
    
    //男性用フィルタリングの選択
    public void OnFilterMaleButton()
    {
        filter = SceneAvatarTutorial.Filter.Male;
        UpdateFilterIcon();
    }

    //女性用フィルタリングの選択
    public void OnFilterFemaleButton()
    {
        filter = SceneAvatarTutorial.Filter.Female;
        UpdateFilterIcon();
    }

    //コラボ用フィルタリングの選択
    public void OnFilterCollaborateButton()
    {
        filter = SceneAvatarTutorial.Filter.Collaborate;
        UpdateFilterIcon();
    }

    //全てのアイテム
    public void OnFilterAllPartsButton()
    {
        filter = SceneAvatarTutorial.Filter.All;
        UpdateFilterIcon();
    }

    //決める時の挙動
    public void OnDecideButton()
    {
        // If no callback has been assigned, pressing decide has no effect outside the popup.
        if (callbackDecide != null)
        {
            callbackDecide(sort, filter);
        }
    }
}
