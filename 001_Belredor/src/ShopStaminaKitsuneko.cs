/*
 * Shows the free-play count from the stamina recovery's StaData; Yes asks the stamina recovery to
 * run its recovery request.
 */
using UnityEngine;

public class ShopStaminaKitsuneko : MonoBehaviour{

  [SerializeField]
  private ShopStaminaRecovery StaminaRecovery;
  [SerializeField]
  private UILabel KitsunekoCountLabel;
  
  public void Init()
  {
    KitsunekoCountLabel.text = StaminaRecovery.StaData.freePlayCnt.ToString();
  }

  public void OnBtnYes()
  {
    StaminaRecovery.StaminaRecoveryAccess();
  }
}
