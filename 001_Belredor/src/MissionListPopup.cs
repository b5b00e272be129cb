/*
 * Shows four paged mission lists, achieved and not achieved, each split into a today list and a
 * normal list, and each held in its own scroll view. Init builds the current page of every list
 * from the data on Mission. Each list's Init method destroys the previous rows and spacers,
 * creates up to itemCountMax rows, and adds an upper spacer when earlier pages exist and a lower
 * spacer when later items remain. Update watches each scroll bar. When a bar reaches an end and
 * the spacer on that side exists, Update moves that list's page index on Mission.Mission and
 * rebuilds the list; on the next frame a per-list flag moves the bar near the opposite end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Torteza;

public class MissionListPopup : MonoBehaviour
{
    /// <summary>
    /// Supplies iconEventFlag and, through its Mission member, the four lists, itemCountMax and one
    /// page index per list; Update writes the page indices back there.
    /// </summary>
    [SerializeField]
    private MissionList_ Mission;

    [SerializeField]
    private GameObject MissionObj;

    /// <summary>
    /// The two groups that OnBtnAchievementScroll and OnBtnNotAchievementScroll show one at a time.
    /// </summary>
    [SerializeField]
    private GameObject AchievementScroll;

    [SerializeField]
    private GameObject NotAchievementScroll;

    [SerializeField]
    private GameObject IconEvent;

    /// <summary>
    /// 達成済みスクロールの最新未達成項目
    /// </summary>
    [SerializeField]
    private GameObject AchievementTodayScroll;

    /// <summary>
    /// 達成済みスクロールの標準未達成項目
    /// </summary>
    [SerializeField]
    private GameObject AchievementNomalScroll;

    /// <summary>
    /// 未達成スクロールの最新未達成項目
    /// </summary>
    [SerializeField]
    private GameObject NotAchievementTodayScroll;


    /// <summary>
    /// 未達成スクロールの標準未達成項目
    /// </summary>
    [SerializeField]
    private GameObject NotAchievementNomalScroll;

    /// <summary>
    /// These bars are both read and written. Update pages a list when its bar is below 0.001 or
    /// above 0.999, and the Update*ScrollBar methods set them to 0.985 or 0.015.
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
    /// Row prefab; each copy must carry a MissionItemTemplate component, because the list builders
    /// call Init on it through GetComponent.
    /// </summary>
    [SerializeField]
    private GameObject MissionItemTemplate;

    /// <summary>
    /// Copied to make the upper and lower spacers. A spacer's existence is what allows Update to
    /// move to the previous or next page.
    /// </summary>
    [SerializeField]
    private GameObject MissionItemSpaceTemplate;

    /// <summary>
    /// Each of these placeholders is shown only when its whole list is empty, not when the current
    /// page is empty.
    /// </summary>
    [SerializeField]
    private GameObject NoMittionAchievementToday;

    [SerializeField]
    private GameObject NoMittionAchievementNomal;

    [SerializeField]
    private GameObject NoMittionNotAchievementToday;

    [SerializeField]
    private GameObject NoMittionNotAchievementNomal;

    [SerializeField]
    private GameObject GameCenterButton;

    /// <summary>
    /// Rows of each list's current page, in display order; the matching Reset method destroys them
    /// and clears the list.
    /// </summary>
    private List<GameObject> DisplayAchievementTodayObj = new List<GameObject>();
    private List<GameObject> DisplayAchievementNomalObj = new List<GameObject>();
    private List<GameObject> DisplayNotAchievementTodayObj = new List<GameObject>();
    private List<GameObject> DisplayNotAchievementNomalObj = new List<GameObject>();

    /// <summary>
    /// The upper spacer is placed this far above the first row: with a start position of 0 it sits
    /// at y = 20.
    /// </summary>
    private float PageSpace = 20.0f;

    private Vector3 ItemStartPosition = new Vector3(0.0f,0.0f,0.0f);
    /// <summary>
    /// Row n is placed at y = -130 × n, so the third row (n = 2) sits at -260.
    /// </summary>
    private float ItemSpace = 130.0f;
    /// <summary>
    /// A non-null spacer means another page exists in that direction. Update requires it before
    /// changing pages, so the first and last pages can't be paged past.
    /// </summary>
    private GameObject UpSpaceToday = null, DownSpaceToday=null;
    private GameObject UpSpaceNomal = null, DownSpaceNomal=null;
    private GameObject UpSpaceNotToday = null, DownSpaceNotToday=null;
    private GameObject UpSpaceNotNomal = null, DownSpaceNotNomal=null;
    /// <summary>
    /// Set by Update when it rebuilds a list, and consumed on the next call to move that list's bar
    /// away from the end it reached.
    /// </summary>
    private bool TodayUpdateFlag=false;
    private bool NomalUpdateFlag=false;
    private bool NotTodayUpdateFlag=false;
    private bool NotNomalUpdateFlag=false;
    /// <summary>
    /// Shared by all four lists: true after moving to an earlier page (bar set to 0.985), false
    /// after moving to a later one (bar set to 0.015).
    /// </summary>
    private bool UpDownFlag=false;//trueは降りている状態、falseは上っている状態



    public void Init()
    {
        if (Mission.iconEventFlag)
        {
            IconEvent.SetActive(true);
        }
        else
        {
            IconEvent.SetActive(false);
        }

        // Each list opens on the page index currently stored in Mission.Mission, which need not be
        // page 0.
        InitAchievementTodayScroll();
        InitAchievementNomalScroll();
        InitNotAchievementTodayScroll();
        InitNotAchievementNomalScroll();
        // The button is hidden every time Init runs.
        GameCenterButton.SetActive(false);


        

    }

    /// <summary>
    /// 最新未達成スクロールの初期設定
    /// </summary>
    private void InitAchievementTodayScroll()
    {
        // Reset first so that rows and spacers from the previous page don't pile up under the same
        // scroll view.
        ResetAchievementTodayScroll();


        for (int no = 0; no < Mission.Mission.AchievementTodayList.Count; no++)
        {
            // The whole list is scanned, but only indices from itemCountMax × page up to, but not
            // including, itemCountMax × (page + 1) are built. Example: itemCountMax 10 and page 2
            // build items 20 to 29.
            if ((Mission.Mission.itemCountMax * Mission.Mission.nowPageAchievementToday <= no) && (no < Mission.Mission.itemCountMax * (Mission.Mission.nowPageAchievementToday + 1)))
            {
                GameObject instance = GameObject.Instantiate(MissionItemTemplate) as GameObject;
                instance.SetActive(true);

                instance.transform.SetParent(AchievementTodayScroll.transform, false);
                // The y position comes from the number of rows already placed, not from the list
                // index, so each page's first row sits at the start position.
                instance.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - ItemSpace * DisplayAchievementTodayObj.Count, ItemStartPosition.z);

                MissionItemTemplate itp = instance.GetComponent<MissionItemTemplate>();
                itp.Init(Mission.Mission.AchievementTodayList[no]);

                DisplayAchievementTodayObj.Add(instance);
            }
        }

        if (Mission.Mission.AchievementTodayList.Count == 0)
        {
            NoMittionAchievementToday.SetActive(true);
        }
        else
        {
            NoMittionAchievementToday.SetActive(false);
        }

        // The limit counts the whole list, not the rows on this page. With 3 items or fewer,
        // dragging is disabled and the bar becomes invisible.
        if (Mission.Mission.AchievementTodayList.Count <= 3)
        {
            AchievementTodayScroll.GetComponent<UIScrollView>().enabled = false;
            AchievementTodayScrollBar.alpha = 0.0f;
        }
        else
        {
            AchievementTodayScroll.GetComponent<UIScrollView>().enabled = true;
            AchievementTodayScrollBar.alpha = 1.0f;
        }

        // Any page after the first gets an upper spacer, which Update uses to page back.
        if (Mission.Mission.nowPageAchievementToday > 0)
        {
            UpSpaceToday = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            UpSpaceToday.SetActive(true);

            UpSpaceToday.transform.SetParent(AchievementTodayScroll.transform, false);
            UpSpaceToday.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y + PageSpace, ItemStartPosition.z);
        }

        // Items shown so far are page × itemCountMax plus this page's rows. Example: page 0, 10
        // rows and 25 items gives 10 < 25, so a lower spacer is placed at -1300, where row 11
        // would go.
        if (((Mission.Mission.nowPageAchievementToday * Mission.Mission.itemCountMax) + DisplayAchievementTodayObj.Count) < Mission.Mission.AchievementTodayList.Count)
        {
            DownSpaceToday = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            DownSpaceToday.SetActive(true);

            DownSpaceToday.transform.SetParent(AchievementTodayScroll.transform, false);
            DownSpaceToday.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - (ItemSpace * DisplayAchievementTodayObj.Count), ItemStartPosition.z);
        }
    }

    private void ResetAchievementTodayScroll()
    {
        for (int no = 0; no < DisplayAchievementTodayObj.Count; no++)
        {
            // Unity's Destroy takes effect at the end of the frame; the list is cleared now so
            // these rows are not counted when the next page is laid out.
            Destroy(DisplayAchievementTodayObj[no]);
        }
        DisplayAchievementTodayObj.Clear();

        // Unity's bool conversion is false for both null and destroyed objects, so this check also
        // skips a spacer that is already destroyed.
        if (UpSpaceToday) { Destroy(UpSpaceToday); }
        UpSpaceToday = null;
        if (DownSpaceToday) { Destroy(DownSpaceToday); }
        DownSpaceToday = null;
        // NGUI's ResetPosition, UpdatePosition and UpdateScrollbars return the view to its start
        // and refresh the bar for the new content.
        AchievementTodayScroll.GetComponent<UIScrollView>().ResetPosition();

        AchievementTodayScroll.GetComponent<UIScrollView>().UpdatePosition();

        AchievementTodayScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Runs once after a page change: 0.985 after moving back a page, 0.015 after moving forward.
    /// Both values lie inside the 0.001 to 0.999 limits, so the bar does not page again at once.
    /// </summary>
    private void UpdateAchievementTodayScrollBar()
    {
        if (TodayUpdateFlag)
        {
            if (UpDownFlag)
            {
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
    /// 標準未達成スクロールの初期設定
    /// </summary>
    private void InitAchievementNomalScroll()
    {
        ResetAchievementNomalScroll();


        // Same paging as the today list: only this page's slice of AchievementNomalList is built,
        // one row every 130 units.
        for (int no = 0; no < Mission.Mission.AchievementNomalList.Count; no++)
        {
            if ((Mission.Mission.itemCountMax * Mission.Mission.nowPageAchievementNomal <= no) && (no < Mission.Mission.itemCountMax * (Mission.Mission.nowPageAchievementNomal + 1)))
            {
                GameObject instance = GameObject.Instantiate(MissionItemTemplate) as GameObject;
                instance.SetActive(true);

                instance.transform.SetParent(AchievementNomalScroll.transform, false);
                instance.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - ItemSpace * DisplayAchievementNomalObj.Count, ItemStartPosition.z);

                MissionItemTemplate itp = instance.GetComponent<MissionItemTemplate>();
                itp.Init(Mission.Mission.AchievementNomalList[no]);

                DisplayAchievementNomalObj.Add(instance);
            }
        }

        if (Mission.Mission.AchievementNomalList.Count == 0)
        {
            NoMittionAchievementNomal.SetActive(true);
        }
        else
        {
            NoMittionAchievementNomal.SetActive(false);
        }

        // Three items or fewer in the whole list disables dragging and hides this bar.
        if (Mission.Mission.AchievementNomalList.Count <= 3)
        {
            AchievementNomalScroll.GetComponent<UIScrollView>().enabled = false;
            AchievementNomalScrollBar.alpha = 0.0f;
        }
        else
        {
            AchievementNomalScroll.GetComponent<UIScrollView>().enabled = true;
            AchievementNomalScrollBar.alpha = 1.0f;
        }


        if (Mission.Mission.nowPageAchievementNomal > 0)
        {
            UpSpaceNomal = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            UpSpaceNomal.SetActive(true);

            UpSpaceNomal.transform.SetParent(AchievementNomalScroll.transform, false);
            UpSpaceNomal.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y + PageSpace, ItemStartPosition.z);
        }

        // A lower spacer appears only while items remain after this page. Example: page 1,
        // itemCountMax 10 and 15 items gives 10 + 5 = 15, which is not below 15, so there is no
        // spacer and no next page.
        if (((Mission.Mission.nowPageAchievementNomal * Mission.Mission.itemCountMax) + DisplayAchievementNomalObj.Count) < Mission.Mission.AchievementNomalList.Count)
        {
            DownSpaceNomal = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            DownSpaceNomal.SetActive(true);

            DownSpaceNomal.transform.SetParent(AchievementNomalScroll.transform, false);
            DownSpaceNomal.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - (ItemSpace * DisplayAchievementNomalObj.Count), ItemStartPosition.z);
        }
    }

    private void ResetAchievementNomalScroll()
    {
        for (int no = 0; no < DisplayAchievementNomalObj.Count; no++)
        {
            Destroy(DisplayAchievementNomalObj[no]);
        }
        // The list is cleared now because Destroy is deferred, so row counts for the new page
        // start at zero.
        DisplayAchievementNomalObj.Clear();

        if (UpSpaceNomal) { Destroy(UpSpaceNomal); }
        UpSpaceNomal = null;
        if (DownSpaceNomal) { Destroy(DownSpaceNomal); }
        DownSpaceNomal = null;
        AchievementNomalScroll.GetComponent<UIScrollView>().ResetPosition();

        AchievementNomalScroll.GetComponent<UIScrollView>().UpdatePosition();

        AchievementNomalScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Consumes NomalUpdateFlag once, using whichever direction UpDownFlag holds at that moment.
    /// </summary>
    private void UpdateAchievementNomalScrollBar()
    {
        if (NomalUpdateFlag)
        {
            if (UpDownFlag)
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
    /// 最新未達成スクロールの初期設定
    /// </summary>
    private void InitNotAchievementTodayScroll()
    {
        ResetNotAchievementTodayScroll();


        // Builds only the current page's slice of NotAchievementTodayList, placed from the count
        // of rows already added.
        for (int no = 0; no < Mission.Mission.NotAchievementTodayList.Count; no++)
        {
            if ((Mission.Mission.itemCountMax * Mission.Mission.nowPageNotAchievementToday <= no) && (no < Mission.Mission.itemCountMax * (Mission.Mission.nowPageNotAchievementToday + 1)))
            {
                GameObject instance = GameObject.Instantiate(MissionItemTemplate) as GameObject;
                instance.SetActive(true);

                instance.transform.SetParent(NotAchievementTodayScroll.transform, false);
                instance.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - ItemSpace * DisplayNotAchievementTodayObj.Count, ItemStartPosition.z);

                MissionItemTemplate itp = instance.GetComponent<MissionItemTemplate>();
                itp.Init(Mission.Mission.NotAchievementTodayList[no]);

                DisplayNotAchievementTodayObj.Add(instance);
            }
        }

        // The placeholder reflects the whole list, so it stays hidden even if the current page
        // index lies past the end.
        if (Mission.Mission.NotAchievementTodayList.Count == 0)
        {
            NoMittionNotAchievementToday.SetActive(true);
        }
        else
        {
            NoMittionNotAchievementToday.SetActive(false);
        }

        if (Mission.Mission.NotAchievementTodayList.Count <= 3)
        {
            NotAchievementTodayScroll.GetComponent<UIScrollView>().enabled = false;
            NotAchievementTodayScrollBar.alpha = 0.0f;
        }
        else
        {
            NotAchievementTodayScroll.GetComponent<UIScrollView>().enabled = true;
            NotAchievementTodayScrollBar.alpha = 1.0f;
        }

        if (Mission.Mission.nowPageNotAchievementToday > 0)
        {
            UpSpaceNotToday = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            UpSpaceNotToday.SetActive(true);

            UpSpaceNotToday.transform.SetParent(NotAchievementTodayScroll.transform, false);
            UpSpaceNotToday.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y + PageSpace, ItemStartPosition.z);
        }

        // The lower spacer is needed for Update to advance this list to its next page.
        if (((Mission.Mission.nowPageNotAchievementToday * Mission.Mission.itemCountMax) + DisplayNotAchievementTodayObj.Count) < Mission.Mission.NotAchievementTodayList.Count)
        {
            DownSpaceNotToday = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            DownSpaceNotToday.SetActive(true);

            DownSpaceNotToday.transform.SetParent(NotAchievementTodayScroll.transform, false);
            DownSpaceNotToday.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - (ItemSpace * DisplayNotAchievementTodayObj.Count), ItemStartPosition.z);
        }
    }

    /// <summary>
    /// Clears the old page's rows and both spacers, then resets the scroll view to its start.
    /// </summary>
    private void ResetNotAchievementTodayScroll()
    {
        for (int no = 0; no < DisplayNotAchievementTodayObj.Count; no++)
        {
            Destroy(DisplayNotAchievementTodayObj[no]);
        }
        DisplayNotAchievementTodayObj.Clear();

        if (UpSpaceNotToday) { Destroy(UpSpaceNotToday); }
        UpSpaceNotToday = null;
        if (DownSpaceNotToday) { Destroy(DownSpaceNotToday); }
        DownSpaceNotToday = null;
        NotAchievementTodayScroll.GetComponent<UIScrollView>().ResetPosition();

        NotAchievementTodayScroll.GetComponent<UIScrollView>().UpdatePosition();

        NotAchievementTodayScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Runs before Update's paging checks, so the corrected value is already in place when those
    /// limits are tested.
    /// </summary>
    private void UpdateNotAchievementTodayScrollBar()
    {
        if (NotTodayUpdateFlag)
        {
            if (UpDownFlag)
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

    /// <summary>
    /// 標準未達成スクロールの初期設定
    /// </summary>
    private void InitNotAchievementNomalScroll()
    {
        ResetNotAchievementNomalScroll();


        // Builds only the current page's slice of NotAchievementNomalList, in the same way as the
        // other three lists.
        for (int no = 0; no < Mission.Mission.NotAchievementNomalList.Count; no++)
        {
            if ((Mission.Mission.itemCountMax * Mission.Mission.nowPageNotAchievementNomal <= no) && (no < Mission.Mission.itemCountMax * (Mission.Mission.nowPageNotAchievementNomal + 1)))
            {
                GameObject instance = GameObject.Instantiate(MissionItemTemplate) as GameObject;
                instance.SetActive(true);

                instance.transform.SetParent(NotAchievementNomalScroll.transform, false);
                instance.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - ItemSpace * DisplayNotAchievementNomalObj.Count, ItemStartPosition.z);

                MissionItemTemplate itp = instance.GetComponent<MissionItemTemplate>();
                itp.Init(Mission.Mission.NotAchievementNomalList[no]);

                DisplayNotAchievementNomalObj.Add(instance);
            }
        }

        if (Mission.Mission.NotAchievementNomalList.Count == 0)
        {
            NoMittionNotAchievementNomal.SetActive(true);
        }
        else
        {
            NoMittionNotAchievementNomal.SetActive(false);
        }

        // Three items or fewer in the whole list disables dragging and hides this bar.
        if (Mission.Mission.NotAchievementNomalList.Count <= 3)
        {
            NotAchievementNomalScroll.GetComponent<UIScrollView>().enabled = false;
            NotAchievementNomalScrollBar.alpha = 0.0f;
        }
        else
        {
            NotAchievementNomalScroll.GetComponent<UIScrollView>().enabled = true;
            NotAchievementNomalScrollBar.alpha = 1.0f;
        }


        if (Mission.Mission.nowPageNotAchievementNomal > 0)
        {
            UpSpaceNotNomal = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            UpSpaceNotNomal.SetActive(true);

            UpSpaceNotNomal.transform.SetParent(NotAchievementNomalScroll.transform, false);
            UpSpaceNotNomal.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y + PageSpace, ItemStartPosition.z);
        }

        // The lower spacer is placed where the next row would go, 130 units below the last row.
        if (((Mission.Mission.nowPageNotAchievementNomal * Mission.Mission.itemCountMax) + DisplayNotAchievementNomalObj.Count) < Mission.Mission.NotAchievementNomalList.Count)
        {
            DownSpaceNotNomal = GameObject.Instantiate(MissionItemSpaceTemplate) as GameObject;
            DownSpaceNotNomal.SetActive(true);

            DownSpaceNotNomal.transform.SetParent(NotAchievementNomalScroll.transform, false);
            DownSpaceNotNomal.transform.localPosition = new Vector3(ItemStartPosition.x, ItemStartPosition.y - (ItemSpace * DisplayNotAchievementNomalObj.Count), ItemStartPosition.z);
        }
    }

    /// <summary>
    /// Like the other Reset methods, clears rows and spacers before the view is reset, so the new
    /// layout starts from zero.
    /// </summary>
    private void ResetNotAchievementNomalScroll()
    {
        for (int no = 0; no < DisplayNotAchievementNomalObj.Count; no++)
        {
            Destroy(DisplayNotAchievementNomalObj[no]);
        }
        DisplayNotAchievementNomalObj.Clear();

        if (UpSpaceNotNomal) { Destroy(UpSpaceNotNomal); }
        UpSpaceNotNomal = null;
        if (DownSpaceNotNomal) { Destroy(DownSpaceNotNomal); }
        DownSpaceNotNomal = null;
        NotAchievementNomalScroll.GetComponent<UIScrollView>().ResetPosition();

        NotAchievementNomalScroll.GetComponent<UIScrollView>().UpdatePosition();

        NotAchievementNomalScroll.GetComponent<UIScrollView>().UpdateScrollbars();
    }

    /// <summary>
    /// Consumes NotNomalUpdateFlag once; UpDownFlag decides which end the bar moves near.
    /// </summary>
    private void UpdateNotAchievementNomalScrollBar()
    {
        if (NotNomalUpdateFlag)
        {
            if (UpDownFlag)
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
    /// The bar corrections run first, so a bar moved to 0.985 or 0.015 is tested against the 0.001
    /// and 0.999 limits in the same call and does not trigger another page change. Each list then
    /// pages on its own.
    /// </summary>
    public void Update()
    {
        UpdateAchievementTodayScrollBar();
        UpdateAchievementNomalScrollBar();
        UpdateNotAchievementTodayScrollBar();
        UpdateNotAchievementNomalScrollBar();

        // if/else lets each list move at most one page per frame. A page change needs both the
        // spacer on that side and a bar value past 0.001 or 0.999.
        if ((UpSpaceToday != null) && (AchievementTodayScrollBar.value < 0.001))
        {
            TodayUpdateFlag = true;
            UpDownFlag = true;
            // The page index is changed on the shared data before the rebuild, because
            // InitAchievementTodayScroll reads it from there.
            Mission.Mission.nowPageAchievementToday--;
            InitAchievementTodayScroll();
        }
        else if((DownSpaceToday != null) && (AchievementTodayScrollBar.value > 0.999))
        {
            TodayUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageAchievementToday++;
            InitAchievementTodayScroll();
        }


        // The same paging rule for the normal achieved list, with its own flag and spacers.
        if ((UpSpaceNomal != null) && (AchievementNomalScrollBar.value < 0.001))
        {
            NomalUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageAchievementNomal--;
            InitAchievementNomalScroll();
        }
        else if ((DownSpaceNomal != null) && (AchievementNomalScrollBar.value > 0.999))
        {
            NomalUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageAchievementNomal++;
            InitAchievementNomalScroll();
        }

        // The same paging rule for the today not-achieved list.
        if ((UpSpaceNotToday != null) && (NotAchievementTodayScrollBar.value < 0.001))
        {
            NotTodayUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageNotAchievementToday--;
            InitNotAchievementTodayScroll();
        }
        else if((DownSpaceNotToday != null) && (NotAchievementTodayScrollBar.value > 0.999))
        {
            NotTodayUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageNotAchievementToday++;
            InitNotAchievementTodayScroll();
        }


        // The same paging rule for the normal not-achieved list; UpDownFlag takes the direction of
        // the last list that paged in this call.
        if ((UpSpaceNotNomal != null) && (NotAchievementNomalScrollBar.value < 0.001))
        {
            NotNomalUpdateFlag = true;
            UpDownFlag = true;
            Mission.Mission.nowPageNotAchievementNomal--;
            InitNotAchievementNomalScroll();
        }
        else if((DownSpaceNotNomal != null) && (NotAchievementNomalScrollBar.value > 0.999))
        {
            NotNomalUpdateFlag = true;
            UpDownFlag = false;
            Mission.Mission.nowPageNotAchievementNomal++;
            InitNotAchievementNomalScroll();
        }
    }

    /// <summary>
    /// 達成済み情報
    /// </summary>
    public void OnBtnAchievementScroll()
    {
        // Only the visible group changes; both groups keep their built pages and page indices.
        AchievementScroll.SetActive(true);
        NotAchievementScroll.SetActive(false);
    }

    /// <summary>
    /// 未達成情報
    /// </summary>
    public void OnBtnNotAchievementScroll()
    {
        AchievementScroll.SetActive(false);
        NotAchievementScroll.SetActive(true);
    }

    /// <summary>
    /// GameCenterへのジャンプ
    /// </summary>
    public void OnGameCenterButton()
    {
    }

    /// <summary>
    /// パネルを閉じる
    /// </summary>
    public void OnCloseButton()
    {
        // Destroys the serialized MissionObj rather than this component's own object; the page
        // indices on Mission.Mission are left as they are.
        Destroy(MissionObj);
    }
}
