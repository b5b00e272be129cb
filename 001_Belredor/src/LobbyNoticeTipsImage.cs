/*
 * Slides three banner slots (left, current, right) sideways to show the previous or next
 * highlighted notice's texture. Init assigns textures from TipsImageList once the data has loaded.
 * A button press records each slot's start x and raises a move flag. Update then moves all three
 * slots by 515 in total. The slot that passes the far edge jumps to the opposite side and takes a
 * new texture from ChangeTexture. tipsMoveFlag on the list popup is held true while a slide runs.
 */
using UnityEngine;

/// <summary>
/// イベントポップアップ上のページ移動する時のスプリクト
/// </summary>
public class LobbyNoticeTipsImage : MonoBehaviour {
	public LobbyNotice Notice;
	public LobbyNoticeListPopup ListPopup;

	private bool leftMoveFlag; //左に動いてるフラグ
	private bool rightMoveFlag;//右に動いてるフラグ

	/// <summary>
	/// Slots are indexed 0,1,2 but change visual position after each slide; ChangeTexture tracks
	/// their neighbours through tipsImageNumber.
	/// </summary>
	public GameObject[] TipsImageObject = new GameObject[ 3 ];//左 今 右 の画像が入る3枚のバナー
	private float[] moveStartPosition = new float[ 3 ];		//動き始める座標
	/// <summary>
	/// Each entry is an index into TipsImageList, or −1 when there are no textures.
	/// </summary>
	private int[] tipsImageNumber = new int[ 3 ];			//左 今 右で何のバナーを表示してるか

	private float moveSpeed = 22;				//移動速度 
	private float moveRange	= 515;				//往復する範囲
	private bool initFlag = true;				//初期化フラグ

	// Use this for initialization
	void Start () {
		for ( int i=0; i < TipsImageObject.Length; i++ ) {
			moveStartPosition[ i ] = TipsImageObject[ i ].transform.localPosition.x;
		}
	}

	/// <summary>
	/// With 4 textures the slots get [3,0,1]. With 1 texture, slots 0 and 2 keep their default 0,
	/// so all three show texture 0. With none, all are −1 and no texture is assigned.
	/// </summary>
	private void Init()
	{
		if (initFlag) {
			if (Notice.TipsImageList.Count > 0) {
				tipsImageNumber [1] = 0;
				if (Notice.TipsImageList.Count > 1) {
					tipsImageNumber [0] = Notice.TipsImageList.Count -1;
					tipsImageNumber [2] = 1;
				}
			} else {
				for ( int i=0; i < tipsImageNumber.Length; i++ ) {
					tipsImageNumber [i] = -1;
				}
			}

			for ( int i=0; i < TipsImageObject.Length; i++ ) {
				if ( tipsImageNumber[ i ] != -1 ) {
					TipsImageObject[ i ].GetComponent<UITexture>().mainTexture = Notice.TipsImageList[ tipsImageNumber[ i ] ];
				}
			}
			initFlag = false;
		}
	}
	
