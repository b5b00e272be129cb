/*
 * Builds the stage list page from SceneMultiSelect.AreaList once the area request succeeds. Init
 * titles the page with the chosen stage and clones one MultiSelectStageItem per area into the
 * scroll view. Back destroys those clones, resets the scroll bar over the next frames and returns
 * to the event page, so the next Init starts from an empty list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource;

public class MultiSelectStageSelect : MonoBehaviour {

    [SerializeField] private SceneMultiSelect MultiSelect;
    [SerializeField] private UILabel TitleLabel;
    [SerializeField] private GameObject MainStageBanner;

    [SerializeField] private GameObject StageItem;
    [SerializeField] private UIScrollView StageScrollView;
    [SerializeField] private UIScrollBar StageScrollBar;
    /// <summary>
    /// Clones made by Init, kept so OnBackButton can destroy them.
    /// </summary>
    [SerializeField] private List<GameObject> StageItemList = new List<GameObject>();
    private Vector3 StageItemStartPosition = new Vector3(-4, 230, 0);
    private float StageItemSpace = 142;

    public void Init()
    {
        // Undoes the near-transparent alpha that ScrollBarUpdate leaves when the page was last
        // closed.
        StageScrollBar.alpha = 1;
        // トップ部分をセット
        if (MultiSelect.StageList.Count > 0 && MultiSelect.StageList.Count > MultiSelect.selectStageListNumber)
        {
            TitleLabel.text = MultiSelect.StageList[MultiSelect.selectStageListNumber].name;
            MainStageBanner.GetComponent<OmBannerTextureAttach>().Load(MultiSelect.StageList[MultiSelect.selectStageListNumber].bannerNameTop);
        }

        // UGUIのボタンを動的に生成
        for (int i = 0; i < MultiSelect.AreaList.Count; i++)
        {
            GameObject obj = GameObject.Instantiate(StageItem) as GameObject;
            obj.transform.SetParent(StageScrollView.gameObject.transform, false);
            // With spacing 142, row 3 sits at y = 230 - 426 = -196.
            obj.transform.localPosition = new Vector3(StageItemStartPosition.x, StageItemStartPosition.y - (i * StageItemSpace), StageItemStartPosition.z);
            // The index passed here is what the row uses to read AreaList and to set SelectArea.
            obj.GetComponent<MultiSelectStageItem>().Init(i);
            StageItemList.Add(obj);
        }
        // ２個以下ならスクロールビューを使わない
        if (MultiSelect.AreaList.Count <= 2)
        {
            // Two rows or fewer turn scrolling off.
            StageScrollView.enabled = false;
        }
        else
        {
            StageScrollView.enabled = true;
        }
    }

    public void OnBackButton()
    {
        for (int i = 0; i < StageItemList.Count; i++)
        {
            // Unity destroys these objects at the end of the frame, not at once.
            Destroy(StageItemList[i]);

        }
        StageItemList.Clear();
        StartCoroutine(ScrollBarUpdate());
  

    }

    /// <summary>
    /// The page switch happens two frames after OnBackButton.
    /// </summary>
    IEnumerator ScrollBarUpdate()
    {
        yield return null;
        // Moves the scroll bar back to the start and makes it almost invisible until the next Init
        // sets alpha to 1.
        StageScrollBar.value = 0.000000f;
        StageScrollBar.alpha = 0.01f;
 
        yield return null;
        MultiSelect.ChengePage(SceneMultiSelect.Page.EVENT_SELECT);
    }
}
