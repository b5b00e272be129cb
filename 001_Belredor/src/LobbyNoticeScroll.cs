/*
 * Builds the scrolling list once the notice data has loaded, adding one row per ListEvent entry.
 * Update retries Init each frame until apiLoadFlag is set, and then stops.
 */
using UnityEngine;

public class LobbyNoticeScroll : MonoBehaviour {
	public LobbyNotice Notice;
	public GameObject LobbyNoticeItem;
	public GameObject LobbyNoticeScrollView;
	private Vector2 itemStartPosition = new Vector2(232,80);		//イベントポップアップのボタンの位置(上の表示)
	private float space = 90;
	private bool initFlag  = true;

	private void Init()
	{
		if (Notice.apiLoadFlag) {

			//イベントの数だけリストにボタンを追加する
			for (int i = 0; i < Notice.ListEvent.Count; i++) {
				GameObject temp = Instantiate (LobbyNoticeItem) as GameObject;
				temp.transform.SetParent (LobbyNoticeScrollView.transform, false);
				// Rows are stacked downward from (232,80) in steps of 90: row 2 sits at y = 80 −
				// 180 = −100.
				temp.transform.localPosition = new Vector3 (itemStartPosition.x, itemStartPosition.y - space * i, 0);
				temp.GetComponent<LobbyNoticeItem> ().Init (i);	//各ボタンを初期化(ブログかインフォに飛ばすのに使用)
			}

			initFlag = false;
		}
	}

	//インスタンス直後の通信を待つやつ
	void Update()
	{
		if (initFlag) {
			Init ();
		} 
	}
}
