/*
 * Boot points the web view at the app domain plus a fixed help path. OnCloseButton invokes the
 * close callback assigned by the opener, and does nothing when none is assigned.
 */
using System;
using UnityEngine;

public class ShopExchangeLawPopup : MonoBehaviour
{
  [SerializeField]
  private Gui.WebViewParts webView;

  [HideInInspector]
  public Action callbackClose;

  public void Boot()
  {
    if(webView != null)
    {
      webView.url = Torteza.AppConfig.GetAppDomain() + "/help/specific-trade/";
    }
  }

  public void OnCloseButton()
  {
    if(callbackClose != null)
    {
      callbackClose();
    }
  }
}
