/*
 * Passes the fight button press, the back-key check and the back-key action to the assigned
 * HomeEncounterDialog.
 */
using UnityEngine;
using System.Collections.Generic;

public class FightButton : MonoBehaviour
{
	[SerializeField]
	private HomeEncounterDialog encounterDialog = null;
	
	// Update is called once per frame
	void Update ()
	{
	
	}
	
	public void OnFightButton()
	{
		//ダイアログを開く。
		if(encounterDialog != null)
		{
			var info = new Dictionary<int, int>();
			encounterDialog.OpenEncounterDialog();
		}
	}
	
	// マッチング仕様変更で、Home画面で戻るボタンの制御が出来なかったので、妥協案で追加
	public bool isBackKey()
	{
			// Unlike OnFightButton, this method and OnBackKey need encounterDialog to be assigned.
			return encounterDialog.isBackKey();
	}
	// マッチング仕様変更で、Home画面で戻るボタンの制御が出来なかったので、妥協案で追加
	public void OnBackKey()
	{
			encounterDialog.OnBackKey();
	}
	
	
	
}
