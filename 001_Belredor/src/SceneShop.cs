/*
 * Controls the shop scene. Start attaches the shared header and footer under the camera, sets
 * their panel depth, refreshes the header, plays music and hides the law popup. Each of the four
 * buttons instantiates its popup prefab under the camera only when no popup instance exists, so at
 * most one is open, while nowSelectPopup records the latest button either way. The back key goes
 * first to the header, then to the law popup, then to the selected popup's own handler, and
 * finally falls back to a fade to the Lobby scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class SceneShop : NativeBaseScene {

  [SerializeField]
  private GameObject ParentCamera;

  [SerializeField]
  private GameObject CoinBuyTop;
  /// <summary>
  /// These instance fields compare equal to null once their object is destroyed, which lets the
  /// button guards open a popup again.
  /// </summary>
  private GameObject instanceCoinBuyTop;

  [SerializeField]
  private GameObject StaminaRecovery;
  private GameObject instanceStaminaRecovery;

  [SerializeField]
  private GameObject PossessionExtension;
  private GameObject instancePossessionExtension;

  [SerializeField]
  private GameObject CoinUseHistory;
  private GameObject instanceCoinUseHistory;

  [SerializeField]
  private GameObject exchangeLawPopup;

  /// <summary>
  /// Set even when the guard refuses to open a popup, and not reset when a popup closes.
  /// </summary>
  private Popup nowSelectPopup = Popup.END;

  public enum Popup
  {
    COIN_BUY,
    STAMINA,
    EXPANSION,
    COIN_HISTORY,
    END,
  }

  private void Start()
  {
    AttachHeaderObject(ParentCamera.transform);
    AttachFooterObject(ParentCamera.transform);
    Header.GetInstance().SetPanelDepth(7);
    Header.GetInstance().AccessHeader(true);
    Footer.GetInstance().SetPanelDepth(7);
    Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);

    exchangeLawPopup.SetActive(false);
  }

  public void OnCoinBuyButton()
  {
    nowSelectPopup = Popup.COIN_BUY;
    // Refused while any of the four popups still exists.
    if(instanceCoinBuyTop == null
    && instanceStaminaRecovery == null
    && instancePossessionExtension == null
    && instanceCoinUseHistory == null)
    {
      instanceCoinBuyTop = GameObject.Instantiate(CoinBuyTop) as GameObject;
      instanceCoinBuyTop.transform.SetParent(ParentCamera.transform, false);
    }
  }

  public void CoinBuyTopOpen()
  {
    StartCoroutine(CoinBuyTopOpenCoroutine());
  }

  /// <summary>
  /// The one-frame wait lets an object destroyed in the same frame, such as the expansion popup
  /// closed right after this call, compare as null, so the guard in OnCoinBuyButton passes.
  /// </summary>
  private IEnumerator CoinBuyTopOpenCoroutine()
  {
    yield return null;
    
    OnCoinBuyButton();
  }

  public void OnCoinStaminaRecoveryButton()
  {
    nowSelectPopup = Popup.STAMINA;
    if(instanceCoinBuyTop == null
    && instanceStaminaRecovery == null
    && instancePossessionExtension == null
    && instanceCoinUseHistory == null)
    {
      instanceStaminaRecovery = GameObject.Instantiate(StaminaRecovery) as GameObject;
      instanceStaminaRecovery.transform.SetParent(ParentCamera.transform, false);
    }
  }

  public void OnExtensionButton()
  {
    nowSelectPopup = Popup.EXPANSION;
    if(instanceCoinBuyTop == null
    && instanceStaminaRecovery == null
    && instancePossessionExtension == null
    && instanceCoinUseHistory == null)
    {
      instancePossessionExtension = GameObject.Instantiate(PossessionExtension) as GameObject;
      instancePossessionExtension.transform.SetParent(ParentCamera.transform, false);
    }
  }

  public void OnCoinHistoryButton()
  {
    nowSelectPopup = Popup.COIN_HISTORY;
    if(instanceCoinBuyTop == null
    && instanceStaminaRecovery == null
    && instancePossessionExtension == null
    && instanceCoinUseHistory == null)
    {
      instanceCoinUseHistory = GameObject.Instantiate(CoinUseHistory) as GameObject;
      instanceCoinUseHistory.transform.SetParent(ParentCamera.transform, false);
    }
  }

  public void OnBackButton()
  {
    // Any running fade is ended before the blackout starts; the scene change runs as the fade's
    // completion callback.
    GameManager.EndFade();
    GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15F, ChangeScene);
  }

  private void ChangeScene()
  {
    GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5F, 0.0F, true);
  }

  public void OnOpenLawPopup()
  {
    exchangeLawPopup.SetActive(true);
    var script = exchangeLawPopup.GetComponent<ShopExchangeLawPopup>();
    if(script != null)
    {
      script.Boot();
      // The close callback is reassigned on every open and only hides the popup object.
      script.callbackClose = () => {
        exchangeLawPopup.SetActive(false);
      };
    }
  }

  public override void OnBackKey()
  {
    // A true result from OnBackKeyHeader means the header used the key, so nothing else reacts.
    if(!OnBackKeyHeader())
    {
      if(exchangeLawPopup.activeSelf)
      {
        exchangeLawPopup.SetActive(false);
        return;
      }
      switch(nowSelectPopup)
      {
        case Popup.COIN_BUY:
        {
          // A destroyed instance converts to false, so the back key then leaves the shop.
          if(instanceCoinBuyTop)
          {
            instanceCoinBuyTop.GetComponent<ShopCoinBuyTop>().OnBackKey();
          }
          else
          {
			OnBackButton();
          }
          break;
        }
        case Popup.STAMINA:
        {
          if(instanceStaminaRecovery)
          {
            instanceStaminaRecovery.GetComponent<ShopStaminaRecovery>().OnBackKey();
          }
          else
          {
			OnBackButton();
          }
          break;
        }
        case Popup.EXPANSION:
        {
          if(instancePossessionExtension)
          {
            instancePossessionExtension.GetComponent<PossessionExpansion>().OnBackKey();
          }
          else
          {
			OnBackButton();
          }
          break;
        }
        case Popup.COIN_HISTORY:
        {
          if(instanceCoinUseHistory)
          {
            instanceCoinUseHistory.GetComponent<CoinUseHistory>().OnBackKey();
          }
          else
          {
			OnBackButton();
          }
          break;
        }
        // Reached while nowSelectPopup is still END, before any popup button has been pressed.
        default:
        {
          Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
          OnBackButton();
          break;
        }
      }
    }
  }

}
