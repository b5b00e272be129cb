/*
 * Runs the result screen after a multiplayer battle and the step after it, where the player may
 * propose to a matched player. When the result view ends the next button pops in, and
 * OnToNextFromResult picks a branch by whether the result holds proposal info. A 0.2s white
 * fade-out swaps the battle result panel for syncUi, and a 1.0s fade-in then sets
 * isOpenedSyncResult, which UpdateState polls to move the state forward. Sending a proposal emits
 * "propose" on the battle socket and enters WaitResponse; the reply in resultPropose, or a time-up
 * while waiting, leads to the Propose scene. dialogList, filled in Start, lets CloseOtherDialog
 * leave a single dialog open.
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
///     シーンマルチバトルリザルト.
/// </summary>
public class SceneMultiBattleResult : SceneBaseBattleResult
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
    /// 開始.
    /// </summary>
    private void Start()
    {
        // Each Inspector reference is null-checked, so the scene still starts when a reference is
        // left empty.
        if (fadePanel != null)
        {
            fadePanel.gameObject.SetActive(true);
        }

        // syncUi starts hidden and is shown only in the fade-out callbacks, while the screen is
        // fully white.
        if (syncUi != null)
        {
            syncUi.gameObject.SetActive(false);
        }

        if (popPanelGameObj != null)
        {
            popPanelGameObj.SetActive(true);
        }

        // The profile prefab is loaded once here and then instantiated by every OnOpenProfile
        // call.
        if (profilePrefab == null)
        {
            profilePrefab = ResourceManager.LoadLocalPrefab("Prefabs/Scene/Header/Profile/Profile");
        }

        // Registers all five dialogs so that CloseOtherDialog can close each one except the dialog
        // being opened.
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
        base.StartScene();
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    protected override void Initialized()
    {
        base.Initialized();

        // The scene parameter KEY_PROPOSE_TYPE defaults to 1. Only the value 2 changes behaviour,
        // in the ToProposeFind case of UpdateState.
        proposeType = GetParamInt(KEY_PROPOSE_TYPE, 1);
    }

    /// <summary>
    /// 状態更新.
    /// </summary>
    protected override void UpdateState()
    {
        base.UpdateState();

        // The two ToPropose states wait on isOpenedSyncResult. Only the fade-in callbacks set it,
        // so the state cannot advance before the sync UI is fully shown, about 1.2s after the fade
        // starts (0.2s out plus 1.0s in).
        switch (state)
        {
            case State.WaitNext:
                break;
            case State.ToProposeFind:
                if (isOpenedSyncResult)
                {
                    // With proposeType 2 the state stays ToProposeFind and OnReceivedPropose runs
                    // on every update. Any other value moves the state to OpenedPropose.
                    if (proposeType == 2)
                    {
                        OnReceivedPropose();
                    }
                    else
                    {
                        state = State.OpenedPropose;
                    }
                }

                break;
            case State.ToProposeNone:
                if (isOpenedSyncResult)
                {
                    // The no-target branch always moves to OpenedPropose once the sync UI is open.
                    state = State.OpenedPropose;
                }

                break;
        }
    }

    /// <summary>
    /// リザルト演出終了時演出.
    /// </summary>
    protected override void OnEndResultView()
    {
        base.OnEndResultView();

        // Once the base result presentation has finished, the next button pops in.
        ShowNextToPropose();
    }

    //----------------------------------------------------------------
    // コールバック.
    //----------------------------------------------------------------

    /// <summary>
    /// バックキー.
    /// </summary>
    public override void OnBackKey()
    {
        // In WaitNext the back key acts like the next button. In the two ToPropose states it
        // handles the first match in this order: answer No to the propose dialog, close syncUi's
        // other view, back out of the profile, confirm the battle dialog, or open the battle
        // confirmation. Other states ignore the key.
        switch (state)
        {
            case State.WaitNext:
                OnToNextFromResult();
                break;

            case State.ToProposeFind:
            case State.ToProposeNone:
                if (proposeDialog != null && proposeDialog.isBackKey())
                {
                    proposeDialog.OnSelectedNo();
                }
                else if (syncUi != null && syncUi.IsDispOther())
                {
                    syncUi.OtherBackKey();
                }
                else if (profileWindowObj != null)
                {
                    profileWindowObj.GetComponent<Profile>().OnBackKey();
                }
                else if (confirmBattleDialog != null && confirmBattleDialog.IsOpened())
                {
                    confirmBattleDialog.OnSelectedYes();
                }
                else
                {
                    OnConfirmToBattleSelect();
                }

                break;
        }
    }

    //----------------------------------------------------------------
    // 関数.
    //----------------------------------------------------------------

    /// <summary>
    /// ダイアログリスト他を閉じる.
    /// </summary>
    /// <param name="ignoreDialog">除外ダイアログ.</param>
    private void CloseOtherDialog(OmModalDialog ignoreDialog)
    {
        // Calls CloseNow on every registered dialog except ignoreDialog. Passing null closes all
        // of them.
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
        // The button is shrunk to zero and then scaled back to 1 in local space over 0.1s, which
        // makes it pop in.
        closeToNextButton.transform.localScale = Vector3.zero;
        iTween.ScaleTo(closeToNextButton.gameObject, iTween.Hash("x", 1, "y", 1, "z", 1, "time", 0.1f, "islocal", true));
    }

    /// <summary>
    /// 時間切れ.
    /// </summary>
    public override void OnTimeUp()
    {
        // A time-up while waiting for an answer counts as a failed proposal. In any other state
        // the profile window is removed and the auto-transition dialog opens.
        if (state == State.WaitResponse)
        {
            ChangeProposeFailedScene();
        }
        else
        {
            if (profileWindowObj != null)
            {
                Destroy(profileWindowObj);
                profileWindowObj = null;
            }

            if (toBattleAutoDialog != null)
            {
                // OnChangeBattleSelectScene is passed to OpenDefault as its callback. This dialog
                // is then left out when the other dialogs are closed.
                toBattleAutoDialog.OpenDefault(OnChangeBattleSelectScene, null, null, true);
                CloseOtherDialog(toBattleAutoDialog);
                // Same 3-second exitSec as in OnNoneResponse.
                exitSec = 3f;
            }
        }
    }

    /// <summary>
    /// リザルト終了時の次に進む処理.
    /// </summary>
    public override void OnToNextFromResult()
    {
        // Both branches load syncUi and switch the timer label. They differ only in the fade-out
        // callback and in the state they set.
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
            // The second argument is false here; the tutorial scene passes true.
            syncUi.SetBattleResultData(resultData, false);
        }

        if (proposeTimeLabel != null)
        {
            // For the propose phase the timer display moves to the propose label.
            timeUpLabel = proposeTimeLabel;
        }

        // The fade only starts here and its callback comes later, so the state is set at once and
        // isOpenedSyncResult stays false until the fade-in completes.
        ShowFadeOut(OnFindTargetFadeOut);
        state = State.ToProposeFind;
        isOpenedSyncResult = false;
    }

    /// <summary>
    /// 告白出現無しへ行く.
    /// </summary>
    private void ToProposeNone()
    {
        if (syncUi != null)
        {
            syncUi.SetBattleResultData(resultData, false);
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
        // The fade-out is short (0.2s) so the panel swap happens quickly.
        GameManager.PlayFade(GameManager.Fade.WhiteOut, 0.2f, onEnd);
    }

    /// <summary>
    /// フェード開始(IN).
    /// </summary>
    /// <param name="onEnd">終了時コールバック.</param>
    private void ShowFadeIn(System.Action onEnd)
    {
        // The fade-in lasts 1.0s, and its callback marks the sync UI as open.
        GameManager.PlayFade(GameManager.Fade.WhiteIn, 1.0f, onEnd);
    }

    /// <summary>
    /// プロフィール窓を閉じる時 共通処理.
    /// </summary>
    private void CloseProfileWindow()
    {
        if (profileWindowObj != null)
        {
            // Clears the Profile close callback before destroying the window, so the callback no
            // longer points at this scene.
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
        // This runs while the screen is fully white: the fade-in starts and the panels are swapped
        // out of view.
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
        // UpdateState reads this flag to leave ToProposeFind.
        isOpenedSyncResult = true;
    }

    /// <summary>
    /// プレイヤー発見なしフェードアウト時コールバック.
    /// </summary>
    private void OnNoneTargetFadeOut()
    {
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
        isOpenedSyncResult = true;
    }

    /// <summary>
    /// 告白確認時コールバック.
    /// </summary>
    public void OnConfirmPropose()
    {
        // 告白するか確認する.
        BattleResultData.SynchroResult myselfResult = resultData.GetMyselfProposeTargetResult();
        // The dialog opens only when canPropose is true. Its text inserts the target's user name
        // into the localized message, and Yes runs OnWaitResponsePropose.
        if (myselfResult.canPropose == true)
        {
            string targetUserName = resultData.GetMyselfProposeTargetUserName();
            string text = string.Format(Localize.GetWord("message_confirm_post_propose"), targetUserName);
            proposeDialog.Open(OmModalDialog.Type.YesNo, text, OnWaitResponsePropose);
        }
    }

    /// <summary>
    /// バトル選択へ移行確認時コールバック.
    /// </summary>
    public void OnConfirmToBattleSelect()
    {
        // Confirmation is asked only when proposal info exists; otherwise the scene changes at
        // once. The received-proposal label is hidden while the dialog is shown.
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
            // The whole block is skipped if either UI is missing, and then nothing is emitted.
            // noticeUi receives ChangeProposeSuccessScene as its callback.
            noticeUi.OpenSendAppeal(ChangeProposeSuccessScene);
            syncUi.DisablePropose();
            syncUi.DisableOtherResultForFind();
            state = State.WaitResponse;
            // The inherited timeUpSec is copied as a float into the time allowed for the answer.
            timeUpSecAccessToReceivePage = (float)timeUpSec;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("targetUserId", resultData.GetMyselfProposeTargetUserId());
            param.Add("battleGroupId", resultData.BattleGroupId);

            // The payload carries targetUserId and battleGroupId. The answer comes back through
            // resultPropose.
            Belredor.Socket.BattleSocketManager.socketBattle.Emit("propose", param);
        }
    }

    /// <summary>
    /// 告白された時 コールバック.
    /// </summary>
    public void OnReceivedPropose()
    {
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
        // The target character ID is added only for non-dummy data with a non-empty ID.
        // PARAM_IS_SUCCESS is always true here.
        Dictionary<string, object> param = new Dictionary<string, object>();

        // リザルトデータに含まれる告白相手のキャラクターIDを使用する.
        if (resultData.IsDummy == false)
        {
            string characterId = resultData.GetMyselfProposeTargetCharacterId();
            if (string.IsNullOrEmpty(characterId) == false)
            {
                param.Add(ScenePropose.PARAM_TARGET_CHARACTER_ID, characterId);
            }
        }

        param.Add(ScenePropose.PARAM_IS_SUCCESS, true);
        // The socket is closed and this scene is unregistered before leaving. The parameters are
        // pushed before ChangeScene so that the next scene can read them.
        Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
        Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
        GameManager.PushSceneParams(param);
        GameManager.ChangeScene(GameManager.Scene.Propose, GameManager.Fade.WhiteOut, 0.5f);
    }

    /// <summary>
    /// 告白失敗シーンへ移行.
    /// </summary>
    public void ChangeProposeFailedScene()
    {
        Dictionary<string, object> param = new Dictionary<string, object>();
        // A failure passes only PARAM_IS_SUCCESS = false. The socket teardown and scene change
        // match the success path.
        param.Add(ScenePropose.PARAM_IS_SUCCESS, false);
        Belredor.Socket.BattleSocketManager.socketBattle.SocketClose();
        Belredor.Socket.BattleSocketManager.socketBattle.delObserver(this);
        GameManager.PushSceneParams(param);
        GameManager.ChangeScene(GameManager.Scene.Propose, GameManager.Fade.WhiteOut, 0.5f);
    }

    /// <summary>
    /// プロフィールを開く.
    /// </summary>
    public void OnOpenProfile()
    {
        // Only one profile window is allowed at a time.
        if (profileWindowObj != null)
        {
            return;
        }

        string userId = resultData.GetMyselfProposeTargetUserId();
        int nUserId = 0;
        // The window opens only if the user ID parses as an int, for example "1234" becomes 1234;
        // otherwise nothing happens. The indicator opened at the end is closed by the Profile open
        // callback.
        if (int.TryParse(userId, out nUserId) == true)
        {
            CloseProfileWindow();
            Profile.SetUserID(nUserId);
            Profile.SetProfileCloseCallback(OnCloseProfileWindow);
            Profile.SetProfileOpenCallback(GameManager.CloseIndicator);
            profileWindowObj = Instantiate(profilePrefab) as GameObject;
            profileWindowObj.transform.SetParent(profileParentRoot, false);
            GameManager.OpenIndicator();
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
            // Same pattern as the non-waiting branch of OnTimeUp: open the dialog, close the
            // others and set exitSec to 3.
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
        CloseProfileWindow();
    }

    /// <summary>
    /// 告白を受信した.
    /// </summary>
    protected override void proposed()
    {
        // Sets the same flag as OnReceivedPropose.
        isReceivedPropose = true;
    }

    /// <summary>
    /// 告白の受信.
    /// </summary>
    protected override void resultPropose(IDictionary dic)
    {
        // "answer" defaults to 0. Only exactly 1 counts as success, so a missing key or any other
        // value leads to the failure scene.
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

    /// <summary>
    /// Equality depends only on type: any two instances of this class compare equal. The tutorial
    /// scene is not a subclass, so it does not match.
    /// </summary>
    public override bool Equals(object o)
    {
        return o is SceneMultiBattleResult;
    }
}
