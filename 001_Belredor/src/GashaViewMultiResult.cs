/*
 * Lays out the results of a multi-draw. Boot destroys the previous result cells, creates one cell
 * per item in sceneGasha.gashaResult with a click callback that opens that item's detail, then
 * sets the cost label, currency sprite, replay button state and fever icon from the play mode.
 * Items that are new or rarity 5 are collected and passed to the scene in one call after all cells
 * exist. Finishing and replaying are left to the owner through callbackFinish and callbackReplay.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class GashaViewMultiResult : MonoBehaviour {

	private const string GASHA_ITEM_MAGATAMA_NAME = "img_bg_magatama_pt";
	private const string GASHA_ITEM_TICKET_NAME = "img_bg_gachaticket_pt";

	private SceneGasha sceneGasha;
	
	[SerializeField] private UISprite gashaItemSprite;
	[SerializeField] private UILabel useGashaItemCountLabel;
	[SerializeField] private UITable table;
	[SerializeField] private GameObject gashaResultItemPrefab;

	[SerializeField] private GameObject feverTimeIcon;
	[SerializeField] private UIButton nextDrawButton;

	// コールバック.
	[HideInInspector]
	public System.Action callbackFinish;
	[HideInInspector]
	public System.Action callbackReplay;

	private List<GameObject> resultItemObjectList = new List<GameObject>();

	/// <summary>
	/// Rebuilt on every Boot and handed to the scene only when it is not empty.
	/// </summary>
	private List<GashaResultItem> newComerResultList = new List<GashaResultItem>();

	public void Boot(SceneGasha _scene, GashaPlayMode mode) {
		sceneGasha = _scene;

		// リストをクリア。
		if (resultItemObjectList != null && resultItemObjectList.Count > 0) {
			foreach (GameObject rItem in resultItemObjectList) {
				// Detached before Destroy so the table stops counting the cell at once rather than
				// at the end of the frame.
				rItem.transform.parent = null;
				Destroy (rItem);
			}
			resultItemObjectList.Clear ();
		}

		// 新規用のリストをクリア.
		if (newComerResultList != null && newComerResultList.Count > 0) {
			newComerResultList.Clear ();
		}
		
		// 結果を配列にセット
		foreach (GashaResultItem resultItem in sceneGasha.gashaResult.gashaResultItem) {
			// 新規かレア5の場合.
			if ((resultItem.rarity == 5 || resultItem.isNew)) {
				// For example, a rarity 4 item that is not new is skipped, while a rarity 5 item
				// is added whether or not it is new.
				newComerResultList.Add (resultItem);
			}

			GameObject go = Instantiate (gashaResultItemPrefab) as GameObject;
			// Parenting under the table lets the Reposition call after the loop lay out every
			// cell.
			go.transform.parent = table.transform;
			go.transform.localScale = Vector3.one;

			GashaMultiResultItem item = go.GetComponent<GashaMultiResultItem> ();
			if (item != null) {
				item.Boot (sceneGasha, resultItem);
				// The cell passes its own result back, which ShowResultDetail forwards to the
				// scene.
				item.callback = new System.Action<GashaResultItem>(ShowResultDetail);	
			}
			resultItemObjectList.Add (go);
		}
		// Called once after all cells are created.
		table.Reposition ();

		// 使用消費数をガチャ”アイテム（マガタマか神秘のヴェール）のマークと合わせて下に表示する.
		useGashaItemCountLabel.text = mode.chargedCount.ToString ();
		SetGashaItemSprite (mode, gashaItemSprite);

		// 再抽選ボタン。
		if (mode != null) {
			// Same rule as the single-result popup: chargedType 2 or 4 keeps the button enabled,
			// and other types need userCount of at least chargedCount.
			if (mode.chargedType != 2 && mode.chargedType != 4) {
				// 残り枚数が足りない場合はボタン押せない.
				if (mode.userCount < mode.chargedCount) {
					nextDrawButton.isEnabled = false;
				} else {
					nextDrawButton.isEnabled = true;
				}
			} else {
				// チケットの場合は、ボタン押し続けられるように常に有効にしておく.
				nextDrawButton.isEnabled = true;
			}
		}

		// フィーバータイムのホロ字アイコン表示
		feverTimeIcon.SetActive (sceneGasha.isFever);

		// 新規かレア5があれば詳細を表示する.
		if (newComerResultList.Count > 0) {
			// This call happens only after the table is filled, so the grid already exists beneath
			// the new-item detail.
			sceneGasha.ShowNewComerDetail (newComerResultList);
		}

	}

	// 結果から獲得呪装具詳細を開く
	private void ShowResultDetail(GashaResultItem item){
		// Plays the click sound, then lets the scene open the detail for that item.
		Sound.GetInstance ().PlaySE (Sound.SE_ID.ID_01);
		sceneGasha.ShowResultDetail (item);
	}

	// フィーバー終わり.
	public void FinishFever() {
		feverTimeIcon.SetActive(false);
	}

	// ガチャ消費アイテムのスプライトをセット
	private void SetGashaItemSprite(GashaPlayMode mode, UISprite spr) {
		// chargedType 3 selects the ticket sprite; every other value, including 2 and 4, selects
		// the magatama sprite.
		switch (mode.chargedType) {
		case 1:
			// マガタマ
			spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
			break;
		case 2:
		case 4:
			// 神秘のヴェール
			spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
			break;
		case 3:
			// 神秘のヴェール（チケット）
			spr.spriteName = GASHA_ITEM_TICKET_NAME;
			break;
		default:
			// マガタマ
			spr.spriteName = GASHA_ITEM_MAGATAMA_NAME;
			break;
		}
	}

	// 完了👈
	public void OnFinishButton() {
		if(callbackFinish != null) callbackFinish();
	}

	// もう一度引く
	public void OnReplayButton() {
		if (callbackReplay != null) callbackReplay();
	}

}
