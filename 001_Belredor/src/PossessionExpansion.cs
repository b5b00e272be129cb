/*
 * Runs a flow for expanding possession capacity across four pages. Start calls AccessExpansion,
 * which fetches the confirmation figures into ExpData, fills PossessionExpansionPopup and shows
 * it. AccessCompletion sends the purchase; on a result of 1 it stores the reward in ComData,
 * deducts the cost from the header coins (free coins first) and shows the completion page, and
 * otherwise it maps the error code to a page. Each request runs two coroutines side by side: one
 * waits for login and starts the call, the other waits for IsDone and parses. The loading
 * indicator opens before the request and closes when parsing ends.
 */
using UnityEngine;
using System.Collections;
using Torteza.Net;
using MiniJSON;

public class PossessionExpansion : MonoBehaviour{

  [SerializeField]
  private PossessionExpansionPopup ExpansionPopup;
  /// <summary>
  /// Filled by the confirmation response; PossessionExpansionPopup.Init and the coin deduction
  /// after purchase both read it.
  /// </summary>
  public ExpansionData ExpData = new ExpansionData();
  private ApiConnect ApiConnectExpansion = new ApiConnect();
  public CompletionData ComData = new CompletionData();
  private ApiConnect ApiConnectCompletion = new ApiConnect();
  /// <summary>
  /// Order must follow the Page enum, because ChangePage activates the entry whose index equals the
  /// Page value.
  /// </summary>
  [SerializeField]
  private GameObject[] PageList = new GameObject[0];
  /// <summary>
  /// Remains END until the first ChangePage, and OnBackKey ignores END.
  /// </summary>
  [SerializeField]
  private Page nowPage = Page.END;

  public enum Page
  {
    EXPANSION_POPUP,
    EXPANSION_COMPLETION,
    EXPANSION_COIN_LACK,
    EXPANSION_IMPOSSIBLE,
    END
  }

  public class ExpansionData
  {
    public int enableBuy;
    public int chargeCnt;
    public int itemCnt;
    public int equipmentCnt;
    public int maxEquipmentCnt;
    public int userCnt;
  }

  public class CompletionData
  {
    public int result;
    public int itemID;
    public int itemType;
    public int cnt;
    public string errMsg;
    public int errType;
    public int errorCode;
  }

  public void AccessExpansion()
  {
    GameManager.OpenIndicator();

    // A fresh connection is needed because the IsDone coroutine polls this field and would finish
    // at once on a used one.
    ApiConnectExpansion = new ApiConnect();
    StartCoroutine(ApiAccessExpansion());
  }

  private IEnumerator ApiAccessExpansion()
  {
    // After one frame both coroutines start on the same connection; the IsDone poll simply waits
    // while the login coroutine is still waiting.
    yield return null;

    StartCoroutine(ApiAccessExpansionLogin());
    StartCoroutine(ApiAccessExpansionIsDone());
  }
  
  private IEnumerator ApiAccessExpansionLogin()
  {
    while(!Account.Controller.IsLogon())
    {
      yield return null;
    }
       
    ApiConnectExpansion.Init(Web.ApiUrl.API_ID.SHOP_EXPANSION_CONFIRM, true);
    ApiConnectExpansion.Start(true, true);
  }

  private IEnumerator ApiAccessExpansionIsDone()
  {
    while(!ApiConnectExpansion.IsDone)
    {
      yield return null;
    }

    int status = ApiConnectExpansion.State;
    // Any other state skips parsing and changes no page, but the indicator still closes.
    if(status  == 3)
    {
      string jsonStr = ApiConnectExpansion.ResponseJson;
      IDictionary json = (Json.Deserialize(jsonStr) as IDictionary);

      // Any missing key defaults to 0.
      ExpData.enableBuy = Torteza.JsonAccessor.TryGetValueJ<int>(json, "enable_buy", 0);
      ExpData.chargeCnt = Torteza.JsonAccessor.TryGetValueJ<int>(json, "charge_cnt", 0);
      ExpData.itemCnt = Torteza.JsonAccessor.TryGetValueJ<int>(json, "item_cnt", 0);
      ExpData.equipmentCnt = Torteza.JsonAccessor.TryGetValueJ<int>(json, "equipment_cnt", 0);
      ExpData.maxEquipmentCnt = Torteza.JsonAccessor.TryGetValueJ<int>(json, "max_equipment_cnt", 0);
      ExpData.userCnt = Torteza.JsonAccessor.TryGetValueJ<int>(json, "user_cnt", 0);

      // Init runs before the page is shown, so the labels carry the newly fetched numbers.
      ExpansionPopup.Init();
      ChangePage(Page.EXPANSION_POPUP);
      
    }

    GameManager.CloseIndicator();
  }

  public void AccessCompletion()
  {
    GameManager.OpenIndicator();

    ApiConnectCompletion = new ApiConnect();
    StartCoroutine(ApiAccessCompletion());
  }

