/*
 * OK button handler that closes this popup by switching it to END.
 */
using UnityEngine;

public class CoinBuyPopupUpperLimit : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;

    public void OnBtnOK()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
    }
}
