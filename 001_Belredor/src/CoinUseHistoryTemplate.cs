/*
 * Fills one history row, copying the entry's day, time, product name and points into its labels;
 * the price is not displayed.
 */
using UnityEngine;

public class CoinUseHistoryTemplate : MonoBehaviour{

  [SerializeField]
  private UILabel createdDay;
  [SerializeField]
  private UILabel createdTime;
  [SerializeField]
  private UILabel productName;
  [SerializeField]
  private UILabel addPoint;

  public void Init(CoinUseHistory.UseHistory Use)
  {
    createdDay.text = Use.createdDay;
    createdTime.text = Use.createdTime;
    productName.text = Use.productName;
    addPoint.text = Use.addPoint;
  }


}
