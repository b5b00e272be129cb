/*
 * Drives the highlighted-notice carousel in the list popup. It waits for the notice data, shows
 * the arrows when there is more than one entry, and advances right every 3 seconds while the list
 * popup is open and nothing is moving. The image, text and dot components each move one step on a
 * button press. They share tipsMoveFlag to block input during an animation.
 */
using System;
using UnityEngine;

public class LobbyNoticeListPopup : MonoBehaviour {
	public LobbyNotice Notice;
	public GameObject TipsButtonLeft;//LisPopup左ボタン
	public GameObject TipsButtonRight;//LisPopup右ボタン

	public LobbyNoticeTipsDetail detail;
	public LobbyNoticeTipsImage image;
	public LobbyNoticeTipsDot dot;

	private DateTime time;				//自動でスクロールするための時間

	public int nowSelectNumber;			//現在選択しているイベントの番号
	public bool tipsMoveFlag;			//移動中のフラグ
	bool initFlag = true;

	/// <summary>
	/// With zero or one highlighted notice the arrows keep their scene state, because only the case
	/// of more than one turns them on.
	/// </summary>
	public void Init()
	{

		if (Notice.FutureEvent.Count > 1) {
			TipsButtonLeft.SetActive (true);	
			TipsButtonRight.SetActive (true);	
		}

		//時間の初期化
		ReSetTime();
		initFlag = false;
	}


	/// <summary>
	/// The first frame after the data loads runs Init. Later frames check elapsed wall-clock time,
	/// which ReSetTime restarts after each move and when back returns to the list.
	/// </summary>
	void Update()
	{
		if (Notice.apiLoadFlag) {
			if (initFlag) {
				Init ();
			} else {
				if (Notice.FutureEvent.Count > 1) {
					if ((DateTime.Now - time).TotalSeconds >= 3) {
						if (!tipsMoveFlag && Notice.isOpenDialog (LobbyNotice.Popup.LIST_POPUP)) {
							OnRightButton ();
						}
					}
				}
			}
		}
	}

	#region ボタンを押した時の処理
	/// <summary>
	/// Opens the detail for the carousel's current entry with highlightFlag true, so the index is
	/// read against FutureEvent.
	/// </summary>
	public void OnTipsListTouch()
	{
		Notice.OnListPopupClose ();
		Notice.OnDetailPopupOpen ();
		Notice.DetailPageSetup (nowSelectNumber , true);
	}
	
	/// <summary>
	/// The three calls come before tipsMoveFlag is set, because each of them returns early while
	/// that flag is true.
	/// </summary>
	public void OnRightButton()
	{
		if( !tipsMoveFlag )
		{
			image.OnImageRightButton();
			detail.OnDetailRigthButton();
			dot.OnDotRigthButton();
			tipsMoveFlag =true;
			ReSetTime();
		}
	}

	public void OnLeftButton()
	{
		if( !tipsMoveFlag )
		{
			image.OmImageLeftButton();
			detail.OnDetailLeftButton();
			dot.OnDotLeftButton();
			tipsMoveFlag =true;
			ReSetTime();
		}
	}
	#endregion

	public void ReSetTime()
	{
		time = DateTime.Now;
	}
}
