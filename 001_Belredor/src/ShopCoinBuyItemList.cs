/*
 * Builds one scrollable row per product in the list held by ShopCoinBuyTop. Each row is a clone of
 * a template object, placed at a fixed vertical step and filled by its own index. The method also
 * decides whether the list needs scrolling at all.
 */
using UnityEngine;
using System;

public class ShopCoinBuyItemList : MonoBehaviour {

    /// <summary>
    /// If there are fewer rows than this, the list is shown without scrolling.
    /// </summary>
    const int ItemListScrollViewCount = 6;
    [SerializeField]
    private ShopCoinBuyTop CoinBuyTop;
    [SerializeField]
    private UIScrollView ScrollView;
    [SerializeField]
    private UIScrollBar ScrollBar;
    [SerializeField]
    private GameObject ScrollBarGuard;
    [SerializeField]
    private GameObject ItemTemplate;

    /// <summary>
    /// Local position of the first row; each later row sits buyItemSpaceY lower.
    /// </summary>
    private Vector3 BuyItemStartPosition = new Vector3(-184.0f, 12.0f, 0.0f);
    private float buyItemSpaceY = 114.0f;

    // ------------------------------------------------------------------------
	
    public void Init() {

        for (int i = 0; i < CoinBuyTop.BuyItem.ItemList.Count; ++i) {

            GameObject objItem = Instantiate(ItemTemplate);
            objItem.SetActive(true);
            objItem.transform.SetParent(ScrollView.transform, false);
            // For index 2 the row lands at y = 12 - 114 * 2 = -216, with x and z unchanged.
            // Passing false to SetParent keeps these local values rather than world ones.
            objItem.transform.localPosition = new Vector3(BuyItemStartPosition.x, BuyItemStartPosition.y - buyItemSpaceY * i, BuyItemStartPosition.z);

            ShopCoinBuyItemTemplate buyItem = objItem.GetComponent<ShopCoinBuyItemTemplate>();
            buyItem.Init(i);

        }

        // The template is hidden only after every clone exists. Calling Init again would add a
        // second set of rows.
        ItemTemplate.SetActive(false);

        // With 5 items the scroll view and bar are disabled, the bar is parked at 0.5 and a guard
        // object is shown. With 6 or more items scrolling is on and the bar starts at 0.0.
        if (CoinBuyTop.BuyItem.ItemList.Count < ItemListScrollViewCount) {
            ScrollView.enabled = false;
            ScrollBar.enabled = false;
            ScrollBar.value = 0.5f;
            ScrollBarGuard.SetActive(true);
        } else {
            ScrollView.enabled = true;
            ScrollBar.enabled = true;
            ScrollBar.value = 0.0f;
            ScrollBarGuard.SetActive(false);
        }
    }
}
