/*
 * Asks the user to confirm a match against a chosen player and, on yes, moves to the multiplayer
 * battle scene with that player's user code. OpenConfirmDialog stores the player data that
 * OnToMatchingBattle and OnOpenProfile both read, so it must run first; until then both handlers
 * do nothing. The profile prefab is loaded in Awake and instantiated on demand under this dialog.
 */
using UnityEngine;
using Torteza;
using Torteza.Resource;

/// <summary>
/// ホーム画面の自動マッチングダイアログ
/// </summary>
public class HomeMachingDialog : MonoBehaviour
{
	[SerializeField]
	private OmModalDialog confirmDialog=null;

	private Belredor.Data.PlayerData targetPlayerData;

	private Object profilePrefab;
	private GameObject profileGameObj = null;

	/// <summary>
	/// Awake処理
	/// </summary>
	void Awake()
	{
		if(profilePrefab == null)
		{
			profilePrefab = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Header/Profile/Profile");
		}
	}

	 /// <summary>
		/// 確認ダイアログの表示
		/// </summary>
		/// <param name="_playerData"></param>
		/// <param name="areaName"></param>
	public void OpenConfirmDialog( Belredor.Data.PlayerData _playerData, string areaName )
	{
		gameObject.SetActive(true);

		targetPlayerData = _playerData;
		if(confirmDialog != null)
		{
            // The localized text is a format string whose placeholders 0, 1 and 2 receive the
            // generation, the player name and the area name, in that order.
            string a = Localize.GetWord("home_matching_confirm");
            string b = string.Format(a, targetPlayerData.Generation, targetPlayerData.PlayerName, areaName);
            // OnToMatchingBattle is passed as the callback for the yes answer.
            confirmDialog.Open(OmModalDialog.Type.YesNo, b, OnToMatchingBattle);
		}
	}

	/// <summary>
	/// マッチング対戦開始
	/// </summary>
	public void OnToMatchingBattle()
	{
		if(targetPlayerData != null)
		{
			// The target user code is pushed under the key "multi_user_code" before the scene
			// change, so the battle scene can look it up.
			GameManager.PushSceneParam( "multi_user_code", targetPlayerData.TargetUserCode);
			GameManager.ChangeScene( GameManager.Scene.MultiBattle, GameManager.Fade.WhiteOut, 0.5f, 0.0f, true);
		}
	}

	/// <summary>
	/// プロフィール表示
	/// </summary>
	public void OnOpenProfile()
	{
		if(targetPlayerData != null)
		{
			// A non-null profileGameObj means a profile is already open, and a second press does
			// nothing; OnCloseProfile clears it so the next press opens a new one.
			if(profileGameObj == null)
			{
				// UserId is held as a string; int.Parse throws a FormatException if it is not a
				// whole number.
				Profile.SetUserID(int.Parse(targetPlayerData.UserId));

				Profile.SetProfileCloseCallback( OnCloseProfile);
				profileGameObj = Instantiate(profilePrefab) as GameObject;
				profileGameObj.transform.SetParent( this.transform, false);
				UIPanel panel = profileGameObj.GetComponent<UIPanel>();
				// NGUI draws panels in depth order, so depth 20 puts the profile above panels with
				// lower depth.
				panel.depth = 20;
			}
		}
	}

	/// <summary>
	/// プロフィール閉じる
	/// </summary>
	public void OnCloseProfile()
	{
		if(profileGameObj != null)
		{
			// Only the reference is dropped here; the profile object itself is not destroyed by
			// this method.
			profileGameObj = null;
		}
	}


	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}


}
