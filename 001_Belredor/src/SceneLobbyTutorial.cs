/*
 * Plays the lobby tutorial over the lobby background. When the tutorial panel's finish callback
 * fires, FinishTutorial waits for logon and posts the tutorial-finish request with the indicator
 * up. Only on success does it call EndTutorial, which records the tracking event, closes the
 * indicator and fades to the lobby scene. The back key only confirms the tutorial dialog when it
 * is open.
 */
using System.Collections;
using UnityEngine;
using Torteza.Net;

public class SceneLobbyTutorial : NativeBaseScene
{
	// 背景イメージ
	[SerializeField]
	private OmBackgroundTextureAttach bgTexAttach;
	[SerializeField]
	private GameObject tutorialPanelParent;

	[SerializeField]
	private GameObject parentCamera;

	/// <summary>
	/// Returned by setTutorialPanel. OnBackKey reads its OmModalDialog.
	/// </summary>
	GameObject tutorialPanel = null;

	protected override void InitializeScene( bool isAutoLogin)
	{
		// 継承元の処理で最初はinvisibleにセットされているので解除
		base.InitializeScene(isAutoLogin);

		if (bgTexAttach != null) {
			// ロビーの背景イメージを読み込む
			bgTexAttach.Load(5, null);
		}
	}

	// 全ての初期化が完了しているか
	public override bool IsFinishedLoadScene()
	{
		// Readiness follows the background texture whenever the attach component exists.
		if (bgTexAttach != null) {
			return bgTexAttach.IsDone();
		}
		return base.IsFinishedLoadScene();
	}

	private void Start()
	{
		//======================================
		// Header / Footerの初期設定
		//======================================
		AttachHeaderObject(parentCamera.transform);
		AttachFooterObject(parentCamera.transform);

		//======================================
		Header.GetInstance().SetPanelDepth(1);
		//======================================
		Footer.GetInstance().SetPanelDepth(1);
		//======================================

		//BG,SEの停止
		Sound.GetInstance().StopBGM();

		// チュートリアルパネル表示
		tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(-8 , tutorialPanelParent.transform , () =>
		{
			// The panel's finish callback starts the finish request, and EndTutorial runs only
			// through that request's success callback.
			this.StartCoroutine(FinishTutorial(() =>
			{
				EndTutorial();
			}));
		}, null,null, true);
	}

	void EndTutorial()
	{
		// Om 計測タグ
		OmAdjust.SetAdjustEvent(OmAdjust.EVENT_TOKEN_INDEX.TUTORIAL);
		GameManager.CloseIndicator();

		//暗転開始
		GameManager.EndFade();
		GameManager.PlayFade(GameManager.Fade.BlackOut, 0.2f, () =>
		{
			//ロビーシーンに遷移
			GameManager.ChangeScene(GameManager.Scene.Lobby, GameManager.Fade.None, 0.5f, 0.0f, true);
		});
	}

	IEnumerator FinishTutorial(System.Action callback)
	{
		while (!Account.Controller.IsLogon())
		{
			yield return null;
		}

		ApiConnect connect = new ApiConnect();
		connect.Init(Web.ApiUrl.API_ID.TUTOTIAL_FINISH, true);
		connect.Start(true, true);

		//通信中ならぐるぐるOn
		GameManager.OpenIndicator();

		while (!connect.IsDone)
		{
			yield return null;
		}

		// 通信成功時
		if (connect.State == ApiConnect.STATE_SUCCESS)
		{
			// The callback runs only on success, so a failed request never leaves the tutorial
			// scene.
			if (callback != null)
			{
				callback();
			}
		}
	}

	/// <summary>
	/// Androidのバックキーが押された時呼ばれる
	/// </summary>
	public override void OnBackKey()
	{
		OmModalDialog tutoModal = tutorialPanel.GetComponent<OmModalDialog>();

		//ダイアログが開いていなければ何もしない
		if (tutoModal != null && tutoModal.IsOpened())
		{
			// Confirming the dialog stands in for the back key; when the dialog is closed, the key
			// does nothing.
			tutoModal.OnSelectedYes();
		}
	}

}