	void Update () {
		if(Notice.apiLoadFlag)
		{
			Init();
			if( leftMoveFlag ) {
				ListPopup.tipsMoveFlag = true;
				// Scaled by frame time so that the step is 22 units per 1/60 s, which is about 22
				// per frame at 60 fps.
				float moveValue = moveSpeed*Time.deltaTime*60;
				for ( int i=0; i < TipsImageObject.Length; i++ ) {
					// Moves while the next step stays short of start + 515; otherwise the slot
					// snaps exactly to start + 515.
					if ( moveStartPosition[ i ] + moveRange - moveValue > TipsImageObject[ i ].transform.localPosition.x + moveValue ) {
						TipsImageObject[ i ].transform.localPosition = new Vector3( TipsImageObject[ i ].transform.localPosition.x + moveValue, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
					}else{
						TipsImageObject[ i ].transform.localPosition = new Vector3( moveStartPosition[ i ] + moveRange, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
						// Only a slot that started at x ≥ 1.8 × 515 − 515 ≈ 412 reaches this
						// point. It jumps to −515 as the new leftmost slot. ChangeTexture runs
						// before the flags drop, because it reads leftMoveFlag.
						if ( TipsImageObject[ i ].transform.localPosition.x >= moveRange*1.8f ) {
							TipsImageObject[ i ].transform.localPosition = new Vector3( -moveRange, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
							ChangeTexture( i );
							leftMoveFlag = false;
							ListPopup.tipsMoveFlag = false;
						}
					}
				}
			}else if( rightMoveFlag ) {
				ListPopup.tipsMoveFlag = true;
				float moveValue = moveSpeed*Time.deltaTime*60;
				for ( int i=0; i < TipsImageObject.Length; i++ ) {
					if ( moveStartPosition[ i ] - moveRange + moveValue < TipsImageObject[ i ].transform.localPosition.x - moveValue ) {
						TipsImageObject[ i ].transform.localPosition = new Vector3( TipsImageObject[ i ].transform.localPosition.x - moveValue, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
					}else{
						TipsImageObject[ i ].transform.localPosition = new Vector3( moveStartPosition[ i ] - moveRange, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
						// Mirror of the left move: a slot that started at x ≤ about −412 wraps to
						// +515 as the new rightmost slot.
						if ( TipsImageObject[ i ].transform.localPosition.x <= -moveRange*1.8f ) {
							TipsImageObject[ i ].transform.localPosition = new Vector3( moveRange, TipsImageObject[ i ].transform.localPosition.y, TipsImageObject[ i ].transform.localPosition.z );
							ChangeTexture( i );
							rightMoveFlag = false;
							ListPopup.tipsMoveFlag = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// 動いてる際の切り替わる画像
	/// </summary>
	/// <param name="changeObjectNumber">イベントポップアップ上の移動してる画像のナンバー</param>
	private void ChangeTexture( int changeObjectNumber )
	{
		// After a left slide with slots at −515, 0, 515, the order becomes 2,0,1. The wrapped slot
		// takes one less than its new right neighbour: [3,0,1] with 4 textures makes slot 2 show
		// 2.
		if ( leftMoveFlag )//左フラグがtrueなら
		{
			if ( changeObjectNumber == 0 ) {
				if ( tipsImageNumber[ 1 ] - 1 >= 0 ) {
					tipsImageNumber[ 0 ] =  tipsImageNumber[ 1 ] - 1;
				}else{
					tipsImageNumber[ 0 ] = Notice.TipsImageList.Count-1;
				}
			}else if ( changeObjectNumber == 1 ) {
				if ( tipsImageNumber[ 2 ] - 1 >= 0 ) {
					tipsImageNumber[ 1 ] = tipsImageNumber[ 2 ] - 1;
				}else{
					tipsImageNumber[ 1 ] = Notice.TipsImageList.Count-1;
				}
			}else if ( changeObjectNumber == 2 ) {
				if ( tipsImageNumber[ 0 ] - 1 >= 0 ) {
					tipsImageNumber[ 2 ] = tipsImageNumber[ 0 ] - 1;
				}else{
					tipsImageNumber[ 2 ] = Notice.TipsImageList.Count-1;
				}
			}
		}else if ( rightMoveFlag ) {
			if ( changeObjectNumber == 0 ) {
				if ( tipsImageNumber[ 2 ] + 1 < Notice.TipsImageList.Count ) {
					tipsImageNumber[ 0 ] = tipsImageNumber[ 2 ] + 1;
				}else{
					tipsImageNumber[ 0 ] = 0;
				}
			}else if ( changeObjectNumber == 1 ) {
				if ( tipsImageNumber[ 0 ] + 1 < Notice.TipsImageList.Count ) {
					tipsImageNumber[ 1 ] = tipsImageNumber[ 0 ] + 1;
				}else{
					tipsImageNumber[ 1 ] = 0;
				}
			}else if ( changeObjectNumber == 2 ) {
				if ( tipsImageNumber[ 1 ] + 1 < Notice.TipsImageList.Count ) {
					tipsImageNumber[ 2 ] = tipsImageNumber[ 1 ] + 1;
				}else{
					tipsImageNumber[ 2 ] = 0;
				}
			}
		}
		TipsImageObject[ changeObjectNumber ].GetComponent<UITexture>().mainTexture = Notice.TipsImageList[ tipsImageNumber[ changeObjectNumber ] ];
	}

	#region ボタンを押して左右くりぃ
	public void OmImageLeftButton()
	{
		// Start positions are recorded again on each press because the slots have moved since
		// Start, and the 515 travel is measured from here.
		if( !ListPopup.tipsMoveFlag && Notice.FutureEvent.Count > 0)
		{
			for ( int i=0; i < TipsImageObject.Length; i++ ) {
				moveStartPosition[ i ] = TipsImageObject[ i ].transform.localPosition.x;
			}
			leftMoveFlag = true;
		}
	}

	public void OnImageRightButton()
	{
		if( !ListPopup.tipsMoveFlag && Notice.FutureEvent.Count > 0)
		{
			for ( int i=0; i < TipsImageObject.Length; i++ ) {
				moveStartPosition[ i ] = TipsImageObject[ i ].transform.localPosition.x;
			}
			rightMoveFlag = true;
		}
	}
	#endregion
}