  private IEnumerator ApiAccessCompletion()
  {
    yield return null;

    StartCoroutine(ApiAccessCompletionLogin());
    StartCoroutine(ApiAccessCompletionIsDone());
  }
  
  private IEnumerator ApiAccessCompletionLogin()
  {
    while(!Account.Controller.IsLogon())
    {
      yield return null;
    }

    ApiConnectCompletion.Init(Web.ApiUrl.API_ID.SHOP_EXPANSION_BUY, true);
    ApiConnectCompletion.Start(true, true);
  }

  private IEnumerator ApiAccessCompletionIsDone()
  {
    while(!ApiConnectCompletion.IsDone)
    {
      yield return null;
    }

    int status = ApiConnectCompletion.State;
    // Parses whenever a response body exists, even when State is not 3, so error bodies reach the
    // error branch.
    if(status  == 3 || ApiConnectCompletion.ResponseJson != null)
    {
      string jsonStr = ApiConnectCompletion.ResponseJson;
      IDictionary json = (Json.Deserialize(jsonStr) as IDictionary);
      ComData.result = Torteza.JsonAccessor.TryGetValueJ<int>(json, "result", 0);
      if(ComData.result == 1)
      {
        IDictionary completion = json["extra_reward"] as IDictionary;
        // When extra_reward is not a dictionary, the reward fields keep their previous values.
        if(completion != null)
        {
          ComData.itemID = Torteza.JsonAccessor.TryGetValueJ<int>(completion, "item_id", 0);
          ComData.itemType = Torteza.JsonAccessor.TryGetValueJ<int>(completion, "item_type", 0);
          ComData.cnt = Torteza.JsonAccessor.TryGetValueJ<int>(completion, "cnt", 0);
        }

        // Example: with 30 free coins, 100 paid coins and a charge of 50, free is short, so the
        // coin total becomes 30 + 100 - 50 = 80 and free coins become 0.
        if(Header.GetInstance().GetFreeCoin() >= ExpData.chargeCnt)
        {
          Header.GetInstance().SetCalculaFreeCoin(-ExpData.chargeCnt);
        }
        else
        {
          int coin = Header.GetInstance().GetFreeCoin() + Header.GetInstance().GetCoin() - ExpData.chargeCnt;
          Header.GetInstance().SetCoin(coin);
          Header.GetInstance().SetFreeCoin(0);
        }
        ChangePage(Page.EXPANSION_COMPLETION);
      }
      else
      {
        ComData.errMsg = Torteza.JsonAccessor.TryGetValueJ<string>(json, "err_msg", "");
        ComData.errType = Torteza.JsonAccessor.TryGetValueJ<int>(json, "err_type", 0);
        ComData.errorCode = Torteza.JsonAccessor.TryGetValueJ<int>(json, "error_code", 0);
        ErrorPopup(ComData.errorCode);
      }
    }

    GameManager.CloseIndicator();
  }


  /// <summary>
  /// Code 1006 leads to the coin-lack page; every other code, including 0 when error_code is
  /// missing, leads to the impossible page.
  /// </summary>
  private void ErrorPopup(int errorNumber)
  {
    switch(errorNumber)
    {
      case 1006:
      {
        ChangePage(Page.EXPANSION_COIN_LACK);
        break;
      }
      default:
      {
        ChangePage(Page.EXPANSION_IMPOSSIBLE);
        break;
      }
    }
  }

  void Awake()
  {
    for(int i = 0; i < PageList.Length; ++i)
    {
      PageList[i].SetActive(false);
    }
  }

  void Start()
  {
    AccessExpansion();
  }

  /// <summary>
  /// Shows exactly the page at the matching index and hides the rest; a Page with no matching index
  /// leaves every page hidden.
  /// </summary>
  public void ChangePage(Page selectPage)
  {
    nowPage = selectPage;
    for(int i = 0; i < PageList.Length; ++i)
    {
      if(i == (int)selectPage)
      {
        PageList[i].SetActive(true);
      }
      else
      {
        PageList[i].SetActive(false);
      }
    }
  }

  public void OnCloseButton()
  {
    GameObject.Destroy(this.gameObject);
  }

  /// <summary>
  /// From the completion page it fetches the confirmation again, as the completion page's Yes does;
  /// from either error page it returns to the popup page.
  /// </summary>
  internal void OnBackKey()
  {
    switch(nowPage)
    {
      case Page.EXPANSION_POPUP:
      {
        OnCloseButton();
        break;
      }
      case Page.EXPANSION_COMPLETION:
      {
        AccessExpansion();
        break;
      }
      case Page.EXPANSION_COIN_LACK:
      {
        ChangePage(Page.EXPANSION_POPUP);
        break;
      }
      case Page.EXPANSION_IMPOSSIBLE:
      {
        ChangePage(Page.EXPANSION_POPUP);
        break;
      }
    }
  }
}
