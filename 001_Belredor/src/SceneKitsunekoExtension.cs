/*
 * Builds the list of bonus-extension items from the scene's shop list and handles a tap on one of
 * them. A tap can open one of three popups: not enough coins (with a path to the shop), a refusal
 * when the extension would go past a cap, or a purchase confirmation that hands the item to
 * SceneKitsuneko.ExecuteExtension. Boot only adds items, so redraws go through Reboot, which
 * removes the old items first.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza.Net;

// 期間延長
public class SceneKitsunekoExtension : MonoBehaviour
{
    const int HOUR_TO_SECOND = 3600;
    /// <summary>
    /// The cap in seconds on remaining bonus time after an extension.
    /// </summary>
    const int MAXIMAM_REMAIN_SECOND = 7776000;
    /// <summary>
    /// Per-item height; for example, 3 shop entries give a widget height of 330.
    /// </summary>
    const int WIDGET_HEIGHT_BASE = 110;
    private SceneKitsuneko sceneKitsuneko = null;

    [SerializeField]
    private UILabel magatamaCountLabel = null;

    [SerializeField, Header("商品スクロール")]
    private UITable table = null;
    [SerializeField]
    private GameObject shopItemObject = null;
    [SerializeField]
    private UIWidget widget = null;

    /// <summary>
    /// Tracks the spawned items so Reboot can remove them; Boot alone would duplicate the list.
    /// </summary>
    List<GameObject> shopObjectList = new List<GameObject>();

    public void Boot(SceneKitsuneko _scene)
    {
        sceneKitsuneko = _scene;

        magatamaCountLabel.text = Header.GetInstance().GetTotalCoin().ToString();

        for (int i = 0; i < sceneKitsuneko.ShopCoinBuyItemList.Count; i++)
        {
            GameObject obj = NGUITools.AddChild(table.gameObject, shopItemObject);
            obj.transform.localPosition = Vector3.zero;
            // Replaces the clone suffix with the index; for example, "Item(Clone)" becomes
            // "Item0".
            obj.name = obj.name.Replace("(Clone)", i.ToString());

            var com = obj.GetComponent<BonusExtensionItem>();
            if(com != null){
                com.Boot(sceneKitsuneko.ShopCoinBuyItemList[i], DecideExtension);
            }

            shopObjectList.Add(obj);
        }

        table.Reposition();

        if (widget != null)
        {
            widget.height = WIDGET_HEIGHT_BASE * sceneKitsuneko.ShopCoinBuyItemList.Count;
        }
    }
    public void Reboot(SceneKitsuneko _scene)
    {
        foreach (var obj in shopObjectList)
        {
            // Items are detached before Destroy, which takes effect only at the end of the frame,
            // so Boot's table.Reposition lays out just the new items.
            obj.transform.parent = null;
            Destroy(obj);
        }
        shopObjectList.Clear();

        Boot(_scene);
    }
    private void DecideExtension(VipShopList shopData)
    {
        // Compares the total coin count, free plus paid, against the price.
        if (Header.GetInstance().GetTotalCoin() >= shopData.chargedCount)
        {
            // Example: 24 hours adds 86400 seconds, and with 7,700,000 seconds already remaining
            // the sum of 7,786,400 is over the cap, so the refusal popup is shown.
            if (shopData.addHour * HOUR_TO_SECOND + sceneKitsuneko.bonusRemainTime > MAXIMAM_REMAIN_SECOND)
            {
                var o = sceneKitsuneko.OpenPopup(SceneKitsuneko.PopupType.CannotExtension);
                if (o != null)
                {
                    var c = o.GetComponent<KitsunekoPopupOnlyButton>();
                    if (c != null)
                        c.callbackDecide = sceneKitsuneko.ClosePopup;
                }
            }
            else
            {
                var obj = sceneKitsuneko.OpenPopup(SceneKitsuneko.PopupType.ExtensionConfirm);
                if (obj != null)
                {
                    var com = obj.GetComponent<KitsunekoPopupConfirmBuyItem>();
                    if (com != null)
                    {
                        com.Boot(shopData);
                        com.callbackCancel = sceneKitsuneko.ClosePopup;
                        com.callbackDecide = sceneKitsuneko.ExecuteExtension;
                    }
                }
            }
        }
        else
        {
            var obj = sceneKitsuneko.OpenPopup(SceneKitsuneko.PopupType.MagatamaCountLess);
            if (obj != null)
            {
                var com = obj.GetComponent<KitsunekoPopupOnlyButton>();
                if (com != null)
                {
                    com.callbackCancel = sceneKitsuneko.ClosePopup;
                    // The shortage popup's decide button opens the shop; OpenShopDialog reboots
                    // this panel after the dialog closes.
                    com.callbackDecide = () =>
                    {
                        StartCoroutine(sceneKitsuneko.OpenShopDialog());
                    };
                }
            }
        }
    }
}
