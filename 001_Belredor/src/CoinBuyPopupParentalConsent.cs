/*
 * Handles the parental consent popup. The terms button opens the terms screen, No switches to the
 * parental permission popup, and Yes ends the popup and continues the purchase.
 */
using UnityEngine;

public class CoinBuyPopupParentalConsent : MonoBehaviour
{
    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;
    [SerializeField]
    private ShopCoinBuyPopup CoinBuyPopup;

    public void OnBtnTermsService()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.TERMS_SERVICE);
    }

    public void OnBtnNo()
    {
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.PARENTAL_PERMISSION);
    }

    public void OnBtnYes()
    {
        // Ends the popup first, then clears selectParentalConsentFlag before calling
        // CoinBuyInfoAccess.
        CoinBuyPopup.ChangePopup(ShopCoinBuyPopup.Popup.END);

        // 確認済みフラグにチェックを入れて未確認ダイアログを開く
        CoinBuyTop.selectParentalConsentFlag = false;
        CoinBuyTop.CoinBuyInfoAccess();
    }
}
