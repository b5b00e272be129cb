/*
 * Boot points the web view at the help path under the app domain, and the close button relays to
 * an optional callback.
 */
using UnityEngine;

public class GashaPopupFCC : MonoBehaviour
{
	[SerializeField]
	private Gui.WebViewParts webView;

	[HideInInspector]
	public System.Action callbackClose;

	public void Boot()
	{
		if (webView != null)
		{
			webView.url = Torteza.AppConfig.GetAppDomain() + "/help/specific-trade/";
		}
	}

	public void OnCloseButton()
	{
		if (callbackClose != null)
		{
			callbackClose();
		}
	}
}
