/*
 * Lays out one page-indicator dot per highlighted notice, centred around the original dot, and
 * ticks the dot for the current page. Left and right wrap around the same way as the carousel
 * text, and are skipped while tipsMoveFlag is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class LobbyNoticeTipsDot : MonoBehaviour {
	public LobbyNotice Notice;
	public LobbyNoticeListPopup ListPopup;
	public GameObject DotObject;		//タップ可能なページ数の表示(DotClone化する前)
	
	private float tipsDotStartX;		//DotClone化した初期位置
	private int nowSelectNumber;		//どのDotCloneを表示しているか
	private List<UIToggle> DotList = new List<UIToggle>();	//DotCloneのリスト
	private float tipsDotRange = 25;	//DotCloneの間隔
	private bool dotInitFlag = true;	//初期化フラグ
	
	/// <summary>
	/// With one or no highlighted notice the original dot is hidden and DotList stays empty, which
	/// makes DotSelect do nothing.
	/// </summary>
	void Start () {
		if (Notice.FutureEvent.Count > 1) {
			//元のDotObjectをリストに追加
			DotList.Add (DotObject.GetComponent<UIToggle>());
			//複数枚のDotObjectをリストに追加
			for (int i = 1; i < Notice.FutureEvent.Count; i++) {
				GameObject temp = Instantiate (DotObject) as GameObject;
				temp.transform.SetParent (gameObject.transform, false);
				// The positioning loop looks dots up by this name, so the original DotObject must
				// already be named "DotOff[0]".
				temp.name = "DotOff[" + i.ToString () + "]";
				DotList.Add (temp.GetComponent<UIToggle> ());
			}
			//座標軸を真ん中に
			tipsDotStartX = ((DotList.Count -1) * tipsDotRange) / -2;
			//Dotの数だけ座標を変更
			for (int i = 0; i < DotList.Count; i++) {
				GameObject temp = GameObject.Find ("DotOff[" + i.ToString () + "]");
				temp.transform.localPosition = new Vector3 (temp.transform.localPosition.x + (tipsDotStartX + (i * tipsDotRange)), temp.transform.localPosition.y, temp.transform.localPosition.z);
			}
		} else {
			DotObject.SetActive(false);		
		}
	}

	/// <summary>
	/// 初期化
	/// </summary>
	private void DotInit()
	{
		if (dotInitFlag) {
			DotSelect(nowSelectNumber);
			
			dotInitFlag = false;
		}
	}

	void Update()
	{
		DotInit ();
	}

	/// <summary>
	/// 選択されてるイメージを別のイメージに替える
	/// </summary>
	/// <param name="selectNumber">どのDotを押したか</param>
	private void DotSelect(int selectNumber)
	{
		// DotList is empty when there is at most one notice, so the guard avoids indexing into it.
		if (DotList.Count > 0) {
			DotList [selectNumber].isChecked = true;
		}
	}


	//左右ボタン 基本 初期化->DotSelectを呼び出す

	public void OnDotLeftButton()
	{
		if (!ListPopup.tipsMoveFlag) {
			nowSelectNumber--;
			if ( nowSelectNumber < 0 ) {
				nowSelectNumber = DotList.Count-1;
			}
			DotSelect (nowSelectNumber);
		}
	}
	
	public void OnDotRigthButton()
	{
		if (!ListPopup.tipsMoveFlag) {
			nowSelectNumber ++;
			if ( nowSelectNumber > DotList.Count-1 ) {
				nowSelectNumber = 0;
			}
			DotSelect (nowSelectNumber);
		}
	}
}
