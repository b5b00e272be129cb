/*
 * One row of the scrolling notice list, showing a single ListEvent entry. Init finds the notice
 * object by its clone name and fills the row; a touch switches from the list popup to the detail
 * popup for that row's index.
 */
using UnityEngine;

public class LobbyNoticeItem : MonoBehaviour {
	private LobbyNotice Notice;

	public UISprite EventIcon;
	public UILabel Detail;
	public UILabel Date;
	public GameObject NewIcon;
	public string NoticeName = "LobbyNotice";
	private int listEventSelectNumber;
	//初期化
	public void Init( int selectNumber ) {
		listEventSelectNumber = selectNumber;
		GameObject temp = GameObject.Find(NoticeName + "(Clone)");

		if(temp){
			Notice = temp.GetComponent<LobbyNotice>();
			//ボタンの中のアイコン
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
			//ボタンの中の文字
			Detail.text = Notice.ListEvent[selectNumber].title;
			
			//ボタン中の日付
			Date.text = Notice.ListEvent[selectNumber].openedAt;
			
			//ボタン中の更新されたよマーク
			if(Notice.ListEvent[selectNumber].newIcon == 0){
				NewIcon.SetActive(false);
			}else{
				NewIcon.SetActive(true);
			}
		}else{
			gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// 各ボタンが押された時の処理
	/// </summary>
	public void OnLobbyNoticeItemTouch () {															
		Notice.OnListPopupClose(); 
		Notice.OnDetailPopupOpen();
		Notice.DetailPageSetup(listEventSelectNumber);
	}																				
}
