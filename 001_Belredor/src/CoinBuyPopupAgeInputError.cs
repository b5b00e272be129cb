/*
 * OK button handler that returns the coin purchase popup to age input.
 */
using UnityEngine;

public class CoinBuyPopupAgeInputError : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;

    public void OnBtnOK()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.AGE_INPUT);
    }
}
