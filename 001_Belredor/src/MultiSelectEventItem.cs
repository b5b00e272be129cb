/*
 * One banner in the event list: Init shows a stage's banner and NEW badge, and a touch records
 * that stage as the selection.
 */
using UnityEngine;
using Torteza.Resource;

public class MultiSelectEventItem : MonoBehaviour
{
    [SerializeField] private SceneMultiSelect MultiSelect;
    private SceneMultiSelect.Stage myStage;
    [SerializeField] private GameObject myEventBanner;
    [SerializeField] private GameObject NewIcon;

    /// <summary>
    /// The NEW badge appears only when isNew is exactly 1.
    /// </summary>
    public void Init(SceneMultiSelect.Stage Stage)
    {
        myStage = Stage;

        myEventBanner.GetComponent<OmBannerTextureAttach>().Load(myStage.bannerName);

        if (myStage.isNew == 1)
        {
            NewIcon.SetActive(true);
        }
        else
        {
            NewIcon.SetActive(false);
        }
    }



    /// <summary>
    /// Setting selectStageID above 0 makes SceneMultiSelect's per-frame ApiAreaAccess request that
    /// stage's areas; stages with id 0 or less are ignored.
    /// </summary>
    public void EventItemTouch()
    {
        if (myStage != null && myStage.id > 0)
        {
            MultiSelect.selectStageID = myStage.id;
            MultiSelect.selectStageListNumber = myStage.ListNumber;
        }
    }


}
