/*
 * Fills the detail popup for one notice chosen from either the full list or the highlighted list,
 * and loads that notice's page into a web view. SelectEvent sets the icon, title, date and the New
 * marker, then only stores the URL and raises a flag. Update sends the URL once the web view has
 * started: the first time through LoadURL, and later by setting its url.
 */
using UnityEngine;

public class LobbyNoticeDetailPopup : MonoBehaviour {
	public LobbyNotice Notice;

	public UISprite EventIcon;
	public UILabel Detail;
	public UILabel Date;
	public GameObject NewIcon;

	#region Webview
	[SerializeField]
	private Gui.WebViewParts InformationWebView;
	/// <summary>
	/// Raised by SelectEvent and lowered by Update once the pending URL has been handed to the web
	/// view.
	/// </summary>
	private bool InformationWebViewFlag = false;
	private string webViewURL = string.Empty;
	/// <summary>
	/// True until the first URL is sent, which decides between LoadURL and assigning url.
	/// </summary>
	private bool InformationWebViewFastFlag = true;

	#endregion


	/// <summary>
	/// With highlightFlag false, selectNumber indexes ListEvent; with true, it indexes FutureEvent.
	/// A type that matches none of the six strings leaves the previous icon in place.
	/// </summary>
	public void SelectEvent( int selectNumber , bool highlightFlag = false ){
	
		if(!highlightFlag)
		{
			//アイコン
			if(Notice.ListEvent[selectNumber].type == "important"){
				EventIcon.spriteName = "IconJuyo";
			}else if(Notice.ListEvent[selectNumber].type == "info"){
				EventIcon.spriteName = "IconInformation";
			}else if(Notice.ListEvent[selectNumber].type == "notice"){
				EventIcon.spriteName = "IconYokoku";
			}else if(Notice.ListEvent[selectNumber].type == "campaign"){
				EventIcon.spriteName = "IconCampaign";
			}else if(Notice.ListEvent[selectNumber].type == "event"){
				EventIcon.spriteName = "IconEvent";
			}else if(Notice.ListEvent[selectNumber].type == "gacha"){
				EventIcon.spriteName = "IconGasya";
			}
			//タイトル
			Detail.text = Notice.ListEvent[selectNumber].title;
			//日付
			Date.text = Notice.ListEvent[selectNumber].openedAt;
			//new
			if(Notice.ListEvent[selectNumber].newIcon == 0){
				NewIcon.SetActive(false);
			}else{
				NewIcon.SetActive(true);
			}

			//ページロード開始
			webViewURL = Torteza.AppConfig.GetAppDomain()+"/"+Notice.ListEvent[selectNumber].link;
			InformationWebViewFlag=true;
			// Removes the UITexture component from the web view's object.
			Destroy(InformationWebView.gameObject.GetComponent<UITexture>());
		}
		else
		{
			//アイコン
			if(Notice.FutureEvent[selectNumber].type == "important"){
				EventIcon.spriteName = "IconJuyo";
			}else if(Notice.FutureEvent[selectNumber].type == "info"){
				EventIcon.spriteName = "IconInformation";
			}else if(Notice.FutureEvent[selectNumber].type == "notice"){
				EventIcon.spriteName = "IconYokoku";
			}else if(Notice.FutureEvent[selectNumber].type == "campaign"){
				EventIcon.spriteName = "IconCampaign";
			}else if(Notice.FutureEvent[selectNumber].type == "event"){
				EventIcon.spriteName = "IconEvent";
			}else if(Notice.FutureEvent[selectNumber].type == "gacha"){
				EventIcon.spriteName = "IconGasya";
			}
			//タイトル
			Detail.text = Notice.FutureEvent[selectNumber].title;
			//日付
			Date.text = Notice.FutureEvent[selectNumber].openedAt;
			//new
			if(Notice.FutureEvent[selectNumber].newIcon == 0){
				NewIcon.SetActive(false);
			}else{
				NewIcon.SetActive(true);
			}
			
			//ページロード開始
			webViewURL = Torteza.AppConfig.GetAppDomain()+"/"+Notice.FutureEvent[selectNumber].link;
			InformationWebViewFlag=true;
			
			Destroy(InformationWebView.gameObject.GetComponent<UITexture>());

		}

	}

	
	
	/// <summary>
	/// Waits until the popup is active and the web view reports it has started, so a URL chosen
	/// earlier is held back until then.
	/// </summary>
	void Update(){
		if(gameObject.activeSelf && InformationWebViewFlag && InformationWebView.isStarted){
			if(InformationWebViewFastFlag){
				InformationWebView.LoadURL(webViewURL);
				InformationWebViewFastFlag=false;
				InformationWebViewFlag=false;
			}
			else{
				InformationWebView.url = webViewURL;
				InformationWebViewFlag=false;
			}
		}
	}

	public Gui.WebViewParts getInfomationWebView()
	{
		return InformationWebView;
	}
}
