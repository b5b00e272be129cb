/*
 * Builds the event selection page from MultiSelect.StageList, which
 * SceneMultiSelect.ApiStageAccess calls once the stage data has arrived. It shows the highlight
 * banner on top and clones the template once per stage into a scroll view. It also sets the
 * selection when the top banner is tapped, and leaves the scene on back.
 */
using UnityEngine;
using Torteza.Resource;

public class MultiSelectEventSelect : MonoBehaviour
{

    [SerializeField] private SceneMultiSelect MultiSelect;

    [SerializeField] private GameObject MainEventBanner;
    [SerializeField] private GameObject EventItemTemplate;
    [SerializeField] private GameObject EventScrollView;
    /// <summary>
    /// Local position of the first clone; each further clone sits EventItemSpace lower.
    /// </summary>
    private Vector3 EventItemStartPosition = new Vector3(-5, 214, 0);
    private float EventItemSpace = 162;

    public void Init()
    {
       
        // トップ部分をセット
        if (MultiSelect.highlightStage.highlight > 0)
        {
            MainEventBanner.GetComponent<OmBannerTextureAttach>().Load(MultiSelect.highlightStage.bannerNameTop);
        }


        // UGUIのボタンを動的に生成
        for (int i = 0; i < MultiSelect.StageList.Count; i++)
        {
            GameObject obj = GameObject.Instantiate(EventItemTemplate) as GameObject;
            obj.transform.SetParent(EventScrollView.transform, false);
            // With spacing 162, clone 2 sits at y = 214 - 324 = -110.
            obj.transform.localPosition = new Vector3(EventItemStartPosition.x, EventItemStartPosition.y - (i * EventItemSpace), EventItemStartPosition.z);
            obj.GetComponent<MultiSelectEventItem>().Init(MultiSelect.StageList[i]);
        }
        // 元になっていたバナーを非表示
        EventItemTemplate.SetActive(false);
        
        // ２個以下ならスクロールビューを使わない
        if (MultiSelect.StageList.Count <= 2)
        {
            // With two items or fewer, dragging the scroll view is switched off.
            EventScrollView.GetComponent<UIScrollView>().enabled = false;
        }
        else
        {
            EventScrollView.GetComponent<UIScrollView>().enabled = true;
        }
    }

    // メインイベントがタップされた
    public void OnMainEventTouch()
    {
        // Same effect as touching a list item: ApiAreaAccess picks up the id on the next frame.
        MultiSelect.selectStageID = MultiSelect.highlightStage.id;
        MultiSelect.selectStageListNumber = MultiSelect.highlightStage.ListNumber;
    }

    public void OnBackButton()
    {
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChengeScene);

    }

    private void ChengeScene()
    {
        // Leaves for the battle selection scene after the black-out fade.
        GameManager.ChangeScene(GameManager.Scene.BattleSelect,GameManager.Fade.None,0.5f,0.0f,true);
    }

}
