/*
 * Debug scene for testing in-app purchase and restore through PurchaseManager. A purchase uses the
 * text of the clicked label as the item identifier, and each callback maps the returned result to
 * one status line. Every message replaces the previous one in logLabel.
 */
using UnityEngine;


using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Web;

using Belredor.Gui;
using Belredor.Data;


public class SceneDebugPurchase : NativeBaseScene
{
    public UILabel logLabel;

    /// <summary>
    /// Overwrites the text rather than appending to it, and does nothing without a label.
    /// </summary>
    public void Log(string text)
    {
        if (logLabel != null)
        {
            logLabel.text = text;
        }
    }

    public void OnBackMenu()
    {
        GameManager.ChangeScene(GameManager.Scene.DebugMenu, GameManager.Fade.None, 0.5f, 0.0f);
    }

    public void OnStartPurchase(GameObject gameObj)
    {
        // The clicked object must carry a UILabel, whose text is sent unchanged as the item to
        // buy; an object without a label starts nothing.
        UILabel label = gameObj.GetComponent<UILabel>();
        if (label != null)
        {
            Log("purchase start:" + label.text);
            PurchaseManager.GetInstance().RequestPurchaseItemFromUnity(label.text, OnEndPurchase);
        }
    }

    public void OnEndPurchase(PurchaseManager.Result result)
    {
        // Only the four listed results produce a message; any other value leaves the log as it
        // was.
        switch (result)
        {
            case PurchaseManager.Result.None:
                {
                    Log("purchase end: item none");
                    break;
                }

            case PurchaseManager.Result.Success:
                {
                    Log("purchase end: success");
                    break;
                }
                
            case PurchaseManager.Result.Failed:
                {
                    Log("purchase end: failed");
                    break;
                }

            case PurchaseManager.Result.Cancel:
                {
                    Log("purchase end: cancel");
                    break;
                }
        }
    }

    public void OnStartRestore()
    {
        Log("purchase restore execute");
        // Restore reports back through OnEndRestore, which mirrors OnEndPurchase with restore
        // wording.
        PurchaseManager.GetInstance().RequestStore(OnEndRestore);   
    }

    public void OnEndRestore(PurchaseManager.Result result)
    {
        switch (result)
        {
            case PurchaseManager.Result.None:
                {
                    Log("restore end: item none");
                    break;
                }

            case PurchaseManager.Result.Success:
                {
                    Log("restore end: success");
                    break;
                }

            case PurchaseManager.Result.Failed:
                {
                    Log("restore end: failed");
                    break;
                }

            case PurchaseManager.Result.Cancel:
                {
                    Log("restore end: cancel");
                    break;
                }
        }   
    }
}
