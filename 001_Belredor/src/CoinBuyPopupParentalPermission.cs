/*
 * OK button handler that ends the coin purchase popup sequence.
 */
using UnityEngine;

public class CoinBuyPopupParentalPermission : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;

    public void OnBtnOK()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);
    }
}
