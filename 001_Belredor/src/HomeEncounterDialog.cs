/*
 * メインホーム遭遇ダイアログ表示内容制御クラス
*/

using UnityEngine;
using System;
using System.Collections.Generic;



/**
 * @brief メインホーム遭遇ダイアログ表示内容制御クラス
 */ 
public class HomeEncounterDialog : MonoBehaviour
{

	[SerializeField]
	private OmModalDialog				encounterDialog;
	[SerializeField]
	private List<EncounterPlayerInfoUI>	playerInfoUiList = new List<EncounterPlayerInfoUI>();
		
	// Use this for initialization
	void Awake()
	{
	}

	public void OpenEncounterDialog()
	{
		// The values are opponent JSON strings, each passed to EncounterPlayerInfoUI.Parse.
		var matchingList = Belredor.Socket.HomeSocketManager.GetMatchingList();
		// Every slot is reset to empty first, so slots beyond the number of matches stay blank.
		foreach (var userData in playerInfoUiList)
		{
			userData.Parse(null);
		}
		
		int	i = 0;
		// Slots are filled in key enumeration order; the list needs at least as many slots as
		// there are matches.
		foreach(int key in matchingList.Keys)
		{
			playerInfoUiList[i].Parse(matchingList[key]);
			++i;
		}
		
		gameObject.SetActive(true);
		
		if (encounterDialog != null)
		{
			// The dialog's current message text is passed back in unchanged, and
			// OnToMatchingBattle runs when the player confirms.
			encounterDialog.Open(OmModalDialog.Type.YesClose, 
			                     encounterDialog.messageLabel.text, 
			                     OnToMatchingBattle);
		}
	}

	public void OnToMatchingBattle()
	{
		// マッチングバトル中に回線を落とされた場合の救済処置がないため、フェードを使ったオープニングは禁止とする。
		GameManager.ChangeScene(GameManager.Scene.MultiSelect, GameManager.Fade.WhiteOut, 0.5f, 0f, true);
	}

	// start
	void Start ()
	{
	}
	
	// Update
	void Update ()
	{
	}

	// マッチング仕様変更で、Home画面で戻るボタンの制御が出来なかったので、妥協案で追加
	internal bool isBackKey()
	{
		return encounterDialog.isBackKey();
	}
	
	// マッチング仕様変更で、Home画面で戻るボタンの制御が出来なかったので、妥協案で追加
	internal void OnBackKey()
	{
		// The dialog is closed with no follow-up callback.
		encounterDialog.Close(null);
	}

}
