/*
 * Fetches the lobby notice list from the server, builds two lists from it (every notice, and the
 * highlighted ones in highlight order), then opens a list popup and a detail popup on top of that
 * data. The fetch runs once the account is logged on. For each highlighted notice a banner object
 * is created and loaded. TipsLoad then copies the loaded textures into TipsImageList and sets
 * apiLoadFlag, which the list, scroll, image and dot components poll before they set themselves
 * up. A static close callback and a static dim flag are kept across instances and reset on every
 * close path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// ロビーのイベント・お知らせのポップアップ制御
/// </summary>
public class LobbyNotice : MonoBehaviour {

	/// <summary>
	/// One notice as parsed from the response; string fields default to "" and the int fields
	/// default to 0 when a key is missing.
	/// </summary>
	public class Event
	{
		public string type;   //イベント種別(important、info、notice、campaign、event、gacha)スプライト参照
		public string title;  //タイトル
		public string openedAt;  //期間
		public string closedAt;  //期間
		public string banner;  //バナー
		public string link;  //リンク先
		public int newIcon;  //Newアイコンの表示フラグ
		/// <summary>
		/// Notices with a value above 0 go into FutureEvent, ordered by ascending value; 0 keeps a
		/// notice out of the highlighted list.
		/// </summary>
		public int highlight;  //ハイライトの表示順(0は非表示)
	}
	
	public enum Popup {
		LIST_POPUP = 0,
		DETAIL_POPUP,
		END
	}

	
	/// <summary>
	/// Static, so it outlives a single popup instance; it is invoked and cleared when the popup
	/// closes or is destroyed.
	/// </summary>
	static System.Action LobbyNoticeCloseCallback = null;

	/// <summary>
	/// ロビー上中下ポップアップ保存変数
	/// </summary>
	public List<Event> ListEvent = new List<Event> ();
	/// <summary>
	/// Highlighted notices only, sorted by highlight; TipsImageList and the carousel indices line
	/// up with this list's indices.
	/// </summary>
	public List<Event> FutureEvent = new List<Event> ();
	
	#region インスペクタに表示
	[SerializeField]
	UISprite UiDark;
	[SerializeField]
	LobbyNoticeListPopup LobbyNoticeList;
	[SerializeField]
	LobbyNoticeDetailPopup LobbyNoticeDetail;
	/// <summary>
	/// ロビー上中下ポップアップ配列
	/// </summary>
	[SerializeField]
	OmModalDialog[] PopupList;
	[SerializeField]
	Popup nowSelectPopup;
	[SerializeField]
	GameObject TipsTemplate;
	#endregion

	#region インスペクタに非表示
	/// <summary>
	/// Set at the end of TipsLoad; the other components wait for it before they build their views.
	/// </summary>
	[HideInInspector]public bool apiLoadFlag;
	/// <summary>
	/// ロビー上イメージ保存変数
	/// </summary>
	[HideInInspector]public List<Texture> TipsImageList = new List<Texture>();
	#endregion

	/// <summary>
	/// Banner loader objects, one per FutureEvent entry at the same index; they are emptied once
	/// every texture has been read.
	/// </summary>
	List<GameObject> TipsTemplateList = new List<GameObject> ();


	/// <summary>
	/// Read in Awake to decide whether the dim background shows; each close path resets it to true.
	/// </summary>
	static bool UiDarkFlag= true;
	/// <summary>
	/// Keeps only the first callback that is set; later calls are ignored until a close path clears
	/// the field back to null.
	/// </summary>
	public static void SetLobbyNoticeCloseCallback(System.Action _LobbyNoticeCloseCallback){

		if (LobbyNoticeCloseCallback == null) {
			LobbyNoticeCloseCallback = _LobbyNoticeCloseCallback; 
		}
	}

	public static void SetUiDarkFlag(bool _UiDarkFlag){
		UiDarkFlag = _UiDarkFlag;
	}

	/// <summary>
	/// Starts with every popup hidden; ApiAccess opens the list popup only after the data has
	/// arrived.
	/// </summary>
	void Awake () {
		UiDark.enabled = UiDarkFlag;
		//イベント全てのポップアップの非表示
		for( int index=0; index < PopupList.Length; ++index ) {
			PopupList[index].gameObject.SetActive(false);
		}
	}

	public void Boot()
	{
		StartCoroutine(ApiAccess());
	}

	public void BootWithLink(string linkStr)
	{
		StartCoroutine(Co_BootWithLink(linkStr));
	}

	/// <summary>
	/// Waits for the full fetch, then jumps straight to the detail page of the notice whose link
	/// matches linkStr. If nothing matches, the list popup opened by ApiAccess stays as it is.
	/// </summary>
	IEnumerator Co_BootWithLink(string linkStr)
	{
		GameManager.OpenIndicator ();
		yield return StartCoroutine( ApiAccess() );

		Event openEvent =  ListEvent.Find(x => x.link.Equals(linkStr));
		if (openEvent != null) {
			foreach (Event eve in ListEvent) {
				if (eve == openEvent) {
					ClosePopup (Popup.LIST_POPUP);
					PopupList [0].gameObject.SetActive (false);
					OnDetailPopupOpen ();
					DetailPageSetupBanner (linkStr);
					break;
				}
			}
		}
		GameManager.CloseIndicator ();
	}

	/// <summary>
	/// The request is sent only after logon and is polled every frame until it is done. If it
	/// fails, both lists stay empty but the banner step and the list popup still run.
	/// </summary>
	IEnumerator ApiAccess()
	{
		//Api取得
		
		while (!Account.Controller.IsLogon()){
			yield return null;
		}

		Torteza.Net.ApiConnect ConnectApi = new Torteza.Net.ApiConnect();
		ConnectApi.Init(Web.ApiUrl.API_ID.NOTICE_INFO_GET, true);
		ConnectApi.AddPostParam("connect_app_id", Account.ConnectPlatform.GetConnectAppId().ToString());
		ConnectApi.AddPostParam("session_id", Account.Controller.SessionID);
		ConnectApi.Start(true,true);
		
		while (!ConnectApi.IsDone){
			yield return null;
		} 
		
		
		if (ConnectApi.State == Torteza.Net.ApiConnect.STATE_SUCCESS){
			List<Event>AddFutureEvent = new List<Event>();
			string jsonStr = ConnectApi.ResponseJson;
			IDictionary json = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);
			
			IDictionary infos = (IDictionary)json["info"];
			
			
			foreach(object key in infos.Keys) {
				string keyStr = key.ToString();
				
				IDictionary valueData = infos[keyStr] as IDictionary;
				
				if(valueData != null) {
					Event Even = new Event();
					Even.type = Torteza.JsonAccessor.TryGetValueJ(valueData,"type","");
					Even.title = Torteza.JsonAccessor.TryGetValueJ(valueData,"title","");
					Even.openedAt = Torteza.JsonAccessor.TryGetValueJ(valueData,"opened_at","");
					Even.closedAt = Torteza.JsonAccessor.TryGetValueJ(valueData,"closed_at","");
					Even.banner = Torteza.JsonAccessor.TryGetValueJ(valueData,"banner","");
					Even.link = Torteza.JsonAccessor.TryGetValueJ(valueData,"link","");
					Even.newIcon = Torteza.JsonAccessor.TryGetValueJ(valueData,"new",0);
					Even.highlight = Torteza.JsonAccessor.TryGetValueJ(valueData,"highlight",0);
					ListEvent.Add(Even);
					
					if(Even.highlight > 0) {
						AddFutureEvent.Add(Even);
					}
				}
			}
			
			// Passes over highlight values 0,1,2,… and appends the entries that match each value,
			// stopping once every entry has been moved. For highlights 3,1,3 on A,B,C: pass 1 adds
			// B, pass 3 adds A and C, giving B,A,C.
			int highlightValue = 0;
			while(AddFutureEvent.Count > FutureEvent.Count) {
				for (int i = 0; i < AddFutureEvent.Count; i++)
				{
					if (AddFutureEvent[i].highlight == highlightValue)
					{
						FutureEvent.Add(AddFutureEvent[i]);
					}
				}
				highlightValue++;
			}
		}
		
		
		//バナー取得
		for(int i = 0 ; i < FutureEvent.Count ; i++){
			
			// The clone is parented without keeping world position, and it is indexed by i so that
			// it matches FutureEvent[i].
			GameObject tmp = Instantiate(TipsTemplate) as GameObject;
			
			tmp.transform.SetParent(gameObject.transform , false);
			
			TipsTemplateList.Add(tmp);
			
			TipsTemplateList[i].GetComponent<OmBannerTextureAttach>().Load(FutureEvent[i].banner, null);
		}
		
		
		StartCoroutine(TipsLoad());
		
		//Popup表示
		OpenPopup (Popup.LIST_POPUP);
		
		Torteza.Resource.ResourceManager.SetupAtlasImage(gameObject);
	}
	
	/// <summary>
	/// Waits for the banners strictly in order, so TipsImageList[i] holds FutureEvent[i]'s texture
	/// even if later banners finish first.
	/// </summary>
	IEnumerator TipsLoad(){
		
		int nowTipsCount = 0;
		int maxTipsCount = FutureEvent.Count;
		
		while( nowTipsCount < maxTipsCount ) {
			yield return null;
			if(TipsTemplateList[nowTipsCount].GetComponent<OmBannerTextureAttach>().IsDone()){
				
				Texture Tex = TipsTemplateList[nowTipsCount].GetComponent<UITexture>().mainTexture;
				TipsImageList.Add(Tex);
				
				nowTipsCount++;
			}
		}
		
		TipsTemplate.SetActive(false);
		
		for(int i=0;i<TipsTemplateList.Count;i++){
			TipsTemplateList[i].SetActive(false);
		}
		
		TipsTemplateList.Clear();
		
		apiLoadFlag = true;
	}

	//イベントポップアップの所に表示されるバナーが押された時の処理
	public void DetailPageSetup(int selectEventNumber,bool highlightFlag = false){
		LobbyNoticeDetail.SelectEvent (selectEventNumber , highlightFlag);
	}

	/// <summary>
	/// Every entry whose link equals bannerStr triggers DetailPageSetup, so with duplicate links
	/// the last match is what the detail shows.
	/// </summary>
	public void DetailPageSetupBanner(string bannerStr){
		for(int i=0;i<ListEvent.Count;i++){
			if(bannerStr == ListEvent[i].link){
				DetailPageSetup(i , false);
			}
		}
	}
	/// <summary>
	/// ロビー上中下の[X]ボタンタッチ時
	/// </summary>
	public void OnListPopupCloseButton() {
		if (LobbyNoticeCloseCallback != null) {
			LobbyNoticeCloseCallback ();
			LobbyNoticeCloseCallback = null;
		}
		Destroy(gameObject);
	}
	public void OnListPopupOpen () {																
		OpenPopup(Popup.LIST_POPUP);
	}
	public void OnDetailPopupOpen () {															
		OpenPopup(Popup.DETAIL_POPUP);																				
	}
	/// <summary>
	/// ロビー上中下のポップアップ制御
	/// </summary>
	/// <param name="popup">Selectポップアップ</param>
	public void OpenPopup(Popup selectPopup)
	{
		// Recorded so that OnBackKey knows which popup to step back from.
		nowSelectPopup = selectPopup;
		// The enum value is used as the array index, so PopupList must be ordered LIST_POPUP then
		// DETAIL_POPUP.
		PopupList [(int)selectPopup].OpenDefault ();
		if (selectPopup == Popup.DETAIL_POPUP) {
			LobbyNoticeDetail.getInfomationWebView ().gameObject.SetActive (true);
		}
	}
	public void OnListPopupClose () {
		ClosePopup(Popup.LIST_POPUP);
	}
	public void OnDetailPopupClose () {															
		ClosePopup(Popup.DETAIL_POPUP);																				
	}
	public void ClosePopup(Popup selectPopup)
	{
		PopupList [(int)selectPopup].Close ();
		if (selectPopup == Popup.DETAIL_POPUP) {
			LobbyNoticeDetail.getInfomationWebView ().gameObject.SetActive (false);
		}
	}
	
	/// <summary>
	/// ロビー上中下の終了
	/// </summary>
	public void LobbyNoticeEnd()
	{
		// The instance is destroyed only when the close finishes, through LobbyNoticeEndCallback.
		PopupList[0].Close(LobbyNoticeEndCallback);
	}
	
	private void LobbyNoticeEndCallback(){
		if (LobbyNoticeCloseCallback != null) {
			LobbyNoticeCloseCallback ();
			LobbyNoticeCloseCallback = null;
		}
		UiDarkFlag = true;
		Destroy(gameObject);

	}

	/// <summary>
	/// The callback is cleared before Destroy on the button and end paths, so here it fires only
	/// when the object is destroyed some other way.
	/// </summary>
	private void OnDestroy(){
		if (LobbyNoticeCloseCallback != null) {
			LobbyNoticeCloseCallback ();
		}
		UiDarkFlag = true;
		LobbyNoticeCloseCallback = null;
	}
	/// <summary>
	/// From the list, back closes the whole notice. From the detail, back returns to the list and
	/// restarts the carousel's auto-scroll timer.
	/// </summary>
	internal void OnBackKey()
	{
		switch (nowSelectPopup) {
		case Popup.LIST_POPUP:
			LobbyNoticeEnd ();
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);			
			break;
		case Popup.DETAIL_POPUP:
			ClosePopup (Popup.DETAIL_POPUP);
			OpenPopup (Popup.LIST_POPUP);
			LobbyNoticeList.ReSetTime();
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02, -1f);				
			break;
		}
	}

	public bool isOpenDialog(Popup index)
	{
		return PopupList[(int)index].IsOpened ();
	}
}
