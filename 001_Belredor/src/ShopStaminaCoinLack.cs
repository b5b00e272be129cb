/*
 * Yes checks whether a scene named Shop is loaded; if not, it ends any fade and fades to black,
 * loading Shop when the fade finishes, and otherwise it calls ToShop on the stamina recovery. The
 * stamina recovery is then closed in both cases.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ShopStaminaCoinLack : MonoBehaviour{

  [SerializeField]
  private ShopStaminaRecovery StaminaRecovery;
  private const string SHOP = "Shop";

  public void OnBtnYes()
  {
    bool shopFlag = false;
    for(int i = 0; i < SceneManager.sceneCount; ++i)
    {
      if(SceneManager.GetSceneAt(i).name == SHOP)
      {
        shopFlag = true;
      }
    }

    if(!shopFlag)
    {
      GameManager.EndFade();
      GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15F, OnSceneChengeStamp);
    }
    else
    {
      StaminaRecovery.ToShop();
    }
    StaminaRecovery.OnCloseButton();
  }

  private void OnSceneChengeStamp()
  {
    GameManager.ChangeScene(GameManager.Scene.Shop, GameManager.Fade.None, 0.5F, 0.0F, true);
  }
}
