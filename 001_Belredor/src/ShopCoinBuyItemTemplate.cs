/*
 * Fills one product row from the shared item list by its index. When the row's buy button is
 * pressed, it hands that index and product ID to ShopCoinBuyTop and starts the
 * purchase-eligibility check.
 */
using UnityEngine;

public class ShopCoinBuyItemTemplate : MonoBehaviour {

    private int myItemNubmer;
    private string myProductID = string.Empty;

    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;

    [SerializeField]
    private UITexture Ison;

    [SerializeField]
    private UILabel Name;
    [SerializeField]
    private UILabel Number;
    [SerializeField]
    private UILabel Money;

    // ------------------------------------------------------------------------

    public void Init(int ItemNumber) {

        myItemNubmer = ItemNumber;

        
        // The index must be valid in BuyItem.ItemList, which ShopCoinBuyItemList guarantees by
        // passing its loop counter. The count label appends "個" to addPointTotal, so 300 shows as
        // "300個".
        myProductID = CoinBuyTop.BuyItem.ItemList[myItemNubmer].productID;
        Name.text = CoinBuyTop.BuyItem.ItemList[myItemNubmer].productName;
        Money.text = CoinBuyTop.BuyItem.ItemList[myItemNubmer].productPrice;
        Number.text = CoinBuyTop.BuyItem.ItemList[myItemNubmer].addPointTotal.ToString() + "個";

    }

    // ------------------------------------------------------------------------

    public void OnBuyButton() {

        // Both values must be set before CoinBuyInfoAccess, because the eligibility response reads
        // them to check the price limit and to start the purchase.
        CoinBuyTop.selectItemNubmer = myItemNubmer;
        CoinBuyTop.selectItemProductID = myProductID;

        CoinBuyTop.CoinBuyInfoAccess();

    }

}
