/*
 * One rank tile in a list. Boot labels it with its rank and shows it open or locked against the
 * current rank, and a touch reports the tile's rank through the given callback.
 */
using UnityEngine;
using System;

/// <summary>
/// おつきうらら一覧表示用VIPランクアイテム.
/// </summary>
public class KitsunekoRankItem : MonoBehaviour {

	#region inspector

	/// <summary>ロックされている時用の背景</summary>
	[SerializeField]
	private GameObject lockedBackground;
	/// <summary>開いている場合の背景</summary>
	[SerializeField]
	private GameObject openedBackground;
	/// <summary>VIPランク</summary>
	[SerializeField]
	private UILabel rankLabel;

	#endregion

	/// <summary>現在のVIPランク</summary>
	private int nowRank;
	/// <summary>VIPランク</summary>
	private int rank;
	private Action<int> callbackSelect;

	/// <summary>
	/// ランク詳細をセットする
	/// </summary>
	/// <param name="_now">現在のVIPランク</param>
	/// <param name="_rank">対象VIPランク</param>
	/// <param name="callback">コールバック</param>
	public void Boot(int _now, int _rank, Action<int> callback){
		nowRank = _now;
		rank = _rank;
		callbackSelect = callback;
		rankLabel.text = rank.ToString();

		// Ranks up to and including the current one count as open, e.g. with current rank 3 the
		// tiles for 1 to 3 are open and 4 is locked; exactly one background is active.
		if (rank <= nowRank){
			openedBackground.SetActive(true);
			lockedBackground.SetActive(false);
		} else {
			lockedBackground.SetActive(true);
			openedBackground.SetActive(false);
		}
	}

	/// <summary>
	/// 自身のタッチ.
	/// </summary>
	public void OnObjectTouch(){
		if (callbackSelect != null){
			callbackSelect(rank);
		}
	}
}
