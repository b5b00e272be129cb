/*
 * Yes sends the player to buy coins: when a scene named Shop is loaded, it asks SceneShop on the
 * "SceneRoot" object to open coin buying, and otherwise it fades to black and loads the Shop
 * scene. The expansion object is then destroyed in both cases; No returns to the popup page.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PossessionExpansionCoinLack : MonoBehaviour{

  [SerializeField]
  private PossessionExpansion Expansion;
  private const string SHOP_NAME = "Shop";

  public void OnBtnYes()
  {
    bool IsShop = false;
    for(int i = 0; i < SceneManager.sceneCount; ++i)
    {
      if(SceneManager.GetSceneAt(i).name == SHOP_NAME)
      {
        IsShop = true;
      }
    }

    if(IsShop)
    {
      GameObject obj = GameObject.Find("SceneRoot");
      if(obj)
      {
        obj.GetComponent<SceneShop>().CoinBuyTopOpen();
      }
    }
    else
    {
      GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15F,
      delegate {
        GameManager.ChangeScene(GameManager.Scene.Shop, GameManager.Fade.None, 0.5F, 0.0F, true);
      });
    }

    Expansion.OnCloseButton();
  }

  public void OnBtnNo()
  {
    Expansion.ChangePage(PossessionExpansion.Page.EXPANSION_POPUP);
  }
}
