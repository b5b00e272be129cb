/*
 * Tutorial version of the multiplayer result screen. It fetches the result through the
 * TUTORIAL_RESULT API and registers itself as a battle socket observer, so socket messages arrive
 * in OnRecieve. After the next button, a white fade swaps the result panel for syncUi. In the find
 * branch, proposing stays disabled until syncUi's find-mark animation ends; then a tutorial panel
 * is shown once. Confirming that panel sets isTutorialPanelAfter and shows dark_BG, after which
 * OnConfirmPropose goes straight to the ProposeTutorial success scene with both players' info.
 * Time-up does nothing, and a server error sets End, where UpdateState closes the socket and
 * removes the observer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Net;
using MiniJSON;
using Torteza.SocketIO;
using Torteza.Resource;
using Belredor.Data;
using Belredor.Battle;

/// <summary>
/// シーンマルチバトルリザルト(チュートリアル用).
/// </summary>
public class SceneMultiBattleResultTutorial : SceneBaseBattleResult, IReceiveMessageObserver
{
    /// <summary>
    /// ポップアップパネルオブジェクト.
    /// </summary>
    [SerializeField]
    private GameObject popPanelGameObj;

    /// <summary>
    /// バトルリザルトオブジェクト.
    /// </summary>
    [SerializeField]
    private GameObject battleResultGameObj;

    /// <summary>
    /// 告白ボタン.
    /// </summary>
    [SerializeField]
    private UISprite proposeButton;

    /// <summary>
    /// 発見リザルトUI.
    /// </summary>
    [SerializeField]
    private ResultSynchronizedUI syncUi;

    /// <summary>
    /// 告白受信の演出ダイアログ.
    /// </summary>
    [SerializeField]
    private OmModalDialog receiveDialog;

    /// <summary>
    /// 告白時間切れの演出ダイアログ.
    /// </summary>
    [SerializeField]
    private OmModalDialog noResponseDialog;

    /// <summary>
    /// 告白ダイアログ.
    /// </summary>
    [SerializeField]
    private OmModalDialog proposeDialog;

    /// <summary>
    /// バトル選択確認ダイアログ.
    /// </summary>
    [SerializeField]
    private OmModalDialog confirmBattleDialog;

    /// <summary>
    /// 告白された文字.
    /// </summary>
    [SerializeField]
    private UILabel receivedProposeWordLabel;

    /// <summary>
    /// バトル選択確認ダイアログ(時間切れ).
    /// </summary>
    [SerializeField]
    private OmModalDialog toBattleAutoDialog;

    /// <summary>
    /// リザルトのお知らせUI.
    /// </summary>
    [SerializeField]
    private ResultNoticeUI noticeUi;

    /// <summary>
    /// プロフィール画面根の親.
    /// </summary>
    [SerializeField]
    private Transform profileParentRoot;

    /// <summary>
    /// Parent transform for the tutorial panel created in UpdateState.
    /// </summary>
    [SerializeField]
    private UIPanel rootPanel;

    /// <summary>
    /// 暗転
    /// </summary>
    [SerializeField]
    private GameObject dark_BG;

    /// <summary>
    /// 相手の回答を受け付ける時間.
    /// </summary>
    private float timeUpSecAccessToReceivePage = 0;

    /// <summary>
    /// 告白拒否演出から抜ける時間.
    /// </summary>
    private float timeUpSecChangeToNoneResponse = 0;

    /// <summary>
    /// 結果オープンフラグ.
    /// </summary>
    private bool isOpenedSyncResult = false;

    /// <summary>
    /// プロフィールプレハブ.
    /// </summary>
    private Object profilePrefab;

    /// <summary>
    /// プロフィールオブジェクト.
    /// </summary>
    private GameObject profileWindowObj;

    /// <summary>
    /// チュートリアルパネル_告白の前.
    /// </summary>
    private bool isTutorialPanelAfter = false;

    /// <summary>
    /// 告白前のチュートリアルパネル.
    /// </summary>
    private GameObject tutorialPanel;

    /// <summary>
    /// 告白タイプ.
    /// </summary>
    private int proposeType = 1;

    /// <summary>
    /// 告白を受け取ったフラグ.
    /// </summary>
    private bool isReceivedPropose = true;

    /// <summary>
    /// ダイアログリスト.
    /// </summary>
    private List<OmModalDialog> dialogList = new List<OmModalDialog>();

    /// <summary>
    /// 告白時のチュートリアルパネルへの移行
    /// </summary>
    private bool isTutorialPanelBefore = true;

    /// <summary>
    /// バトル初期化.
    /// </summary>
    /// <param name="isAutoLogin">自動ログインフラグ.</param>
    protected override void InitializeScene(bool isAutoLogin)
    {
        // Passes the auto-login flag straight to the base class.
        base.InitializeScene(isAutoLogin);
    }

    /// <summary>
    /// 開始.
    /// </summary>
    private void Start()
    {
        // Inspector references are null-checked, so missing ones are skipped.
        if (fadePanel != null)
        {
            fadePanel.gameObject.SetActive(true);
        }

        if (syncUi != null)
        {
            // Stays hidden until a fade-out callback shows it under the white screen.
            syncUi.gameObject.SetActive(false);
        }

        if (popPanelGameObj != null)
        {
            popPanelGameObj.SetActive(true);
        }

        if (profilePrefab == null)
        {
            // Loaded once and reused by every OnOpenProfile call.
            profilePrefab = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Header/Profile/Profile");
        }

        // All five dialogs are registered for CloseOtherDialog.
        dialogList.Add(receiveDialog);
        dialogList.Add(noResponseDialog);
        dialogList.Add(proposeDialog);
        dialogList.Add(confirmBattleDialog);
        dialogList.Add(toBattleAutoDialog);
    }

    //----------------------------------------------------------------
    // オーバーライド.
    //----------------------------------------------------------------

    /// <summary>
    /// 開始.
    /// </summary>
    public override void StartScene()
    {
        // Registers this scene for socket messages, which arrive in OnRecieve. The registration is
        // removed in the End case of UpdateState.
        Belredor.Socket.BattleSocketManager.socketBattle.addObserver(this);
        base.StartScene();
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    protected override void Initialized()
    {
        if (fadePanel != null)
        {
            // The fade panel is activated again here, in addition to Start.
            fadePanel.gameObject.SetActive(true);
        }

        // リザルトタイマー.
        timeUpLabel = resultTimeLabel;

        // Every item clear icon and drop icon is hidden until the result data arrives.
        foreach (UITexture icon in itemClearIcons)
        {
            icon.gameObject.SetActive(false);
        }

        foreach (UITexture icon in itemDropIcons)
        {
            icon.gameObject.SetActive(false);
        }

        // Creates a new ApiConnect bound to TUTORIAL_RESULT, starts it, and puts the scene in
        // WaitResultApi.
        resultApi = new ApiConnect();

        resultApi.Init(Web.ApiUrl.API_ID.TUTORIAL_RESULT, true);
        resultApi.Start(false, true);
        state = State.WaitResultApi;

        // Read with the same default of 1 as the non-tutorial scene.
        proposeType = GetParamInt(KEY_PROPOSE_TYPE, 1);
    }

    /// <summary>
    /// 状態更新.
    /// </summary>
    protected override void UpdateState()
    {
        base.UpdateState();

        switch (state)
        {
            case State.WaitNext:
                break;
            case State.ToProposeFind:
                // Runs once: after the find-mark animation ends, the tutorial panel (id -5) is
                // created under rootPanel and proposing is enabled. Clearing isTutorialPanelBefore
                // stops it from repeating on later frames. The closing lambda clears the
                // tutorialPanel reference, and confirming the panel runs tutorialPanelConfirm.
                if (isTutorialPanelBefore == true && syncUi.IsFindMarkAnimationEnd())
                {
                    tutorialPanel = TutorialPanelController.getInstance().setTutorialPanel(-5, rootPanel.transform, tutorialPanelConfirm, () => { tutorialPanel = null; }, null, true);
                    syncUi.EnablePropose();
                    isTutorialPanelBefore = false;
                }

                break;
            case State.ToProposeNone:
                // The no-target branch moves to OpenedPropose once the fade-in has completed.
                if (isOpenedSyncResult == true)
                {
                    state = State.OpenedPropose;
                }

                break;
            case State.End:
                // Runs on every update while in End: it closes the socket and removes this
                // observer.
                Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
                Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
                break;
        }
    }

    /// <summary>
    /// リザルト演出終了時演出.
    /// </summary>
    protected override void OnEndResultView()
    {
        base.OnEndResultView();

        ShowNextToPropose();
    }

    /// <summary>
    /// バック処理.
    /// </summary>
    public override void OnBackKey()
    {
        // If the tutorial panel is open and its dialog accepts the back key, the key answers Yes
        // and nothing else runs.
        if (tutorialPanel != null)
        {
            OmModalDialog tmpDialog = tutorialPanel.GetComponent<OmModalDialog>();
            if (tmpDialog != null && tmpDialog.isBackKey())
            {
                tmpDialog.OnSelectedYes();
                return;
            }
        }


        // In the ToPropose states the back key calls OnConfirmPropose, which does nothing until
        // the tutorial panel has been confirmed.
        switch (state)
        {
            case State.WaitNext:
                OnToNextFromResult();
                break;

            case State.ToProposeFind:
            case State.ToProposeNone:
                OnConfirmPropose();
                break;
        }
    }

    /// <summary>
    /// ダイアログリスト他を閉じる.
    /// </summary>
    /// <param name="ignoreDialog">除外ダイアログ.</param>
    private void CloseOtherDialog(OmModalDialog ignoreDialog)
    {
        // Calls CloseNow on every registered dialog except ignoreDialog.
        foreach (OmModalDialog dialog in dialogList)
        {
            if (dialog != ignoreDialog)
            {
                dialog.CloseNow();
            }
        }
    }

    /// <summary>
    /// 次へ表示.
    /// </summary>
    private void ShowNextToPropose()
    {
        closeToNextButton.gameObject.SetActive(true);
        // Pops the button in from zero to full scale over 0.1s.
        closeToNextButton.transform.localScale = Vector3.zero;
        iTween.ScaleTo(closeToNextButton.gameObject, iTween.Hash("x", 1, "y", 1, "z", 1, "time", 0.1f, "islocal", true));
    }

    /// <summary>
    /// 時間切れ.
    /// </summary>
    public override void OnTimeUp()
    {
    }

    /// <summary>
    /// リザルト終了時の次に進む処理.
    /// </summary>
    public override void OnToNextFromResult()
    {
        // The branch depends on whether the result contains proposal info.
        if (resultData.HasProposeInfo())
        {
            ToProposeFind();
        }
        else
        {
            ToProposeNone();
        }
    }

    /// <summary>
    /// 告白出現へ行く.
    /// </summary>
    private void ToProposeFind()
    {
        if (syncUi != null)
        {
            // The second argument is true here; the non-tutorial scene passes false.
            syncUi.SetBattleResultData(resultData, true);
        }

        if (proposeTimeLabel != null)
        {
            // The timer display switches to the propose label.
            timeUpLabel = proposeTimeLabel;
        }

        // The state is set right away, and isOpenedSyncResult turns true only when the fade-in
        // callback runs.
        ShowFadeOut(OnFindTargetFadeOut);
        state = State.ToProposeFind;
        isOpenedSyncResult = false;
        // Proposing stays disabled until UpdateState shows the tutorial panel and calls
        // EnablePropose.
        syncUi.DisablePropose();
    }

    /// <summary>
    /// 告白出現無しへ行く.
    /// </summary>
    private void ToProposeNone()
    {
        if (syncUi != null)
        {
            syncUi.SetBattleResultData(resultData, true);
        }

        if (proposeTimeLabel != null)
        {
            timeUpLabel = proposeTimeLabel;
        }

        ShowFadeOut(OnNoneTargetFadeOut);
        state = State.ToProposeNone;
        isOpenedSyncResult = false;
    }

    /// <summary>
    /// フェード開始(OUT).
    /// </summary>
    /// <param name="onEnd">終了時コールバック.</param>
    private void ShowFadeOut(System.Action onEnd)
    {
        // A 0.2s white-out hides the panel swap.
        GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.2f, onEnd);
    }

    /// <summary>
    /// フェード開始(IN).
    /// </summary>
    /// <param name="onEnd">終了時コールバック.</param>
    private void ShowFadeIn(System.Action onEnd)
    {
        // A 1.0s white-in, whose callback marks the sync UI as open.
        GameManager.PlayFade(GameManager.Fade.WhiteIn, 1.0f, onEnd);
    }

    /// <summary>
    /// プロフィール窓を閉じる時 共通処理.
    /// </summary>
    private void CloseProfileWindow()
    {
        if (profileWindowObj != null)
        {
            // The Profile close callback is cleared before the window is destroyed.
            Profile.SetProfileCloseCallback(null);
            Destroy(profileWindowObj);
            profileWindowObj = null;
        }
    }

    /// <summary>
    /// プレイヤー発見フェードアウト時コールバック.
    /// </summary>
    private void OnFindTargetFadeOut()
    {
        // With the screen fully white, the fade-in starts and the panels are swapped.
        ShowFadeIn(OnFindTargetFadeIn);
        syncUi.gameObject.SetActive(true);

        if (battleResultGameObj != null)
        {
            battleResultGameObj.SetActive(false);
        }
    }

    /// <summary>
    /// プレイヤー発見フェードイン時コールバック.
    /// </summary>
    private void OnFindTargetFadeIn()
    {
        // The find branch advances on the tutorial panel instead of this flag.
        isOpenedSyncResult = true;
    }

    /// <summary>
    /// プレイヤー発見なしフェードアウト時コールバック.
    /// </summary>
    private void OnNoneTargetFadeOut()
    {
        // Same panel swap as the find branch, but ending in OnNoneTargetFadeIn.
        ShowFadeIn(OnNoneTargetFadeIn);
        syncUi.gameObject.SetActive(true);

        if (battleResultGameObj != null)
        {
            battleResultGameObj.SetActive(false);
        }
    }

    /// <summary>
    /// プレイヤー発見なしフェードイン時コールバック.
    /// </summary>
    private void OnNoneTargetFadeIn()
    {
        // Lets UpdateState move from ToProposeNone to OpenedPropose.
        isOpenedSyncResult = true;
    }

    /// <summary>
    /// 告白確認時コールバック.
    /// </summary>
    public void OnConfirmPropose()
    {
        // Once the tutorial panel is confirmed, this skips the yes/no dialog and the socket emit
        // and goes straight to success.
        if (isTutorialPanelAfter == true)
        {
            ChangeProposeSuccessScene();
        }
    }

    /// <summary>
    /// チュートリアルパネル(告白の前)かくにん時.
    /// </summary>
    private void tutorialPanelConfirm()
    {
        // Clears the panel reference, allows the proposal, and turns on the darkened background.
        tutorialPanel = null;
        isTutorialPanelAfter = true;
        dark_BG.SetActive(true);
    }

    /// <summary>
    /// バトル選択へ移行確認時コールバック.
    /// </summary>
    public void OnConfirmToBattleSelect()
    {
        // Confirmation is asked only when proposal info exists; otherwise the scene changes at
        // once.
        if (resultData.HasProposeInfo())
        {
            // 告白で戻る際はダイアログを出す.
            confirmBattleDialog.OpenDefault(OnChangeBattleSelectScene, null, null, true);
            CloseOtherDialog(confirmBattleDialog);

            if (receivedProposeWordLabel != null)
            {
                receivedProposeWordLabel.gameObject.SetActive(false);
            }
        }
        else
        {
            OnChangeBattleSelectScene();
        }
    }

    /// <summary>
    /// 告白返答待ち状態へ移行.
    /// </summary>
    public void OnWaitResponsePropose()
    {
        // 文言を返事待ちに変更.
        // クリックできなくする.
        // 相手の情報をクリックできなくする.
        // 返答を待つ状態へ.
        // 通知を送る.
        if (noticeUi != null && syncUi != null)
        {
            // Same as the non-tutorial flow, but the payload holds only targetUserId.
            noticeUi.OpenSendAppeal(ChangeProposeSuccessScene);
            syncUi.DisablePropose();
            syncUi.DisableOtherResultForFind();
            state = State.WaitResponse;
            timeUpSecAccessToReceivePage = (float)timeUpSec;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("targetUserId", resultData.GetMyselfProposeTargetUserId());
            Belredor.Socket.BattleSocketManager.socketBattle.Emit("propose", param);
        }
    }

    /// <summary>
    /// 告白された時 コールバック.
    /// </summary>
    public void OnReceivedPropose()
    {
        // Sets the received-proposal flag.
        isReceivedPropose = true;
    }

    //----------------------------------------------------------------
    // プロパティ.
    //----------------------------------------------------------------

    /// <summary>
    /// 告白成功シーンへ移行.
    /// </summary>
    public void ChangeProposeSuccessScene()
    {
        // For non-dummy data, this also passes the member info of the logged-in user as father
        // data and of the target user as mother data. It moves to ProposeTutorial and does not
        // close the socket here.
        Dictionary<string, object> param = new Dictionary<string, object>();

        // リザルトデータに含まれる告白相手のキャラクターIDを使用する.
        if (resultData.IsDummy == false)
        {
            string characterId = resultData.GetMyselfProposeTargetCharacterId();
            if (string.IsNullOrEmpty(characterId) == false)
            {
                param.Add(ScenePropose.PARAM_TARGET_CHARACTER_ID, characterId);
            }

            param.Add(SceneProposeTutorial.PARAM_FATHER_DATA, resultData.FindMemberUserInfo(Account.Controller.LoginID));
            param.Add(SceneProposeTutorial.PARAM_MOTHER_DATA, resultData.FindMemberUserInfo(resultData.GetMyselfProposeTargetUserId()));
        }

        param.Add(ScenePropose.PARAM_IS_SUCCESS, true);
        GameManager.PushSceneParams(param);
        GameManager.ChangeScene(GameManager.Scene.ProposeTutorial, GameManager.Fade.WhiteOut, 0.5f);
    }

    /// <summary>
    /// 告白失敗シーンへ移行.
    /// </summary>
    public void ChangeProposeFailedScene()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // Sends only PARAM_IS_SUCCESS = false to ProposeTutorial.
        param.Add(ScenePropose.PARAM_IS_SUCCESS, false);
        GameManager.PushSceneParams(param);
        GameManager.ChangeScene(GameManager.Scene.ProposeTutorial, GameManager.Fade.WhiteOut, 0.5f);
    }

    /// <summary>
    /// プロフィールを開く.
    /// </summary>
    public void OnOpenProfile()
    {
        // Only one profile window is allowed; a second call returns early.
        if (profileWindowObj != null)
        {
            return;
        }

        string userId = resultData.GetMyselfProposeTargetUserId();
        int nUserId = 0;
        // The window opens only if the target user ID parses as an int. Unlike the non-tutorial
        // scene, no indicator is opened.
        if (int.TryParse(userId, out nUserId) == true)
        {
            CloseProfileWindow();
            Profile.SetUserID(nUserId);
            Profile.SetProfileCloseCallback(OnCloseProfileWindow);
            profileWindowObj = Instantiate(profilePrefab) as GameObject;
            profileWindowObj.transform.SetParent(profileParentRoot, false);
        }
    }

    /// <summary>
    /// 告白拒否ダイアログを閉じる.
    /// </summary>
    public void OnCloseRejectProposeDialog()
    {
        if (noticeUi != null)
        {
            // Closes the notice UI that shows the sent proposal.
            noticeUi.Close();
        }
    }

    /// <summary>
    /// 告白返答がなかったので進む.
    /// </summary>
    public void OnNoneResponse()
    {
        if (noResponseDialog != null)
        {
            // Opens the no-response dialog, closes the others, and sets exitSec to 3.
            noResponseDialog.OpenDefault(OnChangeBattleSelectScene, null, null, true);
            CloseOtherDialog(noResponseDialog);
            exitSec = 3f;
        }
    }

    /// <summary>
    /// フェードアウト完了時.
    /// </summary>
    public void OnCompleteFadeOut()
    {
    }

    /// <summary>
    /// フェードイン完了時.
    /// </summary>
    public void OnCompleteFadeIn()
    {
    }

    /// <summary>
    /// プロフィール窓を閉じる時 コールバック.
    /// </summary>
    public void OnCloseProfileWindow()
    {
        // Runs the shared close routine for the profile window.
        CloseProfileWindow();
    }

    //----------------------------------------------------------------
    // インターフェース.
    //----------------------------------------------------------------

    /// <summary>
    /// 接続開始時.
    /// </summary>
    public void OnConnect()
    {
    }

    /// <summary>
    /// 切断時.
    /// </summary>
    public void OnDisconnect()
    {
    }

    /// <summary>
    /// 受信時.
    /// </summary>
    /// <param name="jsonValue">受信json.</param>
    public void OnRecieve(string jsonValue)
    {
        // Messages without a "type" key are ignored.
        IDictionary dic = Json.Deserialize(jsonValue) as IDictionary;

        if (dic.Contains("type") == false)
        {
            return;
        }

        // Messages are handled only while the current scene is this tutorial result scene.
        if (GameManager.GetCurrentScene() is SceneMultiBattleResultTutorial == false)
        {
            return;
        }

        string type = dic["type"] as string;

        // "proposed" sets the received flag. For "resultPropose", only answer 1 leads to success
        // and anything else leads to failure. Other types are ignored.
        if (type.Equals("proposed"))
        {
            isReceivedPropose = true;
        }
        else if (type.Equals("resultPropose"))
        {
            bool isSucceeded = JsonAccessor.TryGetValueJ(dic, "answer", 0) == 1;
            if (isSucceeded)
            {
                ChangeProposeSuccessScene();
            }
            else
            {
                ChangeProposeFailedScene();
            }
        }
    }

    /// <summary>
    /// バトルAPIの受信において、サーバーからエラーが返ってきた時の処理.
    /// </summary>
    /// <param name="jsonData">返却された値.</param>
    public override void OnReceiveError(IDictionary jsonData)
    {
        // Any server error on the battle API moves to End, which tears down the socket in
        // UpdateState.
        state = State.End;
    }

    /// <summary>
    /// エラー時.
    /// </summary>
    /// <param name="jsonValue">受信json.</param>
    public void OnError(string jsonValue)
    {
    }

    /// <summary>
    /// Equality depends only on type, so any two instances of this scene compare equal.
    /// </summary>
    public override bool Equals(object o)
    {
        return o is SceneMultiBattleResultTutorial;
    }
}
