/*
 * OK button handler that switches the coin purchase popup to age input.
 */
using UnityEngine;

public class CoinBuyPopupAgeConfirmation : MonoBehaviour
{
    [SerializeField]
    ShopCoinBuyPopup CoinBuyPopup;

    public void OnBtnOK()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
    }
}
