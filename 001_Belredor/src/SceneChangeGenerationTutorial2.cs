/*
 * Plays the generation-change cutscene. Start freezes all four Spine skeletons at time scale 0,
 * and the Create coroutine then fetches the new generation's tutorial data. From that data it
 * builds a PlayerData, keeps only the skeleton matching the player's sex and attaches the face to
 * it. Once the attachment finishes, the skeletons are unfrozen. The end of the background
 * animation, the skip button, or the back key after playback has started each fades to black and
 * changes to the lobby tutorial scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;

using Belredor;
using Belredor.Avatar;
using Belredor.Data;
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

/// <summary>
/// 世代交換チュートリアル2のカットシーン
/// </summary>
public class SceneChangeGenerationTutorial2 : NativeBaseScene
{
	//生成するオブジェクトのセットアップ
	[SerializeField]
    private SkeletonAnimation bgSkeletonRenderer = null;
    [SerializeField]
    private SkeletonAnimation babySkeletonRenderer = null;
    [SerializeField]
    private SkeletonAnimation newGenManSkeletonRenderer = null;
	[SerializeField]
	private SkeletonAnimation newGenWomanSkeletonRenderer = null;

	/// <summary>
	/// Null when the sex is neither Man nor Woman, or when the chosen skeleton has no
	/// AvatarSkeletonAttach.
	/// </summary>
	private AvatarSkeletonAttach avatarAttach = null;
    private MeshRenderer avatarRenderer = null;
    private MeshRenderer bgRenderer = null;
    private MeshRenderer babyRenderer = null;

    /// <summary>
    /// Stays null when the request fails or has no "tutorial" object; MakeNewGenAvatar then falls
    /// back to a default male player.
    /// </summary>
    private IDictionary loadUserData;
    private bool isWaitAvatar = false;
	/// <summary>
	/// Set once the skeletons resume, which is when the back key starts to work.
	/// </summary>
	private bool animationPlayed = false;

    // 背景を初期化しない
    protected override void InitializeScene(bool isAutoLogin)
    {
        OmGlobalValues.GetInstance().SetUsedHeaderFooter(true);
        base.InitializeScene(isAutoLogin);
    }


    void Start()
	{
        // Frozen so that no animation, and therefore no background End event, runs before the
        // avatar is attached.
        bgSkeletonRenderer.timeScale = 0.0f;
        babySkeletonRenderer.timeScale = 0.0f;
        newGenManSkeletonRenderer.timeScale = 0.0f;
		newGenWomanSkeletonRenderer.timeScale = 0.0f;

		StartCoroutine(Create());
    }

    private IEnumerator Create()
    {
        // The data must be loaded before MakeNewGenAvatar reads loadUserData.
        yield return StartCoroutine(LoadAvatarInfo());
        yield return StartCoroutine(MakeNewGenAvatar());

        // avatarAttach is null when Sex is neither Man nor Woman, and this wait is then skipped.
        while (avatarAttach != null && !avatarAttach.IsDone())
        {
            yield return null;
        }
        babySkeletonRenderer.timeScale = 1.0f;
        bgSkeletonRenderer.timeScale = 1.0f;
		// Only the skeleton still active is resumed; when the sex was neither value, both stay
		// active and only the man skeleton resumes.
		if (newGenManSkeletonRenderer.gameObject.activeSelf)
		{
			newGenManSkeletonRenderer.timeScale = 1.0f;
		}
		else if (newGenWomanSkeletonRenderer.gameObject.activeSelf)
		{
			newGenWomanSkeletonRenderer.timeScale = 1.0f;
		}
	animationPlayed = true;
    }

    private IEnumerator MakeNewGenAvatar()
    {
        //EndEventのハンドラを作ってSpineのアニメーションイベントのハンドラに登録
        Spine.AnimationState.StartEndDelegate endDel = new Spine.AnimationState.StartEndDelegate(OnEndAnimation);
        // Only the background's End event leads to the scene change, so the background animation
        // decides when the cutscene ends.
        bgSkeletonRenderer.state.End += endDel;
        // Spine events from all four skeletons go to the shared sound handler.
        Spine.AnimationState.EventDelegate eventDel = new Spine.AnimationState.EventDelegate(GameManager.OnSpineEventSound);
        bgSkeletonRenderer.state.Event += eventDel;
        babySkeletonRenderer.state.Event += eventDel;
        newGenManSkeletonRenderer.state.Event += eventDel;
		newGenWomanSkeletonRenderer.state.Event += eventDel;

        //親の情報からのPlayerDataを作成
        PlayerData plData = new PlayerData();
        // Without server data, a male player with a fixed avatar series is used.
        if (loadUserData == null)
        {
            plData.Sex = PlayerData.PlayerSex.Man;
            plData.LoadAvatarSeries("j00001");
        }
        else
        {
             plData.Parse(loadUserData);
        }

        //所有しているスケルトンアニメーションの数だけアバターを繋げる
        if(plData.Sex == PlayerData.PlayerSex.Man)
		{
			newGenWomanSkeletonRenderer.gameObject.SetActive(false);
			avatarAttach = newGenManSkeletonRenderer.GetComponent<AvatarSkeletonAttach>();
			avatarRenderer = newGenManSkeletonRenderer.GetComponent<MeshRenderer>();
		}
		else if (plData.Sex == PlayerData.PlayerSex.Woman)
		{
			newGenManSkeletonRenderer.gameObject.SetActive(false);
			avatarAttach = newGenWomanSkeletonRenderer.GetComponent<AvatarSkeletonAttach>();
			avatarRenderer = newGenWomanSkeletonRenderer.GetComponent<MeshRenderer>();
		}

        if (avatarAttach != null)
        {
            //アバターを切り替えてスケルトンに繋げる(非同期)
            avatarAttach.AttachFace(plData.avatarInfo);
            isWaitAvatar = true;
        }
        yield break;
    }

    //Spineでアニメションの終了が呼ばれた時に次のシーンへ
    private void OnEndAnimation(Spine.AnimationState state, int trackIndex)
    {
        GameManager.EndFade();
        // EndFade stops any running fade so that the black-out's callback, which changes scene, is
        // the one that runs.
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.2f, () => {
            GameManager.ChangeScene(GameManager.Scene.LobbyTutorial, GameManager.Fade.None, 0.5f, 0.0f, _isUsedSceneLoading: true);
        });
    }


    /// <summary>
    /// Makes the same transition as the animation end, and can be called from the UI at any time.
    /// </summary>
    public void OnSkipButton()
    {
        GameManager.EndFade();
        GameManager.PlayFade(GameManager.Fade.BlackOut, 0.2f, () => {
            GameManager.ChangeScene(GameManager.Scene.LobbyTutorial, GameManager.Fade.None, 0.5f, 0.0f, _isUsedSceneLoading: true);
        });
    }


    // チュートリアルAPIからユーザ情報を取得してローカルで使う為の
    // 処理可能な状態にする
    private IEnumerator LoadAvatarInfo()
    {
        // Waits for login only; there is no shared busy flag in this scene.
        while (!Account.Controller.IsLogon())
        {
            yield return null;
        }

        ApiConnect connect = new ApiConnect();
        connect = new ApiConnect();
        connect.Init(ApiUrl.API_ID.TUTOTIAL_GEN_CHANGE_GENERATION, true);
        connect.Start(true, true);

        while (!connect.IsDone)
        {
            yield return null;
        }

        // Only a successful response with a top-level "tutorial" object fills loadUserData.
        if (connect.State == ApiConnect.STATE_SUCCESS)
        {
            string jsonStr = connect.ResponseJson;
            IDictionary data = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);
            if (data != null)
            {
                IDictionary dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
                if (dic != null && dic.Contains("tutorial"))
                {
                    loadUserData = dic["tutorial"] as IDictionary;
                }
            }
        }
    }

    /// <summary>
    /// 戻るボタン処理
    /// </summary>
    public override void OnBackKey()
    {
		// Until the skeletons resume, the back key is ignored.
		if (animationPlayed)
		{
			OnSkipButton();
		}
    }
}
