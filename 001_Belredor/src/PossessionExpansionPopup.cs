/*
 * Fills the confirmation labels with before and after values from the parent's ExpData. The
 * equipment count stays the same, the maximum grows by itemCnt and coins drop by chargeCnt,
 * floored at zero. Yes starts the purchase through AccessCompletion.
 */
using UnityEngine;

public class PossessionExpansionPopup : MonoBehaviour{

  [SerializeField]
  private PossessionExpansion Expansion;
  [SerializeField]
  private UILabel nowEquipmentBeforeLabel;
  [SerializeField]
  private UILabel nowEquipmentAfterLabel;
  [SerializeField]
  private UILabel MaxEquipmentBeforeLabel;
  [SerializeField]
  private UILabel MaxEquipmentAfterLabel;
  [SerializeField]
  private UILabel BeforeUserCoin;
  [SerializeField]
  private UILabel AfterUserCoin;

  public void Init()
  {
    nowEquipmentBeforeLabel.text = Expansion.ExpData.equipmentCnt.ToString();
    MaxEquipmentBeforeLabel.text = Expansion.ExpData.maxEquipmentCnt.ToString();
    nowEquipmentAfterLabel.text = Expansion.ExpData.equipmentCnt.ToString();
    MaxEquipmentAfterLabel.text = (Expansion.ExpData.maxEquipmentCnt + Expansion.ExpData.itemCnt).ToString();
    BeforeUserCoin.text = Expansion.ExpData.userCnt.ToString();
    // Example: 30 coins against a charge of 50 gives -20 and shows "0"; exactly 50 against 50 also
    // shows "0".
    if(0 < Expansion.ExpData.userCnt - Expansion.ExpData.chargeCnt)
    {
      AfterUserCoin.text = (Expansion.ExpData.userCnt - Expansion.ExpData.chargeCnt).ToString();
    }
    else
    {
      AfterUserCoin.text = "0";
    }
  }

  public void OnBtnYes()
  {
    Expansion.AccessCompletion();
  }
}
