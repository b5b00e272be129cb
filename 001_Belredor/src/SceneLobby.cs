/*
 * Runs the lobby (home) scene. It parses home API responses into the plain data classes, shows a
 * chain of opening popups, and routes buttons, the back key and socket events. Start sets up the
 * header, footer, stamp and player callbacks, then MakingScene waits for LoadLobbyData and opens
 * at most one of three things: the login bonus, the mission reward or the login notice. The close
 * handlers pass control along that order and end in LoginTouchGuardFalse, which lifts the touch
 * guard and only then loads the banner. LoadLobbyData and LoadHomeBannerData share the connect
 * field and the isConnecting flag, so each waits for the other's request to finish before sending
 * its own.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Belredor.Data;
using Belredor.Gui;
using Belredor.Socket;
using Torteza;
using Torteza.Net;

/// <summary>
/// One entry of login_bonus_rewards. equipmentType, manageId and rarity keep their defaults when
/// the avatar keys are absent, and nextHighlight stays null when there is no next_highlight object.
/// </summary>
public class LoginBonusReward
{
	public int id = 0;
	public int type = 0;
	public int count = 0;
	public int day = 0;
	public int loginBonusId = 0;
	public int loginBonusType = 0;
	public int isHighlight = 0;
	public LoginBonusNextHighlight nextHighlight;
	public int equipmentType = 0;
	public string manageId = null;
	public int rarity = 0;
}

/// <summary>
/// Filled only from next_highlight through JsonAccessor, so a missing key leaves that field 0.
/// </summary>
public class LoginBonusNextHighlight
{
	public int id = 0;
	public int type = 0;
	public int count = 0;
	public int day = 0;
}

/// <summary>
/// One login bonus sheet. The three sheet lists are empty rather than null when the response has no
/// dictionary for them, because ParseLoginBonusSheet returns an empty list for null.
/// </summary>
public class LoginBonusSheetInfo
{
	public string name = null;
	public int loginBonusId = 0;
	public int loginBonusType = 0;
	public string startTime = null;
	public string endTime = null;
	public List<LoginBonusSheetReward> currentSheet = new List<LoginBonusSheetReward>();
	public List<LoginBonusSheetReward> nextSheet1 = new List<LoginBonusSheetReward>();
	public List<LoginBonusSheetReward> nextSheet2 = new List<LoginBonusSheetReward>();
}

/// <summary>
/// isClear is derived from is_clear &gt; 0. The numeric highlight value is kept as read from
/// "highlight".
/// </summary>
public class LoginBonusSheetReward
{
	public int id = 0;
	public int type = 0;
	public int count = 0;
	public int day = 0;
	public int isHighlite = 0;
	public bool isClear = false;
	public int equipmentType = 0;
	public string manageId = null;
	public int rarity = 0;
}

/// <summary>
/// flag becomes true only when the response holds a mission_reward dictionary. MakingScene and
/// CloseLoginBonus use flag to decide whether to open the mission popup.
/// </summary>
public class HomeMissionReward
{
	public bool flag = false;
	public int id = 0;
	public int category = 0;
	public int clearCnt = 0;
	public int itemType = 0;
	public int itemId = 0;
	public int itemCnt = 0;
	public int level = 0;
	public int eventID = 0;
	public int avatarCategory = 0;
	public int rarity = 0;
	public int normalCnt = 0;
	public int dailyCnt = 0;
	public int stampCnt = 0;
	public string mngID = string.Empty;
}

/// <summary>
/// highlight is true only when the "highlight" value parses to exactly 1.
/// </summary>
public class BannerInfo
{
	public string type = null;
	public string bannerName = null;
	public string link = null;
	public bool highlight = false;
}

public class SceneLobby : NativeBaseScene
{
	// 背景イメージ
	[SerializeField]
	private OmBackgroundTextureAttach bgTexAttach = null;
	/// <summary>
	/// Stays -1 until InitializeScene starts the background load. IsFinishedLoadScene waits on the
	/// texture only when this is 0 or more.
	/// </summary>
	private int backgroundId = -1;
	[SerializeField]
	private HomeStampInput stampInput = null;
	private HomePlayerManager playerManager = null;

	/// <summary>
	/// A non-empty list makes MakingScene open the login bonus before anything else.
	/// </summary>
	public List<LoginBonusReward> loginBonusRewardList = new List<LoginBonusReward>();
	public List<LoginBonusSheetInfo> loginBonusSheetInfoList = new List<LoginBonusSheetInfo>();
	[SerializeField]
	private LoginBonusMain loginBonus = null;
	/// <summary>
	/// Filled by LoadLobbyData. Its flag decides whether the mission popup opens after the login
	/// bonus.
	/// </summary>
	public HomeMissionReward MissionReward = new HomeMissionReward();
	[SerializeField]
	private MissionReward Mission = null;
	[SerializeField]
	private GameObject ParentCamera;
	[SerializeField]
	private GameObject LoginTouchGuard;
	[SerializeField]
	private GameObject BattleTutorialIcon;

	// ホーム告知系
	[SerializeField]
	private GameObject HomeNoticePopupObj;

	// お知らせ
	[SerializeField, Header("お知らせ")]
	private GameObject NoticePrefab;
	/// <summary>
	/// Set when the login notice is opened. While it is non-null, OnBackKey forwards the key to its
	/// LobbyNotice.
	/// </summary>
	private GameObject NoticePrefabInstance;
	/// <summary>
	/// Set in LoadLobbyData whenever a login_bonus_rewards dictionary exists, even an empty one.
	/// CloseMissionReward clears it once the notice is shown, so the notice opens only once.
	/// </summary>
	public bool LoginNoticeFlag = false;

	// バナー関連
	[SerializeField, Header("バナー関連")]
	private GameObject bannerParent;
	[SerializeField]
	private GameObject bannerObject;
	/// <summary>
	/// Appended to by LoadHomeBannerData. BannerLoad builds a banner only when this list is
	/// non-empty.
	/// </summary>
	public List<BannerInfo> homeBannerInfo = new List<BannerInfo>();
	[SerializeField]
	private GameObject infomationParent;
	[SerializeField]
	private GameObject infomationObject;

	// プロフィールをはじめとする画面構成
	[SerializeField, Header("プロフィール関連")]
	private GameObject ProfilePrefab;
	/// <summary>
	/// While this is non-null, OnOpenProfile refuses to open another profile. OnCloseProfile clears
	/// it.
	/// </summary>
	private GameObject ProfilePrefabInstance;

	// マッチング関連
	[SerializeField, Header("マッチング関連")]
	private HomeMachingDialog matchingDialog = null;

	// 共闘関連
	[SerializeField, Header("共闘関連")]
	private GameObject matchingRequst = null;

	// コネクション
	private ApiConnect connect;
	// コネクト制御
	private bool isConnecting = false;

	[HideInInspector]
	public int gender;
	/// <summary>
	/// Set from is_ikeike_zone &gt; 0 in LoadLobbyData. It picks the BGM in MakingScene, so it is
	/// only valid after that load finishes.
	/// </summary>
	[HideInInspector]
	public bool isIkeikeZone;

	/// <summary>
	/// The header/footer flag is set before base.InitializeScene runs.
	/// </summary>
	protected override void InitializeScene( bool isAutoLogin)
	{
		OmGlobalValues.GetInstance().SetUsedHeaderFooter(true);
		// 継承元の処理で最初はinvisibleにセットされているので解除
		base.InitializeScene(isAutoLogin);

		if (bgTexAttach != null) {
			// ロビーの背景イメージを読み込む
			backgroundId = 5;
			// backgroundId is assigned before Load so that IsFinishedLoadScene starts tracking
			// this texture.
			bgTexAttach.Load(backgroundId, null);
		}
	}

	public override void DestroyScene()
	{
		base.DestroyScene();
		if (bgTexAttach != null)
		{
		}
	}

	// 全ての初期化が完了しているか
	public override bool IsFinishedLoadScene()
	{
		// Once a background load has started, scene readiness follows the texture alone. Otherwise
		// the base class decides.
		if (backgroundId >= 0 && bgTexAttach != null){
			return bgTexAttach.IsDone();
		}
		return base.IsFinishedLoadScene();
	}

	private void Start()
	{

		// The guard stays on through data loading and the opening popups. Only
		// LoginTouchGuardFalse turns it off.
		LoginTouchGuard.SetActive(true);

		//======================================
		// Header / Footerの初期設定
		//======================================
		AttachHeaderObject(ParentCamera.transform);
		AttachFooterObject(ParentCamera.transform);
		//======================================
		Header.GetInstance().SetPanelDepth(7);
		// Both panels get depth 7 after being attached under ParentCamera.
		Header.GetInstance().AccessHeader(true);
		//======================================
		Footer.GetInstance().SetPanelDepth(7);
		//======================================

		loginBonus.gameObject.SetActive(false);

		//===================================
		// スタンプ関連の設定（footerのすぐ下の実装物）
		//===================================
		if (stampInput != null)
		{
			// A stamp picked in the input window is forwarded to OnSelectedStamp, which sends it
			// through playerManager.
			stampInput.CallbackSelectedStamp = OnSelectedStamp;
		}
		// playerManager may be missing from this GameObject. Every handler that uses it checks for
		// null first.
		playerManager = GetComponent<HomePlayerManager>();
		if( playerManager != null )
		{
			// A long press on a player opens that player's profile. A click opens the matching
			// confirmation dialog.
			playerManager.SetCallbackLongPress(OnOpenProfile);
			playerManager.SetCallbackClick(OnOpenMatchingDialog);
		}

		//==========================================
		// 加入共闘コード入力状態であればフラグオン
		//==========================================
		matchingRequst.gameObject.SetActive(HomeSocketManager.IsInputedUserCode());

		OmGlobalValues.GetInstance().ClearTutorialStep();

		// Scene building runs as a coroutine because it waits on network requests across frames.
		StartCoroutine(MakingScene());
	}

	// アプリケーションがバックグラウンドから復帰する際に通知
	void OnApplicationPause(bool pauseStatus)
	{
		// This runs only on resume (pauseStatus false). The request button is shown only if the
		// socket is still connected and a user code was entered; otherwise it is hidden.
		if (!pauseStatus)
		{
			// ソケット接続中であればOK
			if (HomeSocketManager.IsConnected())
			{
				matchingRequst.gameObject.SetActive(HomeSocketManager.IsInputedUserCode());
			}
			else
			{
				matchingRequst.gameObject.SetActive(false);
			}
		}
	}

	// バナー情報の準備が出来次第ロード
	private IEnumerator BannerLoad()
	{
		// Waits for the banner request to finish. It can start only after any lobby request has
		// cleared isConnecting.
		yield return StartCoroutine(LoadHomeBannerData());

		// バナーがある場合
		if(homeBannerInfo.Count > 0)
		{
			// バナーの生成
			var bannerObj = NGUITools.AddChild(bannerParent, bannerObject);
			// The new child takes the parent's layer so it is drawn by the same camera as the rest
			// of the parent's UI.
			GameObjectUtility.SetLayer(bannerObj, bannerParent.layer);

			// 座標を設定
			bannerObj.transform.localPosition = new Vector3(-100, 370, 0);

			// バナースクリプト取得し初期化処理呼び出し
			var banner = bannerObj.GetComponent<Banner>();
			if(banner != null)
			{
				// The banner gets the whole list. Clicks come back through three callbacks, one
				// per link kind: information page, gasha scene or quest select.
				banner.Boot(homeBannerInfo);
				banner.callbackLinkInfo = Co_SelectBannerInfomation;
				banner.callbackLinkGasha = Co_SelectBannerGasha;
				banner.callbackLinkQuest = Co_SelectBannerQuest;
			}
		}

	}

	/// <summary>
	/// LoadLobbyData must finish first, because it sets isIkeikeZone for the BGM choice and fills
	/// the lists that pick the first popup.
	/// </summary>
	private IEnumerator MakingScene()
	{
		yield return StartCoroutine(LoadLobbyData());

		if (isIkeikeZone)
		{
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_03);
		}
		else
		{
			Sound.GetInstance().PlayBGM(Sound.BGM_ID.ID_02);
		}

		// Only one branch runs here. Later popups are reached through the close callbacks.
		if (loginBonusRewardList != null && loginBonusRewardList.Count > 0)
		{
			//ログインボーナスがある場合は、報酬一覧を表示
			loginBonus.gameObject.SetActive(true);
			loginBonus.Boot(this);
		}
		else if (MissionReward.flag)
		{
			Mission.CallBack = CloseMissionReward;
			Mission.Open();
		}
		else if(LoginNoticeFlag)
		{
			// Reached when the login_bonus_rewards dictionary was present but empty:
			// LoginNoticeFlag is true while the list has no entries, so the notice opens directly.
			CloseMissionReward();
		}
		else
		{
			LoginTouchGuardFalse();
		}
	}

	/// <summary>
	/// ログインボーナスが終わったら呼び出す
	/// </summary>
	public void CloseLoginBonus()
	{
		// Called when the login bonus finishes. It hides the panel and continues the chain with
		// the same choice MakingScene makes after the bonus.
		loginBonus.gameObject.SetActive(false);

		if (MissionReward.flag)
		{
			Mission.CallBack = CloseMissionReward;
			Mission.Open();
		}
		else if (LoginNoticeFlag)
		{
			CloseMissionReward();
		}
		else
		{
			LoginTouchGuardFalse();
		}
	}

	/// <summary>
	/// お知らせを表示
	/// </summary>
	public void CloseMissionReward()
	{
		// Despite its name, this shows the login notice. The close callback is registered before
		// Boot, so closing the notice lifts the touch guard. Clearing the flag stops the notice
		// from opening twice.
		if (LoginNoticeFlag)
		{
			LobbyNotice.SetLobbyNoticeCloseCallback(LoginTouchGuardFalse);
			NoticePrefabInstance = (GameObject)Instantiate(NoticePrefab);
			NoticePrefabInstance.transform.SetParent(ParentCamera.transform, false);
			NoticePrefabInstance.GetComponent<LobbyNotice>().Boot();
			LoginNoticeFlag = false;
		}
		else
		{
			LoginTouchGuardFalse();
		}
	}

	/// <summary>
	/// Banner loading starts here, so banners appear only after the opening popups are done.
	/// </summary>
	public void LoginTouchGuardFalse()
	{
		LoginTouchGuard.SetActive(false);
		StartCoroutine(BannerLoad());
	}

	// バナークリック情報
	private void Co_SelectBannerInfomation(string linkStr)
	{
		// The banner's link string is passed on to open the information page at that link.
		CallInfomationObject(linkStr);
	}
	private void Co_SelectBannerGasha()
	{
		// 暗転
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, delegate()
		{
			GameManager.ChangeScene(GameManager.Scene.Gasha, GameManager.Fade.None, 0.5f, 0.0f, true);
		});
	}
	private void Co_SelectBannerQuest()
	{
		// マルチセレクトシーンに遷移
		GameManager.StartConnectting(GameManager.Scene.MultiSelect, GameManager.Fade.None, 0.5f, 0.0f, true);
		return;
	}

	// バナークリックで開く等、情報ページを開く
	private void CallInfomationObject(string linkStr = null)
	{
		// The page is added as an NGUI child of infomationParent. With no link it opens the
		// default page; otherwise it opens at the given link.
		var infomationObjectInstance = NGUITools.AddChild(infomationParent, infomationObject);
		if(infomationObjectInstance != null)
		{
			infomationObjectInstance.transform.localPosition = Vector3.zero;
			LobbyNotice ln = infomationObjectInstance.GetComponent<LobbyNotice>();
			if(ln != null)
			{
				if (string.IsNullOrEmpty(linkStr))
				{
					ln.Boot();
				}
				else
				{
					ln.BootWithLink(linkStr);
				}
			}
		}
	}

	/// <summary>
	/// 能力ボードボタン押下時
	/// </summary>
	public void OnAbilityBordButton()
	{
		//暗転開始
		GameManager.EndFade();
		// EndFade clears any running fade before a new blackout starts. The scene change runs as
		// the fade-complete callback. The other scene buttons below use the same pattern.
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChangeSceneAbilityBord);
	}

	private void ChangeSceneAbilityBord()
	{
		GameManager.ChangeScene(GameManager.Scene.AbirityBord, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// 対戦ボタン押下時
	/// </summary>
	public void OnBattleButton()
	{
		//暗転開始
		GameManager.EndFade();
		// Same fade-then-change pattern, targeting battle select.
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChangeSceneBattleSelect);
	}

	/// <summary>
	/// 対戦シーンへ遷移
	/// </summary>
	private void ChangeSceneBattleSelect()
	{
		GameManager.ChangeScene(GameManager.Scene.BattleSelect, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// 装備ボタン押下時
	/// </summary>
	public void OnEquipmentButton()
	{
		//暗転開始
		GameManager.EndFade();
		// Same fade-then-change pattern, targeting the equipment scene.
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChangeSceneEquipment);
	}

	private void ChangeSceneEquipment()
	{
		GameManager.ChangeScene(GameManager.Scene.Equipment, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	/// <summary>
	/// スタンプ押下
	/// </summary>
	/// <param name="stampNumber"></param>
	public void OnSelectedStamp(int stampNumber)
	{
		if(playerManager != null)
		{
			// The stamp is sent only when playerManager exists; otherwise the selection is
			// dropped.
			playerManager.SendStampFromMyself(stampNumber);
		}
	}

	public void OnOpenProfile(string userId)
	{
		int id = 0;
		// IDs that are not numeric are ignored, and so are long presses while a profile is already
		// open. For example, "123" opens profile 123, while "abc" does nothing.
		if (int.TryParse(userId, out id) && ProfilePrefabInstance == null)
		{
			Profile.SetUserID(id);

			// プロフィール
			ProfilePrefabInstance = (GameObject)Instantiate(ProfilePrefab);
			ProfilePrefabInstance.transform.SetParent(ParentCamera.transform, false);
			// The profile object is parented under ParentCamera with its local transform kept,
			// since SetParent is called with false.
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_01);
		}
	}

	// プロフィール画面クローズ時のコールバック
	public override void OnCloseProfile()
	{
		// マイプロフィール編集したかもしれないので最新情報書き換え
		if (playerManager != null)
		{
			// The player's own profile may have been edited, so the displayed info is refreshed on
			// close.
			playerManager.UpdateMyselfInfo();
		}

		if (ProfilePrefabInstance != null)
		{
			// Clearing the reference lets the next long press open a profile again.
			ProfilePrefabInstance = null;
		}
	}

	public void OnChangeKitsunekoScene()
	{
		//暗転開始
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.15f, ChangeSceneKitsuneko);
	}

	private void ChangeSceneKitsuneko()
	{
		GameManager.ChangeScene(GameManager.Scene.Kitsuneko, GameManager.Fade.None, 0.5f, 0.0f, true);
	}

	// マッチングしますか？ダイアログを開く
	public void OnOpenMatchingDialog(Belredor.Data.PlayerData playerData)
	{
		if (matchingDialog != null)
		{
			// The quest name shown in the dialog comes from the tapped player's data.
			string questStr = playerData.QuestName;
			matchingDialog.OpenConfirmDialog(playerData, questStr);
		}
	}

	/// <summary>
	/// Androidのバックキーが押された時呼ばれる
	/// </summary>
	public override void OnBackKey()
	{
		//ヘッダのバックキー処理
		if (OnBackKeyHeader())
		{
			// The header handles the key first. When it consumes the key, nothing below runs. The
			// branches that follow are checked in a fixed priority order, and only the first match
			// acts.
			return;
		}
		// ホーム告知のポップアップを取得
		HomeNoticePopup homeNoticePopup = HomeNoticePopupObj.GetComponent<HomeNoticePopup>();

		// プレゼントボックスの表示中なら
		if (homeNoticePopup.InstancePresentBox != null)
		{
			// オブジェクトを探して、存在するならするなら
			GameObject obj = GameObject.Find("PresentBox(Clone)");
			// The popup is found by the name Unity gives an instantiated prefab. If no such object
			// exists, the key is consumed with no effect.
			if (obj)
			{
				obj.GetComponent<PresentBox>().OnBackKey();
			}

		}	// プロポーズ一覧の表示中なら
		else if (homeNoticePopup.InstanceProposeList != null)
		{
			// オブジェクトを探して、存在するならするなら
			GameObject obj = GameObject.Find("ProposeList(Clone)");
			if (obj)
			{
				obj.GetComponent<ProposeList>().OnBackKey();
			}

		}	// お知らせ一覧の表示中なら
		else if (homeNoticePopup.InstanceLobbyNotice != null)
		{
			// オブジェクトを探して、存在するならするなら
			GameObject obj = GameObject.Find("LobbyNotice(Clone)");
			if (obj)
			{
				obj.GetComponent<LobbyNotice>().OnBackKey();
			}

		}
		else if (homeNoticePopup.myHomeNoticePopup.isBackKey())
		{
			// お知らせポップアップが表示中なら閉じる
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
			// The notice popup is closed only when it reports that it accepts the back key.
			homeNoticePopup.CloseHomeNoticePopup();
		}
		else if(stampInput.isStampWindowShow())
		{
			// スタンプ表示中
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
			// An open stamp window is closed before any notice, profile or bonus underneath it.
			stampInput.OnCloseStampInputWindow();
		}
		else if (NoticePrefabInstance != null)
		{
			// お知らせ出てるとき
			NoticePrefabInstance.GetComponent<LobbyNotice>().OnBackKey();
		}
		else if (Mission.isBackKey())
		{
			// The mission popup handles the key itself when it says it can.
			Mission.OnBackKey();
		}
		else if (ProfilePrefabInstance != null)
		{
			//プロフィールが表示中なら
			ProfilePrefabInstance.GetComponent<Profile>().OnBackKey();
		}
		else if (loginBonus.gameObject.activeSelf)
		{
			//ログインボーナスが表示中なら
			loginBonus.CallOnBackKey();
		}
		else if (matchingRequst.GetComponent<FightButton>().isBackKey())
		{
			// 共闘募集中なら中止の問い合わせだすからここで処理終了
			matchingRequst.GetComponent<FightButton>().OnBackKey();
		}
		else
		{
			Sound.GetInstance().PlaySE(Sound.SE_ID.ID_02);
			// Nothing else took the key, so the base scene behaviour runs, with the close sound.
			base.OnBackKey();
		}
	}

	/// <summary>
	/// 指定プレイヤーに移動命令通知受け取り
	/// </summary>
	/// <param name="userId">プレイヤーを特定するユーザーID</param>
	/// <param name="movePos">移動先座標</param>
	public override void OnReceiveMoveToForHome(string userId, Vector3 movePos)
	{
		if (playerManager != null)
		{
			// Moves the named player's avatar to the received position, if playerManager exists.
			playerManager.MoveForTargetPlayer(userId, movePos);
		}
	}

	/// <summary>
	/// 共闘マッチングリクエストの受け取り
	/// </summary>
	public override void OnReceiveMatchingRequest(IDictionary jsonData)
	{
		// The request button is refreshed only when playerManager exists. jsonData is not read
		// here.
		if (playerManager != null)
		{
			//---------------------------------------
			// まずは自分自身が加入可能な状態かのLock解除
			//---------------------------------------
			matchingRequst.gameObject.SetActive(HomeSocketManager.IsInputedUserCode());
		}
	}

	/// <summary>
	/// マッチング時間切れ切れ受信
	/// </summary>
	public override void OnReceiveTimeOverMatching()
	{
		// After a timeout, the button shows again only if a user code is still entered.
		matchingRequst.gameObject.SetActive(HomeSocketManager.IsInputedUserCode());
	}

	/// <summary>
	/// マッチング受付ONステータスを受信
	/// </summary>
	public override void OnReceiveMatchingStatusOn(string userId, string questName, string userCode)
	{
		if (playerManager != null)
		{
			// Marks the player as accepting matches, with the quest name and user code shown on
			// them.
			playerManager.SetEnabledMatchingStatus(userId, questName, userCode, true);
		}
	}

	/// <summary>
	/// マッチング受付OFFステータスを受信
	/// </summary>
	public override void OnReceiveMatchingStatusOff(string userId)
	{
		if (playerManager != null)
		{
			// Turning the status off clears the quest name and user code to empty strings.
			playerManager.SetEnabledMatchingStatus(userId, string.Empty, string.Empty, false);
		}
	}

	/// <summary>
	/// スタンプの受け取り
	/// </summary>
	/// <param name="userId">プレイヤーを特定するユーザーID</param>
	/// <param name="stampNumber">スタンプ番号</param>
	public override void OnReceiveStampForHome(string userId, int stampNumber)
	{
		if (playerManager != null)
		{
			// Shows the stamp above the player with this ID.
			playerManager.OpenStampByUserId(userId, stampNumber);
		}
	}

	/// <summary>
	/// 追加プレイヤーの情報を受信
	/// </summary>
	/// <param name="userId">プレイヤーを特定するユーザーID</param>
	public override void OnReceiveAddPlayerForHome(string userId)
	{
		// 追加処理
		if (playerManager != null)
		{
			// Adds the joining player to the lobby view.
			playerManager.AddLobbyPlayer(userId);
		}
	}

	/// <summary>
	/// 同じ部屋にいるプレイヤーの情報を受信
	/// </summary>
	/// <param name="userId">プレイヤーを特定するユーザーID</param>
	public override void OnReceiveRemovePlayerForHome(string userId)
	{
		// 退出処理
		if (playerManager != null)
		{
			// Removes the player who left from the lobby view.
			playerManager.RemoveLobbyPlayer(userId);
		}
	}

	/// <summary>
	/// エラーの処理を行う
	/// </summary>
	public override void OnReceiveError(IDictionary jsonData)
	{
		GameManager.CloseIndicator();
		// error_code defaults to 0 when the key is missing. The whole payload is passed to the
		// dialog.
		var errorCode = JsonAccessor.TryGetValueJ(jsonData, "error_code", 0);
		OmErrorDialogManager.Open(errorCode, jsonData);
		GameManager.CloseIndicator();
	}

	/// <summary>
	/// Waits until the account is logged on and no other request holds isConnecting. It then claims
	/// the flag right after starting its request, so the banner request waits for this one.
	/// </summary>
	public IEnumerator LoadLobbyData()
	{
		while (!Account.Controller.IsLogon() || isConnecting)
		{
			yield return null;
		}

		if (connect != null)
		{
			connect = null;
		}
		connect = new ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.HOME_TOP, true);
		connect.Start(true, true);
		isConnecting = true;

		// The indicator stays up for the whole request and is closed at the end, whether or not
		// the request succeeded.
		GameManager.OpenIndicator();
		while (!connect.IsDone)
		{
			yield return null;
		}

		// On failure nothing is parsed. The lists and MissionReward keep their current values, so
		// on a first load MakingScene goes straight to LoginTouchGuardFalse.
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;

			var homeResult = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;

			if (homeResult != null)
			{
				// gender is read with int.Parse, so the key must exist and hold an integer.
				gender = int.Parse(homeResult["gender"].ToString());

				IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
				if (dic != null && dic.Contains("login_bonus_rewards"))
				{
					IDictionary rewardDic = dic["login_bonus_rewards"] as IDictionary;
					if (rewardDic != null)
					{
						foreach (string rewardStr in rewardDic.Keys)
						{
							IDictionary rewardInfo = rewardDic[rewardStr] as IDictionary;

							LoginBonusReward reward = new LoginBonusReward();
							// These seven keys are read with int.Parse and must all be present.
							// The avatar keys below are optional.
							reward.id = int.Parse(rewardInfo["id"].ToString());
							reward.type = int.Parse(rewardInfo["type"].ToString());
							reward.count = int.Parse(rewardInfo["cnt"].ToString());
							reward.day = int.Parse(rewardInfo["day"].ToString());
							reward.loginBonusId = int.Parse(rewardInfo["login_bonus_id"].ToString());
							reward.loginBonusType = int.Parse(rewardInfo["login_bonus_type"].ToString());
							reward.isHighlight = int.Parse(rewardInfo["highlight"].ToString());

							// アバター情報
							if (rewardInfo.Contains("avatar_category"))
							{
								reward.equipmentType = int.Parse(rewardInfo["avatar_category"].ToString());
							}
							if (rewardInfo.Contains("mng_id"))
							{
								reward.manageId = rewardInfo["mng_id"].ToString();
							}
							if (rewardInfo.Contains("rarity"))
							{
								reward.rarity = int.Parse(rewardInfo["rarity"].ToString());
							}
							// 次の累計ボーナス
							IDictionary nextInfo = rewardInfo["next_highlight"] as IDictionary;
							if (nextInfo != null)
							{
								reward.nextHighlight = new LoginBonusNextHighlight();
								reward.nextHighlight.id = JsonAccessor.TryGetValueJ(nextInfo, "id", 0);
								reward.nextHighlight.type = JsonAccessor.TryGetValueJ(nextInfo, "type", 0);
								reward.nextHighlight.count = JsonAccessor.TryGetValueJ(nextInfo, "cnt", 0);
								reward.nextHighlight.day = JsonAccessor.TryGetValueJ(nextInfo, "day", 0);
							}

							loginBonusRewardList.Add(reward);
						}
						// The notice flag follows the presence of the dictionary, not the number
						// of rewards in it.
						LoginNoticeFlag = true;
					}
				}

				// The tutorial icon is changed only when is_first_battle is present. Any value
				// above 0 shows it.
				if(homeResult.Contains("is_first_battle"))
				{
					// 初戦フラグ取得
					int newBattleFlag = JsonAccessor.TryGetValueJ(homeResult, "is_first_battle", 0);
					if (newBattleFlag > 0)
					{
						// 初戦
						BattleTutorialIcon.SetActive(true);
					}
					else
					{
						// 初戦以外
						BattleTutorialIcon.SetActive(false);
					}
				}

				// イケイケゾーン中はBGMを変える
				isIkeikeZone = JsonAccessor.TryGetValueJ(homeResult, "is_ikeike_zone", 0) > 0;

				// ログインボーナスのシート情報
				IDictionary sheetDic = homeResult["login_bonus_sheet_info_list"] as IDictionary;
				// Each key of login_bonus_sheet_info_list is one sheet. Its three sheet
				// dictionaries are parsed separately.
				if (sheetDic != null)
				{
					foreach (string sheetStr in sheetDic.Keys)
					{
						IDictionary sheetInfo = sheetDic[sheetStr] as IDictionary;
						LoginBonusSheetInfo sheet = new LoginBonusSheetInfo();
						sheet.name = JsonAccessor.TryGetValueJ<string>(sheetInfo, "name", null);
						sheet.loginBonusId = JsonAccessor.TryGetValueJ(sheetInfo, "login_bonus_id", 0);
						sheet.loginBonusType = JsonAccessor.TryGetValueJ(sheetInfo, "login_bonus_type", 0);
						sheet.startTime = JsonAccessor.TryGetValueJ<string>(sheetInfo, "start_time", null);
						sheet.endTime = JsonAccessor.TryGetValueJ<string>(sheetInfo, "end_time", null);
						sheet.currentSheet = ParseLoginBonusSheet(sheetInfo["current_sheet"] as IDictionary);
						sheet.nextSheet1 = ParseLoginBonusSheet(sheetInfo["next_sheet1"] as IDictionary);
						sheet.nextSheet2 = ParseLoginBonusSheet(sheetInfo["next_sheet2"] as IDictionary);
						loginBonusSheetInfoList.Add(sheet);
					}
				}

				// ミッション達成報酬
				IDictionary missionInfo = homeResult["mission_reward"] as IDictionary;
				// A present mission_reward dictionary sets flag. Missing fields default to 0, or
				// to an empty string for mng_id.
				if (missionInfo != null)
				{
					MissionReward.flag = true;
					MissionReward.id = JsonAccessor.TryGetValueJ(missionInfo, "id", 0);
					MissionReward.category = JsonAccessor.TryGetValueJ(missionInfo, "category", 0);
					MissionReward.clearCnt = JsonAccessor.TryGetValueJ(missionInfo, "clear_cnt", 0);
					MissionReward.itemType = JsonAccessor.TryGetValueJ(missionInfo, "item_type", 0);
					MissionReward.itemId = JsonAccessor.TryGetValueJ(missionInfo, "item_id", 0);
					MissionReward.itemCnt = JsonAccessor.TryGetValueJ(missionInfo, "item_cnt", 0);
					MissionReward.level = JsonAccessor.TryGetValueJ(missionInfo, "level", 0);
					MissionReward.eventID = JsonAccessor.TryGetValueJ(missionInfo, "event_id", 0);
					MissionReward.avatarCategory = JsonAccessor.TryGetValueJ(missionInfo, "avatar_category", 0);
					MissionReward.rarity = JsonAccessor.TryGetValueJ(missionInfo, "rarity", 0);
					MissionReward.normalCnt = JsonAccessor.TryGetValueJ(missionInfo, "normal_cnt", 0);
					MissionReward.dailyCnt = JsonAccessor.TryGetValueJ(missionInfo, "daily_cnt", 0);
					MissionReward.stampCnt = JsonAccessor.TryGetValueJ(missionInfo, "stamp_cnt", 0);
					MissionReward.mngID = JsonAccessor.TryGetValueJ(missionInfo, "mng_id", string.Empty);
				}
			}

		}

		// Releasing the flag lets a waiting LoadHomeBannerData proceed.
		isConnecting = false;
		GameManager.CloseIndicator();

	}

	// ログインボーナスの1シート分の報酬
	private static List<LoginBonusSheetReward> ParseLoginBonusSheet(IDictionary sheetDic)
	{
		// A null sheet gives an empty list. Entries follow the dictionary's key enumeration order.
		List<LoginBonusSheetReward> list = new List<LoginBonusSheetReward>();
		if (sheetDic == null)
		{
			return list;
		}
		foreach (string key in sheetDic.Keys)
		{
			IDictionary info = sheetDic[key] as IDictionary;
			LoginBonusSheetReward reward = new LoginBonusSheetReward();
			reward.id = JsonAccessor.TryGetValueJ(info, "id", 0);
			reward.type = JsonAccessor.TryGetValueJ(info, "type", 0);
			reward.count = JsonAccessor.TryGetValueJ(info, "cnt", 0);
			reward.day = JsonAccessor.TryGetValueJ(info, "day", 0);
			reward.isHighlite = JsonAccessor.TryGetValueJ(info, "highlight", 0);
			// is_clear 1 gives true; 0 or a missing key gives false.
			reward.isClear = JsonAccessor.TryGetValueJ(info, "is_clear", 0) > 0;
			reward.equipmentType = JsonAccessor.TryGetValueJ(info, "avatar_category", 0);
			reward.manageId = JsonAccessor.TryGetValueJ<string>(info, "mng_id", null);
			reward.rarity = JsonAccessor.TryGetValueJ(info, "rarity", 0);
			list.Add(reward);
		}
		return list;
	}

	// ホームバナーのデータ取得
	private IEnumerator LoadHomeBannerData()
	{
		// Uses the same logon and isConnecting gate as LoadLobbyData, and opens no indicator.
		while (!Account.Controller.IsLogon() || isConnecting)
		{
			yield return null;
		}

		if (connect != null)
		{
			connect = null;
		}

		connect = new ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.HOME_BANNER, true);
		// The banner API is asked for the "home" banner set.
		connect.AddPostParam("type", "home");
		connect.Start(true, true);
		isConnecting = true;

		while (!connect.IsDone)
		{
			yield return null;
		}

		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			string jsonStr = connect.ResponseJson;

			var homeResult = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;

			if (homeResult != null)
			{
				IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
				if (dic != null && dic.Contains("banner"))
				{
					IDictionary bannerDic = dic["banner"] as IDictionary;
					if (bannerDic != null)
					{
						foreach (string bannerStr in bannerDic.Keys)
						{
							IDictionary bannerInfo = bannerDic[bannerStr] as IDictionary;
							BannerInfo homeBanner = new BannerInfo();
							// type, banner, link and highlight must all be present, since each
							// value is converted with ToString or int.Parse.
							homeBanner.type = bannerInfo["type"].ToString();
							homeBanner.bannerName = bannerInfo["banner"].ToString();
							homeBanner.link = bannerInfo["link"].ToString();
							// For example, "1" gives true, while "0" or "2" gives false.
							homeBanner.highlight = int.Parse(bannerInfo["highlight"].ToString()) == 1 ? true : false;

							homeBannerInfo.Add(homeBanner);
						}
					}
				}
			}

		}

		// Clears the flag whether or not the request succeeded.
		isConnecting = false;
	}

}
