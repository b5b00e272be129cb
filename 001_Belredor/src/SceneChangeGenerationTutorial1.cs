/*
 * Runs the first tutorial scene of a generation change as three pages: parent staging, baby
 * staging and user setting. Each page is a pair of objects at the same index in frontPageList and
 * backPageList, and the back object carries the page controller. Start jumps to user setting when
 * the tutorial step is 400 or 500; otherwise it loads the parent's tutorial data from the server
 * and opens parent staging. Page controllers call DecideGender and DecideUserName, whose
 * coroutines post through one shared ApiConnect and the isConnecting flag, so each request waits
 * for the one before it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Torteza.Net;
using Web;

/// <summary>
/// シーンの構成
/// </summary>


//
// NOTE
//
// 1. ログイン(別シーンで実行)
// 2. 世代交代カットインを再生
// 3. ステージング画面に遷移
// 4. 親のカードを引く1(任意の回数)
// 5. 子が生まれる
// 6. ステータス画面に遷移
// 7. 名前と性別を決める
// 8. アバター選択シーンに遷移
// 9. メニュー画面に遷移

public class SceneChangeGenerationTutorial1 : NativeBaseScene
{
	//ページタイプ
	public enum Page
	{
		/// <summary>
		/// The enum values double as indices into frontPageList and backPageList, so both lists
		/// must be ordered to match.
		/// </summary>
		StagingParent,		// 親の引くステージング
		StagingBaby,		// 子供の引くステージング
		UserSetting,		// プレイヤーの設定

		/// <summary>
		/// END marks the count and is not a page.
		/// </summary>
		END
	}
	//ページ用のオブジェクトのセットアップ
	[SerializeField]
	private List<GameObject> frontPageList = null;
	[SerializeField]
	private List<GameObject> backPageList = null;
	//チュートリアルAPIから取得してきたユーザ情報
	private IDictionary parentUserData = null;
	// 現在表示してるページ
	private Page nowPage;

	/// <summary>
	/// 起動
	/// </summary>
	void Start()
	{
		Sound.GetInstance().StopBGM();

		// Steps 400 and 500 resume at user setting without loading parent data, so
		// GetParentUserData returns null on that path.
		int step = OmGlobalValues.GetInstance().GetTutorialStep();
		switch (step)
		{
		case 400:
			ChangePage(Page.UserSetting);
			break;

		case 500:
			ChangePage(Page.UserSetting);
			break;

		default:
			StartCoroutine(BootChangeGeneration());
			break;
		}
	}

	private IEnumerator BootChangeGeneration()
	{
		// Parent data is awaited before the fade-in; if the request fails, parentUserData stays
		// null and the staging still opens.
		yield return StartCoroutine(LoadFirstGenerationInfo());
		GameManager.EndFade();

		GameManager.PlayFade(GameManager.Fade.BlackIn, 0.2f, null);

		ChangePage(Page.StagingParent);
	}

	/// <summary>
	/// 親の情報を返す
	/// </summary>
	public IDictionary GetParentUserData()
	{
		// Returns null until LoadFirstGenerationInfo gets a successful response containing a
		// "tutorial" object.
		return parentUserData;
	}

	/// <summary>
	/// 性別決定(ユーザが行う)
	/// </summary>
	public void DecideGender(Belredor.Data.PlayerData.PlayerSex _gender)
	{
		// The enum is sent to the server as its integer value.
		int gender = (int)_gender;
		StartCoroutine(Co_DecideGender(gender));
	}

	private IEnumerator Co_DecideGender(int gender)
	{
		// The view moves to name select only when the gender call succeeded; on failure the user
		// stays on the gender page and can choose again.
		yield return StartCoroutine(SetFirstGender(gender));
		if (successSetGender == true)
		{
			ChangeGenerationTutorialUserSetting setting = backPageList[(int)Page.UserSetting].GetComponent<ChangeGenerationTutorialUserSetting>();
			if (setting != null)
			{
				setting.ChangeViewToNameSelect();
			}
		}
	}

	/// <summary>
	/// 名前決定(ユーザが行う)
	/// </summary>
	public void DecideUserName(string name)
	{
		StartCoroutine(Co_DecideUserName(name));
	}

	private IEnumerator Co_DecideUserName(string name)
	{
		yield return StartCoroutine(SetUserName(name));
		// On failure nothing happens, so the user stays on the name view and can submit again.
		if (successSetUserName == true)
		{
			GameManager.EndFade();
			// EndFade stops any running fade before the white-out, whose completion callback
			// changes to the avatar tutorial scene.
			GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.15f, () =>
				{
					GameManager.ChangeScene(GameManager.Scene.AvatarTutorial, GameManager.Fade.None, 0.5f, 0.0f,_isUsedSceneLoading: true);
				}
			);
		}
	}

	/// <summary>
	/// ページ遷移
	/// </summary>
	public void ChangePage(Page selectPage)
	{		
		//全部非表示
		foreach (GameObject obj in frontPageList) 
		{
			// Null entries are skipped; every page object is hidden first, so only the selected
			// pair is active after the switch.
			if (obj != null)
			{
				obj.SetActive(false);	
			}
		}
		foreach (GameObject obj in backPageList)
		{
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}

		// 表示する画面を保存しておく
		nowPage = selectPage;

		//指定しているページだけ表示
        if (frontPageList[(int)selectPage] != null)
        {
            frontPageList[(int)selectPage].SetActive(true);
	    }
        if (backPageList[(int)selectPage] != null)
        {
            backPageList[(int)selectPage].SetActive(true);
	    }

		//変更したページに対する処理
		switch (selectPage)
		{
		// Each controller is booted with this scene after its objects are shown, and calling
		// ChangePage again with the same page boots it again.
		case Page.StagingParent:
			ChangeGenerationTutorialStagingParent stagingParent = backPageList[(int)Page.StagingParent].GetComponent<ChangeGenerationTutorialStagingParent>();
			if (stagingParent != null)
			{
				stagingParent.Boot(this);
			}
			break;
		case Page.StagingBaby:
			ChangeGenerationTutorialStagingBaby stagingBaby = backPageList[(int)Page.StagingBaby].GetComponent<ChangeGenerationTutorialStagingBaby>();
			if (stagingBaby != null)
			{
				stagingBaby.Boot(this);
			}
			break;
		case Page.UserSetting:
			ChangeGenerationTutorialUserSetting userSetting = backPageList[(int)Page.UserSetting].GetComponent<ChangeGenerationTutorialUserSetting>();
			if (userSetting != null)
			{
				userSetting.Boot(this);
			}
			break;
		default:
			break;
		}
	}

	public override void OnBackKey()
	{
		// The back key goes to the current page's controller; only the user-setting page falls
		// through to the base handler, and only when its CallBackKey returns false.
		switch (nowPage)
		{
		case Page.StagingParent:
			ChangeGenerationTutorialStagingParent stagingParent = backPageList[(int)Page.StagingParent].GetComponent<ChangeGenerationTutorialStagingParent>();
			if (stagingParent != null)
			{
				stagingParent.CallBackKey();
			}
			break;
		case Page.StagingBaby:
			ChangeGenerationTutorialStagingBaby stagingBaby = backPageList[(int)Page.StagingBaby].GetComponent<ChangeGenerationTutorialStagingBaby>();
			if (stagingBaby != null)
			{
				stagingBaby.CallBackKey();
			}
			break;
		case Page.UserSetting:
			ChangeGenerationTutorialUserSetting userSetting = backPageList[(int)Page.UserSetting].GetComponent<ChangeGenerationTutorialUserSetting>();
			if (userSetting != null)
			{
				if (userSetting.CallBackKey() == false)
				{
					base.OnBackKey();
				}
			}
			break;
		default:
			break;
		}
	}

	//=============================================================================================================
	// GET/SET変数
	//=============================================================================================================
	public bool isConnecting { get; private set; }

	//=============================================================================================================
	// APIコネクト用変数
	//=============================================================================================================
	/// <summary>
	/// API接続用
	/// </summary>
	private ApiConnect connect = null;
	//=============================================================================================================
	// 接続用API
	//=============================================================================================================
	/// <summary>
	/// 初代の世代交代情報の取得API読み込み
	/// </summary>
	public IEnumerator LoadFirstGenerationInfo()
	{
		// Waits for the account login and for any request already in flight before starting.
		while (!Account.Controller.IsLogon() || isConnecting)
		{
			yield return null;
		}
		if (connect != null)
		{
			connect = null;
		}
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.TUTORIAL_GEN_LOAD, true);
		connect.Start(true, true);
		// Set right after the request starts, so other coroutines that poll isConnecting wait
		// until this one ends.
		isConnecting = true;

		while (!connect.IsDone)
		{
			yield return null;
		}

		// Only a successful response with a top-level "tutorial" object sets parentUserData; any
		// other outcome leaves the previous value.
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;
			IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);
			if (data != null)
			{
				IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
				if (dic != null && dic.Contains("tutorial"))
				{
					parentUserData = dic["tutorial"] as IDictionary;
				}
			}
		}
		// Cleared on success and on failure alike, so a failed request does not block the next
		// one.
		isConnecting = false;
	}

	//設定されたジェンダーを送信してチュートリアルを進める
	private bool successSetGender = false;

	/// <summary>
	/// Unlike LoadFirstGenerationInfo, this does not wait for login, only for the busy flag.
	/// </summary>
	public IEnumerator SetFirstGender(int gender)
	{
		while (isConnecting)
		{
			yield return null;
		}
		if (connect != null)
		{
			connect = null;
		}
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.TUTORIAL_GEN_GENDER, true);

		connect.AddPostParam("gender", gender);
		connect.Start(true, true);
		isConnecting = true;
		// The indicator opens after the request starts and closes once it ends, whatever the
		// result.
		GameManager.OpenIndicator();

		while (!connect.IsDone)
		{
			yield return null;
		}
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			// The result is kept in a field that Co_DecideGender reads after this coroutine
			// returns.
			successSetGender = true;
		}
		else
		{
			successSetGender = false;
		}

		GameManager.CloseIndicator();
		isConnecting = false;
	}

	//設定されたユーザネームを送信してチュートリアルを進める
	private bool successSetUserName = false;
	/// <summary>
	/// Follows the same flow as SetFirstGender with a "name" post parameter; Co_DecideUserName
	/// reads successSetUserName afterwards.
	/// </summary>
	public IEnumerator SetUserName(string name)
	{
		while (isConnecting)
		{
			yield return null;
		}
		if (connect != null)
		{
			connect = null;
		}
		connect = new ApiConnect();
		connect.Init(ApiUrl.API_ID.TUTORIAL_GEN_NAME, true);
		connect.AddPostParam("name", name);

		connect.Start(true, true);
		isConnecting = true;
		GameManager.OpenIndicator();


		while (!connect.IsDone)
		{
			yield return null;
		}
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			successSetUserName = true;
		}
		else
		{
			successSetUserName = false;
		}

		GameManager.CloseIndicator();
		isConnecting = false;
	}



}
