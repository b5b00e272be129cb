/*
 * Builds and pages four on-screen mission lists: achieved and not-achieved missions, each split
 * into today and nomal groups. Each list is a page of items cut from a list held by
 * Mission.Mission. Init sets the two header icons and rebuilds all four pages. Each frame, Update
 * checks whether a scroll bar has reached an end next to a page-spacer object; if so it moves that
 * list's page number, rebuilds the list, and on the next frame puts the bar back near the opposite
 * end. The page numbers live on Mission.Mission, so they persist across rebuilds, and all four
 * lists share one direction flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionList : MonoBehaviour
{
	/// <summary>
	/// Item count at or below which a list's UIScrollView is disabled. The check compares the whole
	/// list's count, not the count on the current page.
	/// </summary>
	private const int ListDisplayMax = 4;

	[SerializeField]
    private SceneMission Mission;

    /// <summary>
    /// The two panels that OnBtnAchievementScroll and OnBtnNotAchievementScroll switch between.
    /// </summary>
    [SerializeField]
    private GameObject AchievementScroll;
    [SerializeField]
    private GameObject NotAchievementScroll;

    [SerializeField]
    private GameObject IconUp;
    [SerializeField]
    private GameObject IconEvent;

    /// <summary>
    /// Parents of the spawned rows and spacers, one per list; each must carry a UIScrollView
    /// component.
    /// </summary>
    [SerializeField]
    private GameObject AchievementTodayScroll;
    [SerializeField]
    private GameObject AchievementNomalScroll;
    [SerializeField]
    private GameObject NotAchievementTodayScroll;
    [SerializeField]
    private GameObject NotAchievementNomalScroll;

    /// <summary>
    /// Scroll bars whose value Update watches to trigger paging; they are hidden with alpha 0 when
    /// their list is empty.
    /// </summary>
    [SerializeField]
    private UIScrollBar AchievementTodayScrollBar;
    [SerializeField]
    private UIScrollBar AchievementNomalScrollBar;
    [SerializeField]
    private UIScrollBar NotAchievementTodayScrollBar;
    [SerializeField]
    private UIScrollBar NotAchievementNomalScrollBar;

    /// <summary>
    /// Prefab cloned once per shown mission; it must carry a MissionTemplate component.
    /// MissionTemplateSpace is cloned for the up and down spacers.
    /// </summary>
    [SerializeField]
    private GameObject MissionTemplate;
    [SerializeField]
    private GameObject MissionTemplateSpace;

    /// <summary>
    /// Placeholders that are shown only when the matching list has no missions at all.
    /// </summary>
    [SerializeField]
    private GameObject NoMittionAchievementToday;
    [SerializeField]
    private GameObject NoMittionAchievementNomal;
    [SerializeField]
    private GameObject NoMittionNotAchievementToday;
    [SerializeField]
    private GameObject NoMittionNotAchievementNomal;

    /// <summary>
    /// Rows spawned for the current page of each list, in display order. The Count of each list is
    /// also the slot index for the next row.
    /// </summary>
    private List<GameObject> DisplayAchievementTodayObj = new List<GameObject>();
    private List<GameObject> DisplayAchievementNomalObj = new List<GameObject>();
    private List<GameObject> DisplayNotAchievementTodayObj = new List<GameObject>();
    private List<GameObject> DisplayNotAchievementNomalObj = new List<GameObject>();

    /// <summary>
    /// Spacer clones for each list. Non-null only while a previous page (Up) or a next page (Down)
    /// exists, so Update uses them as the guard that allows paging.
    /// </summary>
    private GameObject UpSpaceToday;
    private GameObject DownSpaceToday;
    private GameObject UpSpaceNomal;
    private GameObject DownSpaceNomal;
    private GameObject UpSpaceNotToday;
    private GameObject DownSpaceNotToday;
    private GameObject UpSpaceNotNomal;
    private GameObject DownSpaceNotNomal;
    /// <summary>
    /// Vertical offset of an up spacer above the first row's position.
    /// </summary>
    private float PageSpace = 20f;

    /// <summary>
    /// Set on the frame a list is repaged. It makes the matching Update*ScrollBar call place that
    /// bar on the next frame, then it is cleared.
    /// </summary>
    private bool TodayUpdateFlag;
    private bool NomalUpdateFlag;
    private bool NotTodayUpdateFlag;
    private bool NotNomalUpdateFlag;
    /// <summary>
    /// True after paging up, false after paging down. One flag serves all four lists, so the last
    /// list repaged in a frame sets it for every pending bar update.
    /// </summary>
    private bool UpDownFlag;

    /// <summary>
    /// Local position of the first row. Row n sits at y = -66 - 122n, so the fourth row (n = 3)
    /// sits at -432.
    /// </summary>
    Vector3 TemplateStartPosition = new Vector3(-190f, -66f, 0f);
    float TemplateSpace = 122f;

    /// <summary>
    /// Hides both icons before Init runs, so they stay off until Init reads the flags.
    /// </summary>
    private void Awake()
    {
        IconUp.SetActive(false);
        IconEvent.SetActive(false);
    }

    /// <summary>
    /// Public entry point. It must be called after Mission is filled, and it rebuilds every list at
    /// its stored page.
    /// </summary>
    public void Init()
    {
        if (Mission.iconCampaignFlag == true)
        {
            IconUp.SetActive(true);
        }
        else
        {
            IconUp.SetActive(false);
        }

        if (Mission.iconEventFlag == true)
        {
            IconEvent.SetActive(true);
        }
        else
        {
            IconEvent.SetActive(false);
        }

        // Each rebuild destroys that list's previous rows and spacers first, so calling Init again
        // does not stack duplicate rows.
        InitAchievementTodayScroll();
        InitAchievementNomalScroll();
        InitNotAchievementTodayScroll();
        InitNotAchievementNomalScroll();
    }

    /// <summary>
    /// Rebuilds the achieved-today list for the page in nowPageAchievementToday. The other three
    /// Init*Scroll methods follow the same steps with their own list, fields and page counter.
    /// </summary>
    void InitAchievementTodayScroll()
    {
        ResetAchievementTodayScroll();

        // Walks the whole list but spawns only indices in [ListCountMax*page,
        // ListCountMax*(page+1)). For example, with ListCountMax 10 and page 2, indices 20 to 29
        // are spawned. A short final page yields fewer rows.
        for (int idx = 0; idx < Mission.Mission.AchievementTodayList.Count; idx++)
        {
            if (Mission.Mission.ListCountMax * Mission.Mission.nowPageAchievementToday <= idx &&
                Mission.Mission.ListCountMax * (Mission.Mission.nowPageAchievementToday + 1) > idx)
            {
                var Template = Instantiate(MissionTemplate);
                Template.SetActive(true);
                Template.transform.SetParent(AchievementTodayScroll.transform, false);
                // The slot comes from the number of rows already spawned on this page, not from
                // idx, so each page starts again at the top position.
                Template.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayAchievementTodayObj.Count, TemplateStartPosition.z);
                Template.GetComponent<MissionTemplate>().Init(Mission.Mission.AchievementTodayList[idx]);
                DisplayAchievementTodayObj.Add(Template);
            }
        }

        // An empty list shows the placeholder instead of the scroll and its bar. Because the loop
        // above spawned nothing, no rows remain under the hidden scroll.
        if (Mission.Mission.AchievementTodayList.Count == 0)
        {
            NoMittionAchievementToday.SetActive(true);
            AchievementTodayScroll.gameObject.SetActive(false);
            AchievementTodayScrollBar.gameObject.SetActive(false);
            AchievementTodayScrollBar.alpha = 0f;
        }
        else
        {
            NoMittionAchievementToday.SetActive(false);
            AchievementTodayScroll.gameObject.SetActive(true);
            AchievementTodayScrollBar.gameObject.SetActive(true);
            AchievementTodayScrollBar.alpha = 1f;
        }

        // With four or fewer missions the view cannot be dragged. Paging then depends on the bar
        // value alone.
        if (Mission.Mission.AchievementTodayList.Count <= ListDisplayMax)
        {
            AchievementTodayScroll.GetComponent<UIScrollView>().enabled = false;
        }
        else
        {
            AchievementTodayScroll.GetComponent<UIScrollView>().enabled = true;
        }

        // Any page after the first gets a spacer 20 units above the first row. Its presence lets
        // Update page back when the bar reaches its low end.
        if (Mission.Mission.nowPageAchievementToday > 0)
        {
            UpSpaceToday = Instantiate(MissionTemplateSpace);
            UpSpaceToday.SetActive(true);
            UpSpaceToday.transform.SetParent(AchievementTodayScroll.transform, false);
            UpSpaceToday.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y + PageSpace, TemplateStartPosition.z);
        }

        // A down spacer is added only if items remain past this page. For example, with
        // ListCountMax 10, page 1 and 25 items, 10 + 10 = 20 < 25, so it is added. On page 2, 20 +
        // 5 = 25 and none is added, which stops paging past the last page.
        if (Mission.Mission.nowPageAchievementToday * Mission.Mission.ListCountMax + DisplayAchievementTodayObj.Count < Mission.Mission.AchievementTodayList.Count)
        {
            DownSpaceToday = Instantiate(MissionTemplateSpace);
            DownSpaceToday.SetActive(true);
            DownSpaceToday.transform.SetParent(AchievementTodayScroll.transform, false);
            // Placed in the slot right after the last row. With 10 rows that is y = -66 - 1220 =
            // -1286.
            DownSpaceToday.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayAchievementTodayObj.Count, TemplateStartPosition.z);
        }
    }

    /// <summary>
    /// Clears everything InitAchievementTodayScroll spawned and resets the NGUI scroll view. The
    /// other Reset*Scroll methods mirror it for their own lists.
    /// </summary>
    void ResetAchievementTodayScroll()
    {
        // Unity's Destroy takes effect at the end of the frame, so the list is cleared explicitly
        // rather than relying on the objects disappearing.
        for (int idx = 0; idx < DisplayAchievementTodayObj.Count; idx++)
        {
            Destroy(DisplayAchievementTodayObj[idx]);
        }
        DisplayAchievementTodayObj.Clear();

        // Unity's bool conversion treats destroyed objects as false. The fields are then nulled so
        // Update's != null guards stop seeing a spacer.
        if (UpSpaceToday)
        {
            Destroy(UpSpaceToday);
        }
        UpSpaceToday = null;

        if (DownSpaceToday)
        {
            Destroy(DownSpaceToday);
        }
        DownSpaceToday = null;
        // Rebuilds the view's position and bars after its children change, so the old offset and
        // bar value do not carry over to the new page.
        AchievementTodayScroll.GetComponent<UIScrollView>().ResetPosition();
        AchievementTodayScroll.GetComponent<UIScrollView>().UpdatePosition();
        AchievementTodayScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Runs at the start of Update on the frame after a repage. It sets the bar near the end
    /// opposite to the one just reached, so paging up lands near the bottom of the earlier page.
    /// The other three Update*ScrollBar methods do the same for their own bars.
    /// </summary>
    void UpdateAchievementTodayScrollBar()
    {
        if (TodayUpdateFlag == true)
        {
            if (UpDownFlag == true)
            {
                // 0.985 and 0.015 lie inside the 0.001 and 0.999 thresholds that Update checks, so
                // the restored value does not trigger another page turn at once.
                AchievementTodayScrollBar.value = 0.985f;
            }
            else
            {
                AchievementTodayScrollBar.value = 0.015f;
            }
            TodayUpdateFlag = false;
        }
    }

        /// <summary>
        /// Same steps as InitAchievementTodayScroll, applied to AchievementNomalList and
        /// nowPageAchievementNomal.
        /// </summary>
        void InitAchievementNomalScroll()
    {
        ResetAchievementNomalScroll();

        for (int idx = 0; idx < Mission.Mission.AchievementNomalList.Count; idx++)
        {
            if (Mission.Mission.ListCountMax * Mission.Mission.nowPageAchievementNomal <= idx &&
                Mission.Mission.ListCountMax * (Mission.Mission.nowPageAchievementNomal + 1) > idx)
            {
                var Template = Instantiate(MissionTemplate);
                Template.SetActive(true);
                Template.transform.SetParent(AchievementNomalScroll.transform, false);
                Template.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayAchievementNomalObj.Count, TemplateStartPosition.z);
                Template.GetComponent<MissionTemplate>().Init(Mission.Mission.AchievementNomalList[idx]);
                DisplayAchievementNomalObj.Add(Template);
            }
        }

        if (Mission.Mission.AchievementNomalList.Count == 0)
        {
            NoMittionAchievementNomal.SetActive(true);
            AchievementNomalScroll.gameObject.SetActive(false);
            AchievementNomalScrollBar.gameObject.SetActive(false);
            AchievementNomalScrollBar.alpha = 0f;
        }
        else
        {
            NoMittionAchievementNomal.SetActive(false);
            AchievementNomalScroll.gameObject.SetActive(true);
            AchievementNomalScrollBar.gameObject.SetActive(true);
            AchievementNomalScrollBar.alpha = 1f;
        }

        if (Mission.Mission.AchievementNomalList.Count <= ListDisplayMax)
        {
            AchievementNomalScroll.GetComponent<UIScrollView>().enabled = false;
        }
        else
        {
            AchievementNomalScroll.GetComponent<UIScrollView>().enabled = true;
        }

        if (Mission.Mission.nowPageAchievementNomal > 0)
        {
            UpSpaceNomal = Instantiate(MissionTemplateSpace);
            UpSpaceNomal.SetActive(true);
            UpSpaceNomal.transform.SetParent(AchievementNomalScroll.transform, false);
            UpSpaceNomal.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y + PageSpace, TemplateStartPosition.z);
        }

        if (Mission.Mission.nowPageAchievementNomal * Mission.Mission.ListCountMax + DisplayAchievementNomalObj.Count < Mission.Mission.AchievementNomalList.Count)
        {
            DownSpaceNomal = Instantiate(MissionTemplateSpace);
            DownSpaceNomal.SetActive(true);
            DownSpaceNomal.transform.SetParent(AchievementNomalScroll.transform, false);
            DownSpaceNomal.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayAchievementNomalObj.Count, TemplateStartPosition.z);
        }
    }

    void ResetAchievementNomalScroll()
    {
        for (int idx = 0; idx < DisplayAchievementNomalObj.Count; idx++)
        {
            Destroy(DisplayAchievementNomalObj[idx]);
        }
        DisplayAchievementNomalObj.Clear();

        if (UpSpaceNomal)
        {
            Destroy(UpSpaceNomal);
        }
        UpSpaceNomal = null;

        if (DownSpaceNomal)
        {
            Destroy(DownSpaceNomal);
        }
        DownSpaceNomal = null;
        AchievementNomalScroll.GetComponent<UIScrollView>().ResetPosition();
        AchievementNomalScroll.GetComponent<UIScrollView>().UpdatePosition();
        AchievementNomalScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    void UpdateAchievementNomalScrollBar()
    {
        if (NomalUpdateFlag == true)
        {
            if (UpDownFlag == true)
            {
                AchievementNomalScrollBar.value = 0.985f;
            }
            else
            {
                AchievementNomalScrollBar.value = 0.015f;
            }
            NomalUpdateFlag = false;
        }
    }

    /// <summary>
    /// Same steps for the not-achieved today list. Unlike the achieved lists, it also tags each
    /// row's name with its position.
    /// </summary>
    void InitNotAchievementTodayScroll()
    {
        ResetNotAchievementTodayScroll();

        for (int idx = 0; idx < Mission.Mission.NotAchievementTodayList.Count; idx++)
        {
            if (Mission.Mission.ListCountMax * Mission.Mission.nowPageNotAchievementToday <= idx &&
                Mission.Mission.ListCountMax * (Mission.Mission.nowPageNotAchievementToday + 1) > idx)
            {
                var Template = Instantiate(MissionTemplate);
                Template.SetActive(true);
                Template.transform.SetParent(NotAchievementTodayScroll.transform, false);
                Template.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayNotAchievementTodayObj.Count, TemplateStartPosition.z);
                // Appends the 1-based index in the whole list (not in the page), so the first row
                // of page 1 with ListCountMax 10 gets ":11".
                Template.name += ":" + (idx + 1).ToString();
                Template.GetComponent<MissionTemplate>().Init(Mission.Mission.NotAchievementTodayList[idx]);
                DisplayNotAchievementTodayObj.Add(Template);
            }
        }

        if (Mission.Mission.NotAchievementTodayList.Count == 0)
        {
            NoMittionNotAchievementToday.SetActive(true);
            NotAchievementTodayScroll.gameObject.SetActive(false);
            NotAchievementTodayScrollBar.gameObject.SetActive(false);
            NotAchievementTodayScrollBar.alpha = 0f;
        }
        else
        {
            NoMittionNotAchievementToday.SetActive(false);
            NotAchievementTodayScroll.gameObject.SetActive(true);
            NotAchievementTodayScrollBar.gameObject.SetActive(true);
            NotAchievementTodayScrollBar.alpha = 1f;
        }

        if (Mission.Mission.NotAchievementTodayList.Count <= ListDisplayMax)
        {
            NotAchievementTodayScroll.GetComponent<UIScrollView>().enabled = false;
        }
        else
        {
            NotAchievementTodayScroll.GetComponent<UIScrollView>().enabled = true;
        }

        if (Mission.Mission.nowPageNotAchievementToday > 0)
        {
            UpSpaceNotToday = Instantiate(MissionTemplateSpace);
            UpSpaceNotToday.SetActive(true);
            UpSpaceNotToday.transform.SetParent(NotAchievementTodayScroll.transform, false);
            UpSpaceNotToday.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y + PageSpace, TemplateStartPosition.z);
        }

        if (Mission.Mission.nowPageNotAchievementToday * Mission.Mission.ListCountMax + DisplayNotAchievementTodayObj.Count < Mission.Mission.NotAchievementTodayList.Count)
        {
            DownSpaceNotToday = Instantiate(MissionTemplateSpace);
            DownSpaceNotToday.SetActive(true);
            DownSpaceNotToday.transform.SetParent(NotAchievementTodayScroll.transform, false);
            DownSpaceNotToday.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayNotAchievementTodayObj.Count, TemplateStartPosition.z);
        }
    }

    void ResetNotAchievementTodayScroll()
    {
        for (int idx = 0; idx < DisplayNotAchievementTodayObj.Count; idx++)
        {
            Destroy(DisplayNotAchievementTodayObj[idx]);
        }
        DisplayNotAchievementTodayObj.Clear();

        if (UpSpaceNotToday)
        {
            Destroy(UpSpaceNotToday);
        }
        UpSpaceNotToday = null;

        if (DownSpaceNotToday)
        {
            Destroy(DownSpaceNotToday);
        }
        DownSpaceNotToday = null;
        NotAchievementTodayScroll.GetComponent<UIScrollView>().ResetPosition();
        NotAchievementTodayScroll.GetComponent<UIScrollView>().UpdatePosition();
        NotAchievementTodayScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Bar restore for the not-achieved today list, driven by NotTodayUpdateFlag.
    /// </summary>
    void UpdateNotAchievementTodayScrollBar()
    {
        if (NotTodayUpdateFlag == true)
        {
            if (UpDownFlag == true)
            {
                NotAchievementTodayScrollBar.value = 0.985f;
            }
            else
            {
                NotAchievementTodayScrollBar.value = 0.015f;
            }
            NotTodayUpdateFlag = false;
        }
    }

    void InitNotAchievementNomalScroll()
    {
        ResetNotAchievementNomalScroll();

        for (int idx = 0; idx < Mission.Mission.NotAchievementNomalList.Count; idx++)
        {
            if (Mission.Mission.ListCountMax * Mission.Mission.nowPageNotAchievementNomal <= idx &&
                Mission.Mission.ListCountMax * (Mission.Mission.nowPageNotAchievementNomal + 1) > idx)
            {
                var Template = Instantiate(MissionTemplate);
                Template.SetActive(true);
                Template.transform.SetParent(NotAchievementNomalScroll.transform, false);
                Template.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayNotAchievementNomalObj.Count, TemplateStartPosition.z);
                Template.name += ":" + (idx + 1).ToString();
                Template.GetComponent<MissionTemplate>().Init(Mission.Mission.NotAchievementNomalList[idx]);
                DisplayNotAchievementNomalObj.Add(Template);
            }
        }

        if (Mission.Mission.NotAchievementNomalList.Count == 0)
        {
            NoMittionNotAchievementNomal.SetActive(true);
            NotAchievementNomalScroll.gameObject.SetActive(false);
            NotAchievementNomalScrollBar.gameObject.SetActive(false);
            NotAchievementNomalScrollBar.alpha = 0f;
        }
        else
        {
            NoMittionNotAchievementNomal.SetActive(false);
            NotAchievementNomalScroll.gameObject.SetActive(true);
            NotAchievementNomalScrollBar.gameObject.SetActive(true);
            NotAchievementNomalScrollBar.alpha = 1f;
        }
        if (Mission.Mission.NotAchievementNomalList.Count <= ListDisplayMax)
        {
            NotAchievementNomalScroll.GetComponent<UIScrollView>().enabled = false;
        }
        else
        {
            NotAchievementNomalScroll.GetComponent<UIScrollView>().enabled = true;
        }

        if (Mission.Mission.nowPageNotAchievementNomal > 0)
        {
            UpSpaceNotNomal = Instantiate(MissionTemplateSpace);
            UpSpaceNotNomal.SetActive(true);
            UpSpaceNotNomal.transform.SetParent(NotAchievementNomalScroll.transform, false);
            UpSpaceNotNomal.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y + PageSpace, TemplateStartPosition.z);
        }

        if (Mission.Mission.nowPageNotAchievementNomal * Mission.Mission.ListCountMax + DisplayNotAchievementNomalObj.Count < Mission.Mission.NotAchievementNomalList.Count)
        {
            DownSpaceNotNomal = Instantiate(MissionTemplateSpace);
            DownSpaceNotNomal.SetActive(true);
            DownSpaceNotNomal.transform.SetParent(NotAchievementNomalScroll.transform, false);
            DownSpaceNotNomal.transform.localPosition = new Vector3(TemplateStartPosition.x, TemplateStartPosition.y - TemplateSpace * DisplayNotAchievementNomalObj.Count, TemplateStartPosition.z);
        }
    }

    void ResetNotAchievementNomalScroll()
    {
        for (int idx = 0; idx < DisplayNotAchievementNomalObj.Count; idx++)
        {
            Destroy(DisplayNotAchievementNomalObj[idx]);
        }
        DisplayNotAchievementNomalObj.Clear();

        if (UpSpaceNotNomal)
        {
            Destroy(UpSpaceNotNomal);
        }
        UpSpaceNotNomal = null;

        if (DownSpaceNotNomal)
        {
            Destroy(DownSpaceNotNomal);
        }
        DownSpaceNotNomal = null;
        NotAchievementNomalScroll.GetComponent<UIScrollView>().ResetPosition();
        NotAchievementNomalScroll.GetComponent<UIScrollView>().UpdatePosition();
        NotAchievementNomalScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    void UpdateNotAchievementNomalScrollBar()
    {
        if (NotNomalUpdateFlag == true)
        {
            if (UpDownFlag == true)
            {
                NotAchievementNomalScrollBar.value = 0.985f;
            }
            else
            {
                NotAchievementNomalScrollBar.value = 0.015f;
            }
            NotNomalUpdateFlag = false;
        }
    }

    /// <summary>
    /// Per-frame driver. Pending bar restores run first, then each list is checked for paging. A
    /// list repaged this frame therefore gets its bar set on the next frame, after the rebuild.
    /// </summary>
    public void Update()
    {
        UpdateAchievementTodayScrollBar();
        UpdateAchievementNomalScrollBar();

        UpdateNotAchievementTodayScrollBar();
        UpdateNotAchievementNomalScrollBar();

        // Paging up needs both an existing up spacer (page > 0) and a bar value near its low end.
        // Else-if means at most one direction per list per frame.
        if (UpSpaceToday != null && AchievementTodayScrollBar.value < 0.001)
        {
            TodayUpdateFlag = true;
            UpDownFlag = true;
            // The page counter on Mission.Mission is changed before the rebuild, because
            // InitAchievementTodayScroll reads it to pick the slice.
            Mission.Mission.nowPageAchievementToday--;
            InitAchievementTodayScroll();
        }
        else if (DownSpaceToday != null && AchievementTodayScrollBar.value > 0.999)
        {
            TodayUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageAchievementToday++;
            InitAchievementTodayScroll();
        }

        // The same up and down checks are repeated for the achieved nomal list, the not-achieved
        // today list and the not-achieved nomal list. Each is independent, so several lists can
        // page in one frame.
        if (UpSpaceNomal != null && AchievementNomalScrollBar.value < 0.001)
        {
            NomalUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageAchievementNomal--;
            InitAchievementNomalScroll();
        }
        else if (DownSpaceNomal != null && AchievementNomalScrollBar.value > 0.999)
        {
            NomalUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageAchievementNomal++;
            InitAchievementNomalScroll();
        }

        if (UpSpaceNotToday != null && NotAchievementTodayScrollBar.value < 0.001)
        {
            NotTodayUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageNotAchievementToday--;
            InitNotAchievementTodayScroll();
        }
        else if (DownSpaceNotToday != null && NotAchievementTodayScrollBar.value > 0.999)
        {
            NotTodayUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageNotAchievementToday++;
            InitNotAchievementTodayScroll();
        }

        if (UpSpaceNotNomal != null && NotAchievementNomalScrollBar.value < 0.001)
        {
            NotNomalUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageNotAchievementNomal--;
            InitNotAchievementNomalScroll();
        }
        else if (DownSpaceNotNomal != null && NotAchievementNomalScrollBar.value > 0.999)
        {
            NotNomalUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageNotAchievementNomal++;
            InitNotAchievementNomalScroll();
        }
    }

    /// <summary>
    /// Hides the achieved panel and shows the not-achieved one, leaving exactly one of the two
    /// active.
    /// </summary>
    public void OnBtnAchievementScroll()
    {
        AchievementScroll.SetActive(false);
        NotAchievementScroll.SetActive(true);
    }
    /// <summary>
    /// Reverse of OnBtnAchievementScroll: shows the achieved panel and hides the not-achieved one.
    /// </summary>
    public void OnBtnNotAchievementScroll()
    {
        AchievementScroll.SetActive(true);
        NotAchievementScroll.SetActive(false);
    }
}
