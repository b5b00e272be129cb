/*
 * Shows the icon, title, date and New marker of the carousel's current highlighted notice. It
 * keeps its own index in step with the image and dot components and copies it to
 * ListPopup.nowSelectNumber for the touch handler.
 */
using UnityEngine;

public class LobbyNoticeTipsDetail : MonoBehaviour {

	public LobbyNoticeListPopup ListPopup;
	public LobbyNotice Notice;
	
	public UISprite EventIcon;		//イベントポップアップ上のイベント表示のアイコン
	public UILabel Detail;			//イベントポップアップ上のイベント表示の詳細
	public UILabel Date;			//イベントポップアップ上のイベント表示の日付
	public GameObject NewIcon;		//アイコンの隣のNewマーク

	private int nowSelectNumber;

	//タッチされたイベントの表示を切り替える
	void TipsSelect( int selectNumber ) {
		if ( Notice.FutureEvent.Count > selectNumber ) {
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

		}
	}
	
	void Start () {
		TipsSelect (nowSelectNumber);
	}

	public void OnDetailLeftButton()
	{
		// The index wraps around: with 3 entries, left from 0 goes to 2.
		if( !ListPopup.tipsMoveFlag && Notice.FutureEvent.Count > 0 )
		{
			nowSelectNumber--;
			if ( nowSelectNumber < 0 ) {
				nowSelectNumber = Notice.FutureEvent.Count-1;
			}
			TipsSelect( nowSelectNumber );
			
			// Keeps the list popup's index in step, so that tapping the carousel opens this same
			// entry.
			ListPopup.nowSelectNumber = nowSelectNumber;
		}
	}
	
	public void OnDetailRigthButton()
	{
		if( !ListPopup.tipsMoveFlag && Notice.FutureEvent.Count > 0 )
		{
			nowSelectNumber ++;
			// With 3 entries, right from 2 goes back to 0.
			if ( nowSelectNumber > Notice.FutureEvent.Count-1 ) {
				nowSelectNumber = 0;
			}
			TipsSelect( nowSelectNumber );
			
			ListPopup.nowSelectNumber = nowSelectNumber;
		}
	}
}
