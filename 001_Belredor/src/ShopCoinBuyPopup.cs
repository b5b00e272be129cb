/*
 * Shows at most one popup of the coin shop at a time and swaps the dark backgrounds to match. Each
 * popup is picked by its enum value, used as an index into PopupList. Start points the three help
 * web views at pages under the app domain.
 */
using UnityEngine;

public class ShopCoinBuyPopup : MonoBehaviour {

    /// <summary>
    /// Each value is an index into PopupList, so the inspector order must match. END means no popup
    /// is open.
    /// </summary>
    public enum Popup {
        AGE_CONFIRMATION = 0,
        AGE_INPUT = 1,
        AGE_INPUT_CONFIRMATION = 2,
        AGE_INPUT_ERROR = 3,
        PARENTAL_CONSENT = 4,
        PARENTAL_PERMISSION = 5,
        TERMS_SERVICE = 6,
        UPPER_LIMIT = 7,
        EXCHANGE_LAW = 8,
        SETTLEMENT = 9,
        END = 10, 
    }
    /// <summary>
    /// ShopCoinBuyTop reads this to decide what the back key does.
    /// </summary>
    public Popup nowPopup = Popup.END;

    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;

    // ------------------------------------------------------------------------
  
    [SerializeField]
    private GameObject ItemListDarkBG;
    [SerializeField]
    private GameObject PopupDarkBG;

    [SerializeField]
    private Gui.WebViewParts ExchangeLawWebView;
    [SerializeField]
    private Gui.WebViewParts SettlementWebView;
    [SerializeField]
    private Gui.WebViewParts TermsServiceWebView;

    [SerializeField]
    private GameObject[] PopupList = new GameObject[]{};

    // ------------------------------------------------------------------------

	private void Start () {

        // Each URL is the configured app domain followed by a fixed help path.
        ExchangeLawWebView.url      = Torteza.AppConfig.GetAppDomain() + "/help/specific-trade/";
        SettlementWebView.url       = Torteza.AppConfig.GetAppDomain() + "/help/fund-settlement/";
        TermsServiceWebView.url     = Torteza.AppConfig.GetAppDomain() + "/help/rule/";
    }

    // ------------------------------------------------------------------------
    
    public void ChangePopup(Popup selectPopup) {

        nowPopup = selectPopup;

        // END restores the item-list backdrop and hides every popup. Any other value swaps to the
        // popup backdrop and activates only the entry at that index.
        if (selectPopup == Popup.END) {
            ItemListDarkBG.SetActive(true);
            PopupDarkBG.SetActive(false);
            for (int i = 0; i < PopupList.Length; i++) {
                PopupList[i].SetActive(false);
            }
        } else {
            ItemListDarkBG.SetActive(false);
            PopupDarkBG.SetActive(true);
            for (int i = 0; i < PopupList.Length; i++) {
                if (i == (int)selectPopup) {
                    PopupList[i].SetActive(true);
                } else {
                    PopupList[i].SetActive(false);
                }
            }
        }

    }

    // ------------------------------------------------------------------------

    public void CloseButton() {

        ChangePopup(Popup.END);

    }
	
    // ------------------------------------------------------------------------

    public void CloseTermsServiceButton() {

        // The terms popup returns to parental consent instead of closing everything.
        ChangePopup(Popup.PARENTAL_CONSENT);

    }

}
