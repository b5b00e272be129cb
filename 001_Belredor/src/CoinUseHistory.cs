/*
 * Loads one page of coin-use history from the server and lays each entry out as a row in a scroll
 * view, paging back or forward when the scrollbar reaches either end. Start calls
 * AccessCoinUseHistory, whose coroutine clears the old rows, waits for login, posts nowSelectPage
 * and, on a State of 3, builds rows plus spacer objects before ScrollViewUpdate sets the scrollbar
 * according to nowState. Update changes nowSelectPage and nowState before asking for the new page.
 * Closing the dialog runs the static CoinUseHistoryCallback once and destroys this object;
 * OnDestroy also runs it if it is still set.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Net;
using MiniJSON;

public class CoinUseHistory : MonoBehaviour{

  private const int UseListMaxDisplay = 20;
  /// <summary>
  /// Vertical gap between rows: row n sits at y = -(n-1) * 64 below HistoryStartPosition, so the
  /// third row is at -128.
  /// </summary>
  private const float HistorySpace = 64f;
  /// <summary>
  /// Offset of the spacer placed above the first row or below the last row, which leaves room to
  /// drag past either end.
  /// </summary>
  private const float UpDownSpace = 44f;
  /// <summary>
  /// Offset below the start of the extra spacer added when paging down onto the last page.
  /// </summary>
  private const float LastPageSpace = 680f;
  private ApiConnect ConnectApiCoinUseHistory = new ApiConnect();
  /// <summary>
  /// Makes each run of the request coroutine send its request once: it is set true when the run
  /// begins and false as soon as the request is started.
  /// </summary>
  private bool apiCoinUseHistoryAccessFlag = false;
  /// <summary>
  /// Holds only the current page's entries; it is cleared at the start of every request.
  /// </summary>
  public CoinHistory History = new CoinHistory();
  [SerializeField]
  private UIScrollView UseScrollView;
  [SerializeField]
  private UIScrollBar UseScrollBar;
  [SerializeField]
  private GameObject CoinUseHistoryTemplate;
  [SerializeField]
  private GameObject SpaceTemplate;
  /// <summary>
  /// Every row and spacer made for the current page, destroyed before the next page loads.
  /// </summary>
  private List<GameObject> HistoryObjList = new List<GameObject>();
  private Vector3 HistoryStartPosition = new Vector3(-24.0F, 0.0F, 0.0F);
  /// <summary>
  /// Chooses the scrollbar adjustment in ScrollViewUpdate; only Update changes it, so after the
  /// first page turn it stays UP_UPDATE or DOWN_UPDATE.
  /// </summary>
  private PageUpdateState nowState = PageUpdateState.FIRST_UPDATE;
  /// <summary>
  /// One-based page number sent as the "page" parameter.
  /// </summary>
  private int nowSelectPage = 1;

  /// <summary>
  /// Values are cast to int and used as indexes into PopupList.
  /// </summary>
  public enum Popup
  {
    COIN_USE_HISTORY,
    END
  }

  private enum PageUpdateState
  {
    FIRST_UPDATE,
    UP_UPDATE,
    DOWN_UPDATE,
    END
  }

  public class UseHistory
  {
    public string createdDay;
    public string createdTime;
    public string productName;
    public string addPoint;
    public string productPrice;
  }

  public class CoinHistory
  {
    /// <summary>
    /// The code treats 1 as "another page exists"; any other value disables paging down.
    /// </summary>
    public int existNextPage;
    public List<UseHistory> UseList = new List<UseHistory>();
  }


  public OmModalDialog[] PopupList;


  /// <summary>
  /// Static, so it is shared by every instance; the close path and OnDestroy each run it and then
  /// clear it.
  /// </summary>
  public static Action CoinUseHistoryCallback = null;
  /// <summary>
  /// Ignores the argument while a callback is already registered, so the first registration holds
  /// until the stored callback is run and cleared.
  /// </summary>
  public static void SetCoinUseHistoryCallback(Action _CoinUseHistoryCallback)
  {
    if(CoinUseHistoryCallback == null)
    {
      CoinUseHistoryCallback = _CoinUseHistoryCallback;
    }
  }


  /// <summary>
  /// Every dialog starts hidden; the first successful load opens the history dialog through
  /// PopupOpen.
  /// </summary>
  void Awake()
  {
    for(int i = 0; i < PopupList.Length; i++)
    {
      PopupList[i].gameObject.SetActive(false);
    }
  }

  void Start()
  {
    AccessCoinUseHistory();
  }

  public void AccessCoinUseHistory()
  {
    // A fresh connection is needed because the coroutine waits on this field's IsDone, and a
    // finished connection would skip the new request.
    ConnectApiCoinUseHistory = new ApiConnect();
    StartCoroutine(ApiAccessCoinUseHistory());
  }

  private IEnumerator ApiAccessCoinUseHistory()
  {
    History.UseList.Clear();
    for(int i = 0; i < HistoryObjList.Count; ++i)
    {
      GameObject.Destroy(HistoryObjList[i]);
    }
    HistoryObjList.Clear();
    apiCoinUseHistoryAccessFlag = true;
    
    // Yields one frame per pass and leaves the loop only after a response with State 3 has been
    // handled.
    while(true)
    {
      yield return null;
      if(!ConnectApiCoinUseHistory.IsDone)
      { 
        // Waits until the account is logged on; the flag stops the request from being started
        // again on later frames.
        if(Account.Controller.IsLogon() && apiCoinUseHistoryAccessFlag)
        {
          apiCoinUseHistoryAccessFlag = false;
          ConnectApiCoinUseHistory.Init(Web.ApiUrl.API_ID.SHOP_LOG_USE, true);
          ConnectApiCoinUseHistory.AddPostParam("page", nowSelectPage);
          ConnectApiCoinUseHistory.Start(true, true);
        }
      }
      else
      {
        int status = ConnectApiCoinUseHistory.State;
        if(status == 3)
        {
          string jsonStr = ConnectApiCoinUseHistory.ResponseJson;
          IDictionary json = (Json.Deserialize(jsonStr) as IDictionary);
          
          // When the key is absent, existNextPage keeps its value from the previous page.
          if(json.Contains("exist_next_page"))
          {
            History.existNextPage = Torteza.JsonAccessor.TryGetValueJ<int>(json, "exist_next_page", 0);
          }

          if(json.Contains("product_data"))
          {
            IDictionary product = json["product_data"] as IDictionary;
            if(product != null)
            {
              // Each value under product_data is one entry; any missing field becomes an empty
              // string.
              foreach(var key in product.Keys)
              {
                string keyStr = key.ToString();
                IDictionary valueData = product[keyStr] as IDictionary;
                UseHistory Use = new UseHistory();
                Use.createdDay = Torteza.JsonAccessor.TryGetValueJ<string>(valueData, "created_day", "");
                Use.createdTime = Torteza.JsonAccessor.TryGetValueJ<string>(valueData, "created_time", "");
                Use.productName = Torteza.JsonAccessor.TryGetValueJ<string>(valueData, "product_name", "");
                Use.addPoint = Torteza.JsonAccessor.TryGetValueJ<string>(valueData, "add_point", "");
                Use.productPrice = Torteza.JsonAccessor.TryGetValueJ<string>(valueData, "product_price", "");

                History.UseList.Add(Use);
                GameObject UseObj = GameObject.Instantiate(CoinUseHistoryTemplate) as GameObject;
                UseObj.SetActive(true);
                UseObj.transform.SetParent(UseScrollView.gameObject.transform, false);
                // Example: the third entry added gets y = 0 - (3 - 1) * 64 = -128.
                UseObj.transform.localPosition = new Vector3(HistoryStartPosition.x, HistoryStartPosition.y - ((History.UseList.Count - 1) * HistorySpace), HistoryStartPosition.z);
                UseObj.GetComponent<CoinUseHistoryTemplate>().Init(Use);
                HistoryObjList.Add(UseObj);

              }
            }
          }
          if(History.UseList.Count > 0)
          {
            // Pages after the first get a spacer 44 above the first row, so the scrollbar can
            // reach 0 and trigger paging up.
            if(nowSelectPage > 1)
            {
              GameObject Space = GameObject.Instantiate(SpaceTemplate) as GameObject;
              Space.SetActive(true);
              Space.transform.SetParent(UseScrollView.gameObject.transform, false);
              Space.transform.localPosition = new Vector3(HistoryStartPosition.x, HistoryStartPosition.y + UpDownSpace, HistoryStartPosition.z);
              HistoryObjList.Add(Space);
            }
            if(History.existNextPage == 1)
            {
              GameObject Space = GameObject.Instantiate(SpaceTemplate) as GameObject;
              Space.SetActive(true);
              Space.transform.SetParent(UseScrollView.gameObject.transform, false);
              // With 20 rows the lower spacer sits at 0 - 19 * 64 - 44 = -1260.
              Space.transform.localPosition = new Vector3(HistoryStartPosition.x, HistoryStartPosition.y - ((History.UseList.Count - 1) * HistorySpace) - UpDownSpace, HistoryStartPosition.z);
              HistoryObjList.Add(Space);
            }
          }
          StartCoroutine(ScrollViewUpdate());
          break;
        }
      }
    }
  }

  private IEnumerator ScrollViewUpdate()
  {
    // Waits one fixed-update step before the scroll view recalculates its bounds over the new
    // children.
    yield return new WaitForFixedUpdate();
    switch(nowState)
    {
      case PageUpdateState.FIRST_UPDATE:
      {
        PopupOpen(Popup.COIN_USE_HISTORY);
        UseScrollView.UpdatePosition();
        UseScrollView.UpdateScrollbars();
        UseScrollBar.value = 0.0F;
        break;
      }
      case PageUpdateState.UP_UPDATE:
      {
        UseScrollView.UpdatePosition();
        UseScrollView.UpdateScrollbars();
        // 0.98 is below Update's 0.999 threshold, so arriving from the next page does not
        // immediately trigger another page turn.
        UseScrollBar.value = 0.98F;
        break;
      }
      case PageUpdateState.DOWN_UPDATE:
      {
        // On the last page an extra spacer at -680 is added, and the scrollbar then jumps to 1.0;
        // paging down stays off because existNextPage is not 1.
        if(History.existNextPage != 1)
        {
          GameObject Space = GameObject.Instantiate(SpaceTemplate) as GameObject;
          Space.SetActive(true);
          Space.transform.SetParent(UseScrollView.gameObject.transform, false);
          Space.transform.localPosition = new Vector3(HistoryStartPosition.x, HistoryStartPosition.y - LastPageSpace, HistoryStartPosition.z);
          HistoryObjList.Add(Space);
        }
        UseScrollView.UpdatePosition();
        UseScrollView.UpdateScrollbars();
        // 0.02 is above Update's 0.001 threshold, so a page reached by scrolling down does not
        // bounce straight back up.
        UseScrollBar.value = 0.02F;
        if(History.existNextPage != 1)
        {
          UseScrollBar.value = 1.0F;
        }
        break;
      }
    }
  }

  void Update()
  {
    // Example: on page 2 with the scrollbar at 0.0005, the page becomes 1, the state becomes
    // UP_UPDATE and page 1 is requested.
    if(nowSelectPage > 1)
    {
      if(UseScrollBar.value <= 0.001F)
      {
        nowSelectPage--;
        nowState = PageUpdateState.UP_UPDATE;
        // The scrollbar is moved off the edge before the request, so the check does not fire again
        // on the next frames while the page is loading.
        UseScrollBar.value = 0.98F;
        AccessCoinUseHistory();
      }
    }
    if(History.existNextPage == 1)
    {
      if(UseScrollBar.value >= 0.999F)
      {
        nowSelectPage = nowSelectPage + 1;
        nowState = PageUpdateState.DOWN_UPDATE;
        UseScrollBar.value = 0.02F;
        AccessCoinUseHistory();
      }
    }
  }

  public void OnCoinUseHistoryOpen()
  {
    PopupOpen(Popup.COIN_USE_HISTORY);
  }

  public void PopupOpen(Popup selectPopup)
  {
    PopupList[(int)selectPopup].OpenDefault();
  }

  public void OnCoinUseHistoryClose()
  {
    PopupClose(Popup.COIN_USE_HISTORY);
  }

  /// <summary>
  /// Only the history dialog closes with the end callback; any other dialog closes plainly.
  /// </summary>
  public void PopupClose(Popup selectPopup)
  {
    if(selectPopup == Popup.COIN_USE_HISTORY)
    {   
      PopupList[(int)selectPopup].Close(new Action(CoinUseHistoryEndCallback));
    }
    else
    {
      PopupList[(int)selectPopup].Close();
    }
  }

  /// <summary>
  /// The static callback is cleared before Destroy, so OnDestroy does not run it a second time.
  /// </summary>
  private void CoinUseHistoryEndCallback()
  {
    if(CoinUseHistoryCallback != null)
    {
      CoinUseHistoryCallback();
      CoinUseHistoryCallback = null;
    }
    GameObject.Destroy(this.gameObject);
  }

  /// <summary>
  /// Covers destruction by any other path, so the registered callback still runs once.
  /// </summary>
  void OnDestroy()
  {
    if(CoinUseHistoryCallback != null)
    {
      CoinUseHistoryCallback();
    }
    CoinUseHistoryCallback = null;
  }

  /// <summary>
  /// Closes every dialog in PopupList, giving the history dialog the end callback, and then plays
  /// the back sound.
  /// </summary>
  public void OnBackKey()
  {
    for(int i = 0; i < PopupList.Length; i++)
    {
      if(i == (int)Popup.COIN_USE_HISTORY)
      {
        PopupList[i].Close(new Action(CoinUseHistoryEndCallback));
      }
      else
      {
        PopupList[i].Close();
      }
    }
    Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
  }

}
